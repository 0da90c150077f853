/*
 * Plays the defeat screen for a guild boss raid. ShowAnimate activates the object, fills the
 * description with the boss name, wires the OK button and runs Animate. Child widgets are found
 * lazily by path, and the getters for the title, shield and arrows record each widget's scene
 * scale or position on first access; Animate uses those values as tween targets. Animate hides
 * every widget, starts HOTween tweens staggered by fixed delays, schedules sounds through
 * Initializer.WaitForProcedure, then forces every widget to its final state and only after that
 * reveals the OK button.
 */
using System;
using UnityEngine;

public class DefeatAnimationContainer : MonoBehaviourExt
{
    #region constants
    /// <summary>
    /// Used both as the starting scale multiplier for the title and shield, which begin at 1.5
    /// times normal size and shrink back, and as the delay in seconds of the first arrow-hit sound.
    /// </summary>
    private const float HEADER_TWEEN_TIME = 1.5f;

    #endregion

    #region properties

    /// <summary>
    /// Recorded by the Title_TF getter on first access. Animate touches Title_TF before it changes
    /// the scale, so this holds the scene scale, and it keeps that value on later runs because the
    /// getter caches the label.
    /// </summary>
    private Vector3 titleNormalScale;
    private UILabel _Title_TF;
    private UILabel Title_TF
    {
        get
        {
            if (_Title_TF == null)
            {
                _Title_TF = transform.Find("Title_TF").GetComponent<UILabel>();
                titleNormalScale = _Title_TF.transform.localScale;
            }
            return _Title_TF;
        }
    }

    private GameObject _okButton;
    private GameObject okButton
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

    /// <summary>
    /// Shield scale recorded on first ShieldContainer access, in the same way as titleNormalScale.
    /// The shield bounces from 1.5x down to 0.75x and then back to this value.
    /// </summary>
    private Vector3 ShieldNormalScale;
    private UIPanel _ShieldContainer;

    private UIPanel ShieldContainer
    {
        get
        {
            if (_ShieldContainer == null)
            {
                _ShieldContainer = transform.Find("ShieldContainer").GetComponent<UIPanel>();
                ShieldNormalScale = _ShieldContainer.transform.localScale;
            }
            return _ShieldContainer;
        }
    }

    /// <summary>
    /// IconPanel, BackLightPanel and Blood_BG are assigned in the inspector rather than found by
    /// path, and only their alpha is animated.
    /// </summary>
    [SerializeField]
    private UIPanel IconPanel;

    [SerializeField]
    private UIPanel BackLightPanel;

    [SerializeField]
    private UISprite Blood_BG;

    private UILabel _Descr_TF;

    private UILabel Descr_TF
    {
        get
        {
            if (_Descr_TF == null)
            {
                _Descr_TF = transform.Find("Descr_TF").GetComponent<UILabel>();                
            }
            return _Descr_TF;
        }
    }

    /// <summary>
    /// In Animate the getter runs before the new position is assigned, so this holds the arrow's
    /// scene position rather than START_LEFT_ARROW_POS. The same holds for ArrowRightPos.
    /// </summary>
    private Vector3 ArrowLeftPos;
    private UISprite _Arrow_Left;

    private UISprite Arrow_Left
    {
        get
        {
            if (_Arrow_Left == null)
            {
                _Arrow_Left = transform.Find("ArrowContainer/Arrow_Left").GetComponent<UISprite>();
                ArrowLeftPos = _Arrow_Left.transform.localPosition;
            }
            return _Arrow_Left;
        }
    }

    private Vector3 ArrowRightPos;
    private UISprite _Arrow_Right;

    private UISprite Arrow_Right
    {
        get
        {
            if (_Arrow_Right == null)
            {
                _Arrow_Right = transform.Find("ArrowContainer/Arrow_Right").GetComponent<UISprite>();
                ArrowRightPos = _Arrow_Right.transform.localPosition;
            }
            return _Arrow_Right;
        }
    }

    private UIPanel _buttonPanel;

    private UIPanel buttonPanel
    {
        get
        {
            if (_buttonPanel == null)
            {
                _buttonPanel = transform.Find("ButtonContainer").GetComponent<UIPanel>();                
            }
            return _buttonPanel;
        }
    }

    /// <summary>
    /// Start positions for the arrows before they slide to ArrowLeftPos and ArrowRightPos.
    /// </summary>
    private Vector3 START_LEFT_ARROW_POS = new Vector3(-318, 483, 0);
    private Vector3 START_RIGHT_ARROW_POS = new Vector3(178, 445, 0);

    /// <summary>
    /// Public, so Unity serializes it and the ease of both arrow slides can be set in the
    /// inspector.
    /// </summary>
    public Holoville.HOTween.EaseType arrowEasing = Holoville.HOTween.EaseType.EaseInCubic;

    #endregion

    #region public methods
    /// <summary>
    /// Every %val% token in the localized description is replaced with the boss monster's name.
    /// OnOkClicked is then attached to the OK button before the animation starts.
    /// </summary>
    public void ShowAnimate(GuildBossRaidData raidData, Common.VoidDelegate OnOkClicked)
    {        
        gameObject.SetActive(true);        
        
        string bossName = raidData.bossMonster.GetName();
        Descr_TF.text = Localization.instance.Get("#boss_raid_defeat_descr").Replace("%val%", bossName);

        ButtonEventListener.AddFunctionToButton(okButton, OnOkClicked);
        
        Animate();
    }
    /// <summary>
    /// Only deactivates the object; it does not cancel the tweens or delayed callbacks that Animate
    /// started.
    /// </summary>
    public void Hide()
    {
        gameObject.SetActive(false);
    }
    #endregion


    #region private methods
    /// <summary>
    /// The body is wrapped in a delegate that is invoked at once, so all timings below are delays
    /// measured from this call.
    /// </summary>
    private void Animate()
    {
        TopPanel.bankBlocked = true;

        Common.VoidDelegate event1 = delegate()
        {
            // The OK button stays hidden until okButtonShow runs, 1.875 s into the sequence, after
            // the final state has been forced.
            okButton.SetActive(false);

            Common.VoidDelegate okButtonShow = delegate()
            {
                okButton.SetActive(true);
            };

            // Puts every widget back in its starting state so that a repeated call replays from
            // scratch: everything faded out, the title and shield enlarged 1.5x, and the arrows at
            // their start positions.
            Blood_BG.alpha = 0;

            Title_TF.alpha = 0;
            Title_TF.transform.localScale = titleNormalScale * HEADER_TWEEN_TIME;

            Arrow_Left.transform.localPosition = START_LEFT_ARROW_POS;
            Arrow_Left.alpha = 0;

            Arrow_Right.transform.localPosition = START_RIGHT_ARROW_POS;
            Arrow_Right.alpha = 0;

            ShieldContainer.alpha = 0.0f;
            IconPanel.alpha = 0.0f;
            BackLightPanel.alpha = 0.0f;
            ShieldContainer.transform.localScale = ShieldNormalScale * HEADER_TWEEN_TIME;

            Descr_TF.alpha = 0;
            buttonPanel.alpha = 0;
            
            // Shield scale changes in two steps. Starting at 0.375 s it shrinks from 1.5x to 0.75x
            // over 0.28125 s, ending at 0.65625 s. Then, 0.01 s later at 0.66625 s, it grows back
            // to normal over 0.09375 s and ends near 0.76 s.
            Holoville.HOTween.HOTween.To(ShieldContainer.transform, 0.75f * 0.375f, new Holoville.HOTween.TweenParms()
                .Prop("localScale", ShieldNormalScale * 0.75f)
                .Ease(Holoville.HOTween.EaseType.EaseInCubic)
                .Delay(0.375f));

            Holoville.HOTween.HOTween.To(ShieldContainer.transform, 0.25f * 0.375f, new Holoville.HOTween.TweenParms()
                .Prop("localScale", ShieldNormalScale)
                .Ease(Holoville.HOTween.EaseType.EaseOutCubic)
                .Delay(0.375f + 0.75f * 0.375f + 0.01f));

            // Shield, icon and backlight fade in together from 0.375 s to 0.75 s, while the shield
            // scale tween runs.
            Holoville.HOTween.HOTween.To(ShieldContainer, 0.375f, new Holoville.HOTween.TweenParms()
                .Prop("alpha", 1)
                .Ease(Holoville.HOTween.EaseType.EaseInCubic)
                .Delay(0.375f));

            Holoville.HOTween.HOTween.To(IconPanel, 0.375f, new Holoville.HOTween.TweenParms()
                .Prop("alpha", 1)
                .Ease(Holoville.HOTween.EaseType.EaseInCubic)
                .Delay(0.375f));

            Holoville.HOTween.HOTween.To(BackLightPanel, 0.375f, new Holoville.HOTween.TweenParms()
                .Prop("alpha", 1)
                .Ease(Holoville.HOTween.EaseType.EaseInCubic)
                .Delay(0.375f));

            // Title scale, title alpha and the blood background animate from 0.75 s to 1.125 s,
            // right after the shield fade.
            Holoville.HOTween.HOTween.To(Title_TF.transform, 0.375f, new Holoville.HOTween.TweenParms()
                .Prop("localScale", titleNormalScale)
                .Ease(Holoville.HOTween.EaseType.EaseInCubic)
                .Delay(0.75f));

            Holoville.HOTween.HOTween.To(Title_TF, 0.375f, new Holoville.HOTween.TweenParms()
                .Prop("alpha", 1f)
                .Ease(Holoville.HOTween.EaseType.EaseInCubic)
                .Delay(0.75f));

            Holoville.HOTween.HOTween.To(Blood_BG, 0.375f, new Holoville.HOTween.TweenParms()
               .Prop("alpha", 1f)
               .Ease(Holoville.HOTween.EaseType.EaseInCubic)
               .Delay(0.75f));

            // The arrows slide in one after the other: the left from 1.125 s to 1.5 s, the right
            // from 1.3125 s to 1.6875 s. Each fades in over the first 0.1875 s of its slide.
            Holoville.HOTween.HOTween.To(Arrow_Left.transform, 0.375f, new Holoville.HOTween.TweenParms()
                .Prop("localPosition", ArrowLeftPos)
                .Ease(arrowEasing)
                .Delay(1.125f));

            Holoville.HOTween.HOTween.To(Arrow_Left, 0.1875f, new Holoville.HOTween.TweenParms()
                .Prop("alpha", 1)
                .Ease(Holoville.HOTween.EaseType.EaseInCubic)
                .Delay(1.125f));

            Holoville.HOTween.HOTween.To(Arrow_Right.transform, 0.375f, new Holoville.HOTween.TweenParms()
                .Prop("localPosition", ArrowRightPos)
                .Ease(arrowEasing)
                .Delay(1.3125f));

            Holoville.HOTween.HOTween.To(Arrow_Right, 0.1875f, new Holoville.HOTween.TweenParms()
                .Prop("alpha", 1)
                .Ease(Holoville.HOTween.EaseType.EaseInCubic)
                .Delay(1.3125f));

            // Description and button panel fade in alongside the left arrow, from 1.125 s to 1.5
            // s.
            Holoville.HOTween.HOTween.To(Descr_TF, 0.375f, new Holoville.HOTween.TweenParms()
               .Prop("alpha", 1)
               .Ease(Holoville.HOTween.EaseType.EaseInCubic)
               .Delay(1.125f));

            Holoville.HOTween.HOTween.To(buttonPanel, 0.375f, new Holoville.HOTween.TweenParms()
                .Prop("alpha", 1)
                .Ease(Holoville.HOTween.EaseType.EaseInCubic)
                .Delay(1.125f));

            // Sounds are timed to the tweens. The hit sounds at 1.5 s and 1.6875 s match the ends
            // of the left and right arrow slides, the sounds at 1.125 s and 1.3125 s match their
            // starts, and the stun sound at 0.66625 s matches the shield bouncing back.
            Common.VoidDelegate titleSound = delegate ()
            {
                SoundManager.Play("atk_arrow_3_hit");
            };
            Initializer.WaitForProcedure(HEADER_TWEEN_TIME, titleSound) ;

            Common.VoidDelegate bgSound = delegate()
            {
                SoundManager.Play("atk_arrow_3_hit");
            };
            Initializer.WaitForProcedure(HEADER_TWEEN_TIME + 0.1875f, bgSound);

            Common.VoidDelegate iconsSound = delegate ()
            {
                SoundManager.Play("atk_arrow2");                
            };
            Initializer.WaitForProcedure(1.125f, iconsSound);

            Common.VoidDelegate textSound = delegate()
            {
                SoundManager.Play("atk_arrow2");
            };
            Initializer.WaitForProcedure(1.3125f, textSound);

            Common.VoidDelegate shieldSound = delegate ()
            {
                SoundManager.Play("skl_stun");
            };
            Initializer.WaitForProcedure(0.375f + 0.75f * 0.375f + 0.01f, shieldSound);
            
            // At 1.575 s every listed tween is completed and each widget is set to its final value
            // directly. The right arrow's slide, scheduled to end at 1.6875 s, finishes here
            // instead. The shield's scale tweens target its transform, which is not passed to
            // Complete, so its scale is set explicitly.
            Common.VoidDelegate completeEvent = delegate()
            {
                Holoville.HOTween.HOTween.Complete(ShieldContainer);
                Holoville.HOTween.HOTween.Complete(IconPanel);
                Holoville.HOTween.HOTween.Complete(BackLightPanel);
                Holoville.HOTween.HOTween.Complete(Title_TF.transform);
                Holoville.HOTween.HOTween.Complete(Title_TF);
                Holoville.HOTween.HOTween.Complete(Blood_BG);
                Holoville.HOTween.HOTween.Complete(Arrow_Left.transform);
                Holoville.HOTween.HOTween.Complete(Arrow_Left);
                Holoville.HOTween.HOTween.Complete(Arrow_Right.transform);
                Holoville.HOTween.HOTween.Complete(Arrow_Right);
                Holoville.HOTween.HOTween.Complete(Descr_TF);
                Holoville.HOTween.HOTween.Complete(buttonPanel);

                ShieldContainer.transform.localScale = ShieldNormalScale;
                ShieldContainer.alpha = 1;
                IconPanel.alpha = 1f;
                BackLightPanel.alpha = 1f;

                Title_TF.transform.localScale = titleNormalScale;
                Title_TF.alpha = 1f;
                Blood_BG.alpha = 1f;

                Arrow_Left.transform.localPosition = ArrowLeftPos;
                Arrow_Left.alpha = 1f;

                Arrow_Right.transform.localPosition = ArrowRightPos;
                Arrow_Right.alpha = 1f;

                Descr_TF.alpha = 1f;
                buttonPanel.alpha = 1f;                
            };
            // okButtonShow runs at 1.875 s and completeEvent at 1.575 s, so the final state is in
            // place before the button appears.
            Initializer.WaitForProcedure(1.125f + 0.375f + 0.375f, okButtonShow);
            Initializer.WaitForProcedure(1.125f + 0.375f + 0.075f, completeEvent);
        };
        event1.Invoke();
    }

    #endregion
}
