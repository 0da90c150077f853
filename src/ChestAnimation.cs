/*
 * Runs a one-shot chest-opening popup: ShowChestAimation opens the window with a locked chest and
 * a visible open prompt, and shows how many items were found. Pressing OK shows the open chest and
 * hides the prompt. After ANIMATION_TIME the window hides and the caller's onHide runs. The OK
 * handler removes itself from the button before playing, so a second press during the wait does
 * nothing new.
 */
using UnityEngine;

public class ChestAnimation : WindowScriptCore<ChestAnimation>
{
    /// <summary>
    /// Seconds between showing the open chest and hiding the window.
    /// </summary>
    private const float ANIMATION_TIME = 1f;

    private UISprite _ChestAnimationPic;
    private UnityEngine.GameObject _okButton;
    private UILabel _ChestsCount_TF;
    private UILabel _OpenLabel;

    private UISprite ChestAnimationPic
    {
        get
        {
            if (_ChestAnimationPic == null)
            {
                _ChestAnimationPic = transform.Find("Chest_Icon").GetComponent<UISprite>();
            }
            return _ChestAnimationPic;
        }
    }

    private UnityEngine.GameObject okButton
    {
        get
        {
            if (_okButton == null)
            {
                _okButton = transform.Find("OkButton").gameObject;
            }
            return _okButton;
        }
    }

    private UILabel ChestsCount_TF
    {
        get
        {
            if (_ChestsCount_TF == null)
            {
                _ChestsCount_TF = transform.Find("ChestsCount_TF").GetComponent<UILabel>();
            }
            return _ChestsCount_TF;
        }
    }

	void Start ()
    {
	
	}
	
    public override void Resize()
    {
        base.Resize();
        // The OK button's collider is sized to the whole screen, and its centre is offset by the
        // button's negative world y so the area lines up with the screen rather than the button.
        Vector3 collSize = (Vector3)Initializer.instance.ScreenSize();
        Vector3 collPos = new Vector3(0, -okButton.transform.position.y, 0);
        okButton.GetComponent<BoxCollider>().size = collSize;
        okButton.GetComponent<BoxCollider>().center = collPos;
    }

    public override void Show()
    {
        base.Show();
    }

    public override void Hide()
    {
        base.Hide();
    }

    public static void ShowChestAimation(Common.VoidDelegate onHide)
    {
        WindowManager.ShowWindow(NAME, null, false, false, false, string.Empty);
        // Reset to the locked look each time, since an earlier showing may have left the open
        // sprite.
        instance.PrepareEffects(false);
        instance.okButton.GetComponent<ButtonListener>().playSound = true;
        Common.VoidDelegate onEffPlayed = delegate
        {
            WindowManager.HideWindow(NAME, true);
            if (onHide != null)
            {
                onHide();
            }
        };
        // Runs on the first OK press. It turns the click sound off and detaches itself before the
        // effect starts.
        Common.VoidDelegate func = delegate
        {
            instance.okButton.GetComponent<ButtonListener>().playSound = false;
            ButtonEventListener.RemoveFunctionFromButton(instance.okButton);
            instance.PlayEffects(onEffPlayed);
        };
        instance.Init(func);
    }

    private void PrepareEffects(bool _toShow)
    {
        ChestAnimationPic.spriteName = _toShow ? "chest_gold_open" : "chest_gold_lock";
        OpenLabel.enabled = !_toShow;
    }

    private void PlayEffects(Common.VoidDelegate onEffPlayed)
    {
        PrepareEffects(true);
        // onEffPlayed hides the window only after the delay, so the open sprite stays visible for
        // that time.
        Initializer.WaitForProcedure(ANIMATION_TIME, onEffPlayed);
    }

    private void Init(Common.VoidDelegate onHide)
    {
        ButtonEventListener.AddFunctionToButton(okButton, onHide);
        // The count adds the three CollectInfoWindow collections, e.g. 2 recipes + 1 chest + 0
        // premium chests gives ": 3" after the localized text.
        ChestsCount_TF.text = Localization.instance.Get("#chests_found") + ": " + (CollectInfoWindow.recipes.Count + CollectInfoWindow.chests.Count + CollectInfoWindow.premiumChests.Count);
    }
    
    private UILabel OpenLabel
    {
        get
        {
            if (_OpenLabel == null)
            {
                _OpenLabel = transform.Find("OpenLabel").GetComponent<UILabel>();
            }
            return _OpenLabel;
        }
    }
}
