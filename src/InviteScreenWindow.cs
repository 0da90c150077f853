/*
 * Shows a monster chosen by id. showCurMonster sets the cached Monster component's Data from
 * MonsterDataHelper, then opens the window. Show also calls ShareHelper.OnOKPictureReady with
 * null. Clicking the "bg_bg" object hides the window by calling Hide directly.
 */
using UnityEngine;

public class InviteScreenWindow : 
WindowScriptCore<InviteScreenWindow> {

    private Monster _curMonster;
    public Monster curMonster
    {
        get
        {
            return _curMonster??(_curMonster=transform.Find("MonsterContainer/FriendMonster/Monster").GetComponent<Monster>());
        }
    }

    public static void showCurMonster(int monId)
    {
        instance.curMonster.Data = MonsterDataHelper.GetMonsterDataById(monId);
        WindowManager.ShowWindow(NAME);
    }

    private GameObject _closeBtnClick;
    GameObject closeBtnClick
    {
        get
        {
            return _closeBtnClick ?? (_closeBtnClick = transform.Find("bg_bg").gameObject);
        }
    }

    public override void Show()
    {
        base.Show();
        ShareHelper.OnOKPictureReady(null);
    }
	// Use this for initialization
	void Start ()
	{
	    ButtonEventListener.AddFunctionToButton(closeBtnClick, OncloseBtnClick);
	}

    void OncloseBtnClick()
    {
        Hide();
    }
	
}
