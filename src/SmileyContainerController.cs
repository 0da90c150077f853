/*
 * Builds a grid of smiley buttons from ChatSmileyDataHelper when the panel starts. Each button
 * appends its smiley's name to the chat window's input. The background collider hides the panel
 * and returns focus to the chat input.
 */
using System.Collections.Generic;
using UnityEngine;

public class SmileyContainerController : MonoBehaviourExt {
    public GameObject SmileyColider;
    public List<TabButton> Buttons;
	public UISprite Frame;

    void Start() {
        ButtonEventListener.AddFunctionToButton(SmileyColider, onSmileyColiderClick);
        initTabBtns(ChatSmileyDataHelper.getAllSmiley());
    }

    /// <summary>
    /// The icons in a row of five step 50 units to the left, starting at x = -40. Each new row
    /// shifts 250 units right and 50 units up, so the 6th smiley (count 6, row 1) lands at (-40,
    /// 75).
    /// </summary>
    static TabButton CreateSmileyElement(Transform parent, string smileySprite, string smileyName, int count, int row) {
        GameObject pref = (GameObject)Resources.Load("Prefabs/SmileyElement");
        GameObject element = (GameObject)GameObject.Instantiate(pref);
        element.transform.parent = parent;
        element.transform.localPosition = new Vector3(-50 * count + 10+ row*250, 25 + row*50, -5);
        element.transform.localScale = pref.transform.localScale;
        element.name = smileyName;
        TabButton item = element.GetComponent<TabButton>();
        item.SetButtonIconFixHeight(smileySprite);
        // A local copy is captured so that each button's delegate keeps its own name.
        string strToSet = smileyName;
		Common.VoidDelegate action = delegate () {
            WindowScriptCore<ChatWindow>.instance.AddSmileyToString(strToSet);
        };
        ButtonEventListener.AddFunctionToButton(item.gameObject, action);
        return item;
    }

    /// <summary>
    /// row is incremented after each fifth smiley. When the total is a multiple of five, that
    /// increment opened an empty row, so it is undone. For example, 10 smileys give a 280 by 110
    /// frame, and 0 smileys give a 0 by 0 frame.
    /// </summary>
    void initTabBtns(Dictionary<string, string> SmileContainer) {
        int i = 0;
        int row = 0;
        foreach (KeyValuePair<string, string> item in SmileContainer) {
            i++;
            CreateSmileyElement(transform, item.Value, item.Key, i, row);
            if (i % 5 == 0) {
                row++;
            }
        }
        if (i % 5 == 0) {
            row--;
        }

        Frame.transform.localScale = new Vector3(Mathf.Min(5,i) * 56, 55*(row+1), 0);
    }

    void onSmileyColiderClick() {
        this.gameObject.SetActive(false);
        WindowScriptCore<ChatWindow>.instance.inputSelect();
    }
}
