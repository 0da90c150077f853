/*
 * Plays an animated guild announcement popup. ShowGuildMessage fills the labels and swaps in the
 * guild's badge. PrepareAnimation then puts every animated part into its start pose before the
 * window is shown, and PerformAnimation launches HOTween tweens with staggered delays. The swords'
 * and horns' rest positions are read once and reused as tween targets on every show. A click on
 * the fade backdrop hides the window, and Hide runs the stored OnHided callback once.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

public class GuildPopupWindow : WindowScriptCore<GuildPopupWindow>
{
    public UILabel title;
    public UISprite titleBlood;

    public GameObject rewardContainer;
    public UILabel rewardLabel;

    public GameObject messageContainer;
    public UILabel messageLabel;

    public Transform leftWing;
    public Transform rightWing;
    public Transform leftHorn;
    public Transform rightHorn;
    public Transform leftSword;
    public Transform rightSword;

    public Transform guildInfo;
    public UILabel guildName;

    public UIPanel backPanel;
    public UIPanel mainPanel;
    public UIPanel badgePanel;

    public UISprite fade;
    public GameObject shining;

    /// <summary>
    /// When set, for example from the inspector, Update plays the popup once with sample data and
    /// clears the flag.
    /// </summary>
    public bool showFakeAnim;

    private Common.VoidDelegate _OnHided;

    /// <summary>
    /// Guards the one-time capture of the rest positions that PerformAnimation tweens back to.
    /// </summary>
    private bool vectorsInited = false;
    private Vector3 leftSwordPosition;
    private Vector3 rightSwordPosition;
    private Vector3 leftHornPosition;
    private Vector3 rightHornPosition;

    private void Start()
    {
        ButtonEventListener.AddFunctionToButton(fade.gameObject, OnClose);
    }

    private void Update()
    {
        if (showFakeAnim)
        {
            GuildInfoData info = new GuildInfoData();
            info.name = "228 papirosim";
            info.badge = "Badge_1";

            ShowGuildMessage("1st place", "you earned 1 plase!!!! Wow!", info, true);

            this.showFakeAnim = false;
        }
    }

    public void ShowGuildMessage(string title, string message, GuildInfoData info, bool showReward = false, Common.VoidDelegate OnHided = null)
    {
        this.title.text = title;
        this.rewardLabel.text = message;
        this.messageLabel.text = message;
        this._OnHided = OnHided;

        // InitGuild must run before PrepareAnimation because it replaces badgePanel with the new
        // badge's panel, and PrepareAnimation must then zero that new panel's alpha.
        // PrepareAnimation also runs before ShowWindow so the first visible frame is already in
        // the start pose.
        InitGuild(info);

        PrepareAnimation();
        WindowManager.ShowWindow(NAME);
        PerformAnimation();
    }

    private void PrepareAnimation()
    {
        if (!vectorsInited)
        {
            // These positions are captured only on the first show. Later shows move these parts to
            // offset positions, and capturing again while they sit there would store an offset as
            // the rest position.
            leftSwordPosition = leftSword.transform.localPosition;
            rightSwordPosition = rightSword.transform.localPosition;

            leftHornPosition = leftHorn.transform.localPosition;
            rightHornPosition = rightHorn.transform.localPosition;

            vectorsInited = true;
        }

        guildInfo.GetComponent<UIPanel>().alpha = 0;
        guildInfo.localScale = new Vector3(2f, 2f, 2f);

        titleBlood.alpha = 0;

        title.alpha = 0;
        // The title starts at scale 200 and PerformAnimation shrinks it to 90.
        title.transform.localScale = new Vector3(200, 200, 1);

        badgePanel.alpha = 0;
        mainPanel.alpha = 0;
        backPanel.alpha = 0;
        fade.alpha = 0;

        // Swords start 10 units outward and 20 up from rest, and horns start 30 units lower.
        // PerformAnimation tweens them back to the captured positions.
        leftSword.transform.localPosition = leftSwordPosition + new Vector3(-10, 20, 0);
        rightSword.transform.localPosition = rightSwordPosition + new Vector3(10, 20, 0);

        leftHorn.transform.localPosition = leftHornPosition - new Vector3(0, 30, 0);
        rightHorn.transform.localPosition = rightHornPosition - new Vector3(0, 30, 0);

        shining.SetActive(false);

        leftWing.localRotation = Quaternion.Euler(0, 180, -15); // Left;    -15 = up;  15 = down
        rightWing.localRotation = Quaternion.Euler(0, 0, -15); // Right; -15 = up;  15 = down
        //... works as mirror when rightWingRotation = -leftWingRotation
    }

    private void PerformAnimation()
    {
        // Timeline in seconds: fade and title start at 0, info and badge at 0.1, main at 0.32,
        // back at 0.35, wings and horns at 0.32, wing settle and swords at 0.67. The last tween,
        // the swords, ends at 1.02.
        float fadeAnimTime = 0.35f;
        float titleAnimTime1 = 0.1f;
        float titleAnimTime2 = 0.35f;
        float animTime = 0.22f;

        // --- FADE ---
        HOTween.To(fade, animTime, new TweenParms().Prop("alpha", 0.75f));

        // --- TITLE ---
        HOTween.To(title.transform, fadeAnimTime, new TweenParms().Prop("localScale", new Vector3(90, 90, 1)));
        HOTween.To(titleBlood, titleAnimTime1, new TweenParms().Prop("alpha", 1));
        HOTween.To(title, titleAnimTime1, new TweenParms().Prop("alpha", 1));

        // --- INFO ---
        HOTween.To(guildInfo, titleAnimTime2, new TweenParms().Prop("localScale", new Vector3(1, 1f, 1)).Delay(titleAnimTime1));
        HOTween.To(guildInfo.GetComponent<UIPanel>(), animTime, new TweenParms().Prop("alpha", 1).Delay(titleAnimTime1));

        // --- BADGE ---
        HOTween.To(badgePanel, animTime, new TweenParms().Prop("alpha", 1).Delay(titleAnimTime1));

        // --- MAIN ---
        HOTween.To(mainPanel, animTime, new TweenParms().Prop("alpha", 1).Delay(animTime + titleAnimTime1));
        HOTween.To(backPanel, animTime, new TweenParms().Prop("alpha", 1).Delay(titleAnimTime2));

        // --- WINGS ---
        HOTween.To(leftWing, titleAnimTime2, new TweenParms().Prop("localRotation", Quaternion.Euler(0, 180, 10))
                                                             .Delay(animTime + titleAnimTime1));
        HOTween.To(rightWing, titleAnimTime2, new TweenParms().Prop("localRotation", Quaternion.Euler(0, 0, 10))
                                                              .Delay(animTime + titleAnimTime1));

        HOTween.To(leftWing, animTime, new TweenParms().Prop("localRotation", Quaternion.Euler(0, 180, 0))
                                                       .Delay(animTime + titleAnimTime1 + titleAnimTime2));
        HOTween.To(rightWing, animTime, new TweenParms().Prop("localRotation", Quaternion.Euler(0, 0, 0))
                                                        .Delay(animTime + titleAnimTime1 + titleAnimTime2));


        // --- HORNS ---
        HOTween.To(leftSword, titleAnimTime2, new TweenParms().Prop("localPosition", leftSwordPosition)
                                                              .Delay(animTime + titleAnimTime1 + titleAnimTime2));
        HOTween.To(rightSword, titleAnimTime2, new TweenParms().Prop("localPosition", rightSwordPosition)
                                                               .Delay(animTime + titleAnimTime1 + titleAnimTime2));
        HOTween.To(leftHorn, titleAnimTime2, new TweenParms().Prop("localPosition", leftHornPosition)
                                                             .Delay(animTime + titleAnimTime1));
        HOTween.To(rightHorn, titleAnimTime2, new TweenParms().Prop("localPosition", rightHornPosition)
                                                              .Delay(animTime + titleAnimTime1));

        // The shine turns on at 0.67 s, the moment the horns reach rest and the swords start
        // moving.
        Initializer.WaitForProcedure(titleAnimTime2 + animTime + titleAnimTime1, delegate
        {
            shining.SetActive(true);
        });
    }

    private void InitGuild(GuildInfoData info)
    {
        guildName.text = info.name;

        // Removes the previous badge so only one GUILDICON child exists. The new badge gets that
        // name so the next call can find and remove it.
        if (guildInfo.Find("GUILDICON") != null)
        {
            Destroy(guildInfo.Find("GUILDICON").gameObject);
        }

        badgePanel = GuilDBadgesLoader.InstantiateBadgeByName(info.badge, guildInfo, Vector3.zero, Vector3.one)
                                      .GetComponent<UIPanel>();
        badgePanel.gameObject.name = "GUILDICON";
    }

    private void OnClose()
    {
        WindowManager.HideWindow(NAME, true);
    }

    public override void Hide()
    {
        base.Hide();

        if (_OnHided != null)
        {
            _OnHided();
            _OnHided = null;
        }
    }
}
