/*
 * Stores a help type and id and finds the UIPanel on the child "objects/hand" on first access.
 */
using UnityEngine;

public class HelpElement : MonoBehaviourExt
{
    private bool badHandPanelInit;

    private UIPanel _badHandPanel;

    public string type = "main";

    public int id = 1;

    public UIPanel badHandPanel
    {
        get
        {
            // The flag makes the lookup run at most once. If the child or panel is missing, every
            // later call returns null without searching again.
            if (!this.badHandPanelInit && _badHandPanel == null)
            {
                badHandPanelInit = true;
                Transform transform = base.transform.Find("objects/hand");
                if (transform != null)
                {
                    _badHandPanel = transform.GetComponent<UIPanel>();
                }
            }
            return _badHandPanel;
        }
    }
}
