/*
 * Plays a two-stage swap animation in which the first monster grows and turns white, then gives
 * way to the second monster, which shrinks from an enlarged scale and turns black.
 * ShowMonsterChanging stores the data and callback, PrepareShowing resets visibility, shaders and
 * colours, and AnimateShowing chains the tweens through completion callbacks. The final callback
 * either runs when the second scale tween ends or is parked in autoOnCompleteDelegate until
 * HideSecondMonster or TweenHideSecondMonster closes the window. The shader and colour steps run
 * only when the first monster's data colour is not black.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class MonsterChangeWindow : WindowScriptCore<MonsterChangeWindow>
{
    //Tween
    // Tween nums
    private const float SCALE_START_MULTIPL = 1.2f;
    private const float SCALE_END_MULTIPL = 1f;

    private const float FIRST_MON_TWEEN_TIME = 1.64f;
    private const float SECOND_MON_TWEEN_TIME = 1.64f;

    // Local variables
    private Vector3 FirstMonsterNormalScale;
    private Monster firstMon;
    private Monster FirstMonster
    {
        get
        {
            if (firstMon == null)
            {
                firstMon = transform.Find("FirstMonster").GetComponent<Monster>();
                FirstMonsterNormalScale = firstMon.transform.localScale;
            }

            return firstMon;
        }
    }

    private Vector3 SecondMonsterNormalScale;
    private Monster secondMon;
    private Monster SecondMonster
    {
        get
        {
            if (secondMon == null)
            {
                secondMon = transform.Find("SecondMonster").GetComponent<Monster>();
                SecondMonsterNormalScale = secondMon.transform.localScale;
            }

            return secondMon;
        }
    }

    /// <summary>
    /// The caller's callback from ShowMonsterChanging, run once by the final animation step and
    /// then cleared.
    /// </summary>
    Common.VoidDelegate onComplete = null;

    /// <summary>
    /// When the caller asked for no automatic completion, the final step is stored here and run
    /// when the window is hidden; onCompleteOnClosing marks that case.
    /// </summary>
    Common.VoidDelegate autoOnCompleteDelegate = null;
    bool onCompleteOnClosing = false;

    /// <summary>
    /// Any running tweens on both monsters are completed first, so their completion callbacks have
    /// run before the fade starts.
    /// </summary>
    public static void TweenHideSecondMonster(float time = 0f)
    {
        HOTween.Complete(instance.FirstMonster.transform);
        HOTween.Complete(instance.FirstMonster.Image);
        HOTween.Complete(instance.SecondMonster.transform);
        HOTween.Complete(instance.SecondMonster.Image);

        TweenDelegate.TweenCallback onComplete =
            () =>
            {
                if (instance.onCompleteOnClosing && instance.autoOnCompleteDelegate != null)
                {
                    instance.autoOnCompleteDelegate();
                    instance.autoOnCompleteDelegate = null;

                    instance.onCompleteOnClosing = false;
                }

                WindowManager.HideWindow(NAME,true);
                instance.SecondMonster.gameObject.SetActive(false);

                // Alpha goes back to 1 so that the next showing starts fully visible.
                instance.SecondMonster.Image.alpha = 1;
            };
        // A time of zero skips the tween, setting alpha to 0 and running the closing steps at
        // once.
        if (time != 0)
            HOTween.To(instance.SecondMonster.Image, time, new TweenParms().Prop("alpha", 0).OnComplete(onComplete));
        else
        {
            instance.SecondMonster.Image.alpha = 0;
            onComplete();
        }
    }

    /// <summary>
    /// Closes without a fade, running any parked final step first.
    /// </summary>
    public static void HideSecondMonster()
	{
        if (instance.onCompleteOnClosing && instance.autoOnCompleteDelegate != null)
        {
            instance.autoOnCompleteDelegate();
            instance.autoOnCompleteDelegate = null;

            instance.onCompleteOnClosing = false;
        }

        WindowManager.HideWindow(NAME, true);
		instance.SecondMonster.gameObject.SetActive(false);
	}

	public static void ShowMonsterChanging(MonsterData firstMon, MonsterData secondMon, Common.VoidDelegate onComplete = null, bool autoOnComplete = false)
	{
		// Returns without showing anything if either monster is null.
		if (firstMon == null || secondMon == null)
			return;

		instance.FirstMonster.Data = firstMon;
		instance.SecondMonster.Data = secondMon;

		// The data colours are made opaque before PrepareShowing compares the first colour with
		// black.
		instance.FirstMonster.Data.color.a = 1;
		instance.SecondMonster.Data.color.a = 1;

        instance.onComplete = onComplete;

        instance.PrepareShowing();

		WindowManager.ShowWindow(NAME);

        // With autoOnComplete false, the final step is deferred until one of the hide methods
        // runs.
        instance.onCompleteOnClosing = !autoOnComplete;
		instance.AnimateShowing(autoOnComplete);
	}

	private void PrepareShowing()
	{
		SecondMonster.gameObject.SetActive(false);
		FirstMonster.gameObject.SetActive(true);

        // With a non-black colour, the first image starts black and the second starts white, so
        // the later tweens invert each of them.
        if (FirstMonster.Data.color != Color.black)
        {
            FirstMonster.SwitchShaderToAdditive();
            SecondMonster.SwitchShaderToAdditive();

            FirstMonster.Image.color = Color.black;
            SecondMonster.Image.color = Color.white;
        }
        
		// The scale multiplier is 1, so this resets any growth left over from a previous run.
		FirstMonster.transform.localScale = FirstMonsterNormalScale * SCALE_END_MULTIPL;

        WindowScriptCore<EvolveWindow>.instance.BlackoutMainMonster(true);
	}

    public void ForceComplete()
    {
        HOTween.Complete(SecondMonster.transform);
        HOTween.Complete(SecondMonster.Image);
    }

	/// <summary>
	/// The second stage starts only in the first scale tween's completion callback.
	/// </summary>
	private void AnimateShowing(bool autoOnComplete = false)
	{
        bool shouldTweenColors = FirstMonster.Data.color != Color.black;

		TweenDelegate.TweenCallback firstComplete = 
            () =>
		    {
                FirstMonster.gameObject.SetActive(false);

                SecondMonster.transform.localScale = SecondMonsterNormalScale * SCALE_START_MULTIPL;
                SecondMonster.gameObject.SetActive(true);

                Common.VoidDelegate onAllComplete = 
                    () =>
                    {
                        if (shouldTweenColors)
                        {
                            FirstMonster.SwitchShaderToAdditive(false);
                            SecondMonster.SwitchShaderToAdditive(false);
                        }

                        WindowScriptCore<EvolveWindow>.instance.BlackoutMainMonster(false);

                        if (onComplete != null)
                        {
                            onComplete();
                            onComplete = null;
                        }
                    };

                TweenDelegate.TweenCallback secondComplete = 
                    () =>
                    {
                        if (autoOnComplete)
                            onAllComplete();
                    };

                // The final step is parked for the hide methods instead of running after the
                // tween.
                if (!autoOnComplete)
                {
                    autoOnCompleteDelegate = onAllComplete;
                }

                // For example, an image y scale of 160 gives a multiplier of 2, so the end scale
                // is half the normal scale.
                float multipler = SecondMonster.Image.transform.localScale.y / 80;

                HOTween.To(SecondMonster.transform, SECOND_MON_TWEEN_TIME, 
                    new TweenParms().Prop("localScale", SecondMonsterNormalScale * SCALE_END_MULTIPL / multipler)
                        .OnComplete(secondComplete));

                if (shouldTweenColors)
                {
                    HOTween.To(SecondMonster.Image, 0.41f,
                        new TweenParms().Prop("color", Color.black));
                }
		    };

		HOTween.To(FirstMonster.transform, FIRST_MON_TWEEN_TIME, 
            new TweenParms().Prop("localScale", FirstMonsterNormalScale*SCALE_START_MULTIPL).OnComplete(firstComplete));

        if (shouldTweenColors)
        {
            // The delay is 1.64 × 0.75 = 1.23 s, and with the 0.41 s duration the colour change
            // ends at 1.64 s, together with the scale tween.
            HOTween.To(FirstMonster.Image, 0.41f,
                new TweenParms().Prop("color", Color.white).Delay(FIRST_MON_TWEEN_TIME * 0.75f));
        }
	}

    public override void Resize()
    {
        // Both monsters are placed 220 units left of the right screen edge, keeping their y and z.
        FirstMonster.transform.position = new Vector3(Initializer.instance.RightScreenPos() - 220, FirstMonster.transform.position.y, FirstMonster.transform.position.z);
        SecondMonster.transform.position = new Vector3(Initializer.instance.RightScreenPos() - 220, SecondMonster.transform.position.y, SecondMonster.transform.position.z);

        base.Resize();
    }

    public override void Hide ()
    {
        // The tutorial trigger and the evolve callback fire only if the window was actually shown.
        if(isShown)
        {
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.MONSTER_CHANGE_WINDOW_CLOSED);
            EvolveWindow.OnEvolveTweensFinished();
        }

        base.Hide ();
    }
}
