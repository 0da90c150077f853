/*
 * Handles a clickable door on the field that moves play from row goFromRow to row goToRow. When a
 * press is released, the door ignores it until enough rows are completed, during battle, or while
 * a monster is being dragged. Otherwise it either shows a dialog built from the level's counts for
 * the target row, or teleports at once. useDoor repeats these checks, asks the movement module to
 * teleport, signals the contract handler and stores the cave title for the battlefield window.
 * Start sets the background sprite once from the level's decor.
 */
using UnityEngine;
using System;

public class Door : MonoBehaviourExt
{

    public int goToRow;
    public int goFromRow;
    public bool isOpenedBefore;
    public bool lastOpenTime;

    bool isBGSeted = false;  
    
    static Common.VoidDelegate onDoorClickedDelegate;
    public bool askForOpening = true;
    void Start()
    {
        initBackground(UserDataStorage.currentLevel.decorName);
         
    }
	
    //Вызывается при нажатие на объект
    void OnPress(bool isDown)
    {
        // Acts only on release (isDown false), and not at all once isOpenedBefore is set.
        if (isDown || isOpenedBefore)
            return;
        // The door stays locked until completedRows reaches goFromRow; for example, with goFromRow
        // 3 and 2 completed rows, it returns here.
        if (goFromRow>FieldController.instance.completedRows)
            return;
        if (FieldController.IsBattlePhase)
            return;
        if (MonsterActionBehaviour<MoveBehaviour>.instance.dragging)
            return;

        if (askForOpening)
        {
            onDoorClicked();            
        }
        else
        {
            useDoor(true);
        }
    }

    private void onDoorClicked()
    {
        // This callback only closes the dialog and resumes the field; no teleport happens on this
        // path.
        Common.VoidDelegate yesDelegate = delegate(){
            WindowManager.HideWindow(DialogWindow.NAME, true);
            FieldController.instance.Unpause();
        };
        // This callback closes the dialog, resumes the field, then teleports through
        // useDoor(false), so TryTeleport's fourth argument is true.
        Common.VoidDelegate noDelegate = delegate(){
            WindowManager.HideWindow(DialogWindow.NAME, true);
            FieldController.instance.Unpause();
            useDoor(false);            
        };
        
        // Falls back to "cave" when the level has no description for goToRow; useDoor uses the
        // same fallback for the title key.
        string in_text = UserDataStorage.currentLevel.doorDescr.ContainsKey(goToRow)?
            UserDataStorage.currentLevel.doorDescr[goToRow]:
            "cave";
        string text = Localization.instance.Get("#cave_count_descr");
        text = text.Replace("%mon%",UserDataStorage.currentLevel.CountMonstersFromPoint(goToRow)+"");
        text = text.Replace("%chest%",UserDataStorage.currentLevel.CountChestsFromPoint(goToRow)+"");
        text = text.Replace("%length%",UserDataStorage.currentLevel.CountLengthFromPoint(goToRow)+"");

        // The field stays paused while the dialog is up; both callbacks unpause it.
        FieldController.instance.Pause(false);
  		
        if (!FieldController.AutoCompletingLevel)
        {
        	DialogWindow.ShowDialogWindow(DialogWindow.DialogType.EnterCave,
        		yesDelegate, noDelegate,
        		in_text,text);
    	}
    	else
    	{
    		// During auto-completion no dialog is shown, and the teleporting callback runs
    		// directly.
    		noDelegate();
    	}		
    }

    public void useDoor(bool noDialog=false)
    {
        if (goFromRow>FieldController.instance.completedRows)
            return;
        if (FieldController.IsBattlePhase)
            return;
        if (MonsterActionBehaviour<MoveBehaviour>.instance.dragging)
            return;
        // Besides the OnPress checks, this also refuses to act while a teleport is running or
        // swipes are paused.
        if (FieldController.instance.movementModule.isTeleporting) return;
        if (FieldController.instance.swipePaused)
            return;

        string name = Localization.instance.Get("#cave_"+
            (UserDataStorage.currentLevel.doorDescr.ContainsKey(goToRow)?
            UserDataStorage.currentLevel.doorDescr[goToRow]:
            "cave") + "_title");

        FieldController.instance.movementModule.TryTeleport(goToRow, true, goFromRow,!noDialog, false);
        ContractHandler.instance.GetSignal("doorVisited", goFromRow+"");
        BattlefieldWindow.caveName = name;
    }

    public void initBackground(string name)
    {
        // The isBGSeted flag makes this run only once, so later calls with another name change
        // nothing.
        if (isBGSeted) return;
        isBGSeted = true;
        transform.Find("Door_BG").GetComponent<UISprite>().spriteName = DecorDataHelper.getDoorByName(name);
        transform.Find("Door_BG").GetComponent<UISprite>().color = UserDataStorage.currentLevel.tempDoorTint;
        transform.Find("Door_BG").GetComponent<UISprite>().MakePixelPerfect();
    }
}
