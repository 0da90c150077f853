/*
 * Plays an animated announcement for one or more guild wars: the attacking guild's badge and name
 * come in on the left, the defending guild's on the right, with swords, a versus label, a title, a
 * message and a live countdown to the war's expiry. ShowGuildPvP fills in the first war, snaps
 * every element to its hidden start state, shows the window and starts the intro tweens; the other
 * wars wait in lastedWars. Each OK click either swaps in the next queued war or, once the queue is
 * empty, plays the outro and hides the window. Clicking the back fade empties the queue and hides
 * at once.
 */
using Holoville.HOTween;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuildPvPStartWindow : WindowScriptCore<GuildPvPStartWindow>
{
    public Transform rightLabel;
    public Transform leftLabel;

    public UISprite backFade;
    public UISprite lightB, lightM, lightF;
    public UISprite frontFade;

    public Transform titleContainer;
    public UISprite titleLenta;
    public UILabel titleLabel;

    public Transform leftGuildContainer;
    public UILabel leftGuildName;
    public UISprite leftGuildNameLenta;

    public Transform rightGuildContainer;
    public UILabel rightGuildName;
    public UISprite rightGuildNameLenta;

    public UISprite leftSword, rightSword;
    public UILabel vsLabel, messageLabel;

    public UISprite clock;
    public UILabel clockLabel;
    /// <summary>
    /// Countdown target read by Update every frame; it is set from the war currently on screen.
    /// </summary>
    DateTime _endDate;


    public GameObject okButton;

    /// <summary>
    /// Base duration in seconds; every tween duration, delay and WaitForProcedure wait below is a
    /// fraction of it, so changing it rescales all three sequences together.
    /// </summary>
    private static float TweenTime = 2f;
    /// <summary>
    /// Guards InitVariables so the rest positions below are captured only on the first show, before
    /// any tween has moved the elements.
    /// </summary>
    bool _isInited;
    /// <summary>
    /// Rest (final on-screen) transforms captured once by InitVariables; every sequence tweens back
    /// to these or offsets from them.
    /// </summary>
    Vector3 leftSwordPosition;
    Vector3 rightSwordPosition;
    Vector3 leftNamePosition;
    Vector3 rightNamePosition;
    Vector3 leftGuildPosition;
    Vector3 rightGuildPosition;
    Vector3 vsScale;
    Vector3 frontFadeScale;
    Vector3 frontFadePosition;
    Vector3 titleScale;

    /// <summary>
    /// Wars still waiting after the one on screen. Each OK click takes index 0; OnSkip replaces it
    /// with an empty list.
    /// </summary>
    List<GuildWarData> lastedWars = new List<GuildWarData>();

    /// <summary>
    /// Requires at least one war, since wars[0] is read unconditionally. The list passed in becomes
    /// the queue itself, so the caller's list loses its first entry here and later entries as OK is
    /// clicked.
    /// </summary>
    public static void ShowGuildPvP(List<GuildWarData> wars)
    {
        GuildWarData war = wars[0];
        instance.lastedWars = wars;
        // Remove drops the war just read so the queue holds only the wars still to come.
        instance.lastedWars.Remove(war);

        // IsAttackWar picks between the attack and defence wording for both the title and the
        // message.
        string attackerChars = war.IsAttackWar() ? Localization.instance.Get("#guild_attack_war_title") : Localization.instance.Get("#guild_defence_war_title");
        string message = war.IsAttackWar() ? Localization.instance.Get("#guild_attack_war_message") : Localization.instance.Get("#guild_defence_war_message");
        instance.titleLabel.text = attackerChars;
        instance.messageLabel.text = message;
        instance._endDate = war.GetExpiredDate();
                
        // Badges from an earlier show are found by the fixed names given below and destroyed
        // before new ones are added to the same containers.
        Transform oldBadge = instance.leftGuildContainer.Find("attackerBadge");
        if (oldBadge != null)
            UnityEngine.Object.Destroy(oldBadge.gameObject);

        oldBadge = instance.rightGuildContainer.Find("defenderBadge");
        if (oldBadge != null)
            UnityEngine.Object.Destroy(oldBadge.gameObject);

        // Both badges sit at local (0, 107, 0.2) with unit scale inside their guild containers, so
        // they travel with the containers' slide tweens.
        GameObject badge = GuilDBadgesLoader.InstantiateBadgeByName(war.attack_guild.badge, instance.leftGuildContainer, new Vector3(0, 107f, 0.2f), new Vector3(1f, 1f, 1f));
        badge.name = "attackerBadge";
        instance.leftGuildName.text = war.attack_guild.name;

        badge = GuilDBadgesLoader.InstantiateBadgeByName(war.defend_guild.badge, instance.rightGuildContainer, new Vector3(0, 107f, 0.2f), new Vector3(1f, 1f, 1f));
        badge.name = "defenderBadge";
        instance.rightGuildName.text = war.defend_guild.name;

        // The order matters: PrepareAnimation moves everything to its hidden or off-screen start
        // before the window appears, and only then does ReleaseAnimation start tweening toward the
        // rest positions.
        instance.PrepareAnimation();
        WindowManager.ShowWindow(NAME);
        instance.ReleaseAnimation();
    }

    /// <summary>
    /// Places the labels and guild containers relative to the screen edges, widens the front fade
    /// to the screen, then records the resulting local transforms as rest values. Runs only once
    /// because of _isInited.
    /// </summary>
    private void InitVariables()
    {
        if (_isInited)
            return;
        _isInited = true;
        leftSwordPosition = leftSword.transform.localPosition;
        rightSwordPosition = rightSword.transform.localPosition;
           
        // Labels are placed 25 units beyond each screen edge in world space; their local positions
        // are then recorded as the name rest positions.
        leftLabel.position = new Vector3(Initializer.instance.LeftScreenPos() - 25, leftLabel.position.y, leftLabel.position.z);
        rightLabel.position = new Vector3(Initializer.instance.RightScreenPos() + 25, leftLabel.position.y, leftLabel.position.z);

        leftNamePosition = leftLabel.localPosition;
        rightNamePosition = rightLabel.localPosition;

        vsScale = vsLabel.transform.localScale;

        // Front fade width becomes world width plus 20, so it overhangs the screen by 10 on each
        // side if its pivot is centred.
        frontFade.transform.localScale = new Vector3(Initializer.instance.GetWorldWidth() + 20f, frontFade.transform.localScale.y, frontFade.transform.localScale.z);
        frontFadeScale = frontFade.transform.localScale;
        frontFadePosition = frontFade.transform.localPosition;

        // Guild containers sit 145 units inside each screen edge; the intro bounces them back to
        // exactly these spots.
        leftGuildContainer.position = new Vector3(Initializer.instance.LeftScreenPos() + 145f, leftGuildContainer.position.y, leftGuildContainer.position.z);
        rightGuildContainer.position = new Vector3(Initializer.instance.RightScreenPos() - 145, rightGuildContainer.position.y, rightGuildContainer.position.z);

        leftGuildPosition = leftGuildContainer.localPosition;
        rightGuildPosition = rightGuildContainer.localPosition;

        titleScale = titleContainer.localScale;

    }

    /// <summary>
    /// Resets every animated element to the intro's start state: slid outward, scaled up or
    /// transparent. It is called on every show, so reused windows start from the same pose.
    /// </summary>
    void PrepareAnimation()
    {
        InitVariables();
        // Containers start 270 units outward, names 285 units outward; the intro bounces them back
        // to their rest positions.
        leftGuildContainer.localPosition = leftGuildPosition - new Vector3(270, 0, 0);
        rightGuildContainer.localPosition = rightGuildPosition + new Vector3(270, 0, 0);

        leftLabel.localPosition = leftNamePosition - new Vector3(285, 0, 0);
        rightLabel.localPosition = rightNamePosition + new Vector3(285, 0, 0);

        // vs label starts three times larger and invisible, then shrinks and fades in during the
        // intro.
        vsLabel.transform.localScale = vsScale * 3f;
        vsLabel.alpha = 0;

        leftSword.alpha = 0;
        rightSword.alpha = 0;

        // Swords start 300 units past the opposite screen edges, away from their rest x, then
        // slide in linearly.
        leftSword.transform.localPosition = new Vector3(Initializer.instance.LeftScreenPos() - 300f, leftSwordPosition.y, leftSwordPosition.z);
        rightSword.transform.localPosition = new Vector3(Initializer.instance.RightScreenPos() + 300f, rightSwordPosition.y, rightSwordPosition.z);

        // Front fade is parked just past the right screen edge, offset by half its width, and at
        // two thirds of its height. For a width of 1000 its centre x is RightScreenPos + 500; the
        // intro slides it in while restoring full height.
        frontFade.transform.localPosition = new Vector3(Initializer.instance.RightScreenPos() + frontFadeScale.x / 2f, frontFadePosition.y, frontFadePosition.z);
        frontFade.transform.localScale = new Vector3(frontFadeScale.x, frontFadeScale.y * 2f / 3f, frontFadeScale.z);
        backFade.alpha = 0f;
        lightB.alpha = 0f;
        lightM.alpha = 0f;
        lightF.alpha = 0f;
        titleContainer.localScale = titleScale * 3f;
        titleLabel.alpha = 0f;
        titleLenta.alpha = 0f;
        messageLabel.alpha = 0f;
        clock.alpha = 0f;
        clockLabel.alpha = 0f;
        // OK is hidden and its click handler removed so it cannot be pressed mid-intro;
        // ReleaseAnimation restores both once the tweens end.
        okButton.SetActive(false);
        ButtonEventListener.RemoveFunctionFromButton(okButton);
    }

    /// <summary>
    /// Intro timeline with TweenTime 2: backdrop and lights fade in over 0–0.33s; containers and
    /// names bounce in over 0.33–0.83s; front fade and swords slide over 0.83–1.5s; vs over
    /// 1.5–2.0s; title over 1.67–2.17s; message and clock over 2.0–2.5s.
    /// </summary>
    void ReleaseAnimation()
    {
        HOTween.To(backFade, TweenTime / 6f, new TweenParms().Prop("alpha", 1f));
        HOTween.To(lightB, TweenTime / 6f, new TweenParms().Prop("alpha", 1f));
        HOTween.To(lightM, TweenTime / 6f, new TweenParms().Prop("alpha", 1f));
        HOTween.To(lightF, TweenTime / 6f, new TweenParms().Prop("alpha", 1f));
        HOTween.To(leftGuildContainer, TweenTime / 4, new TweenParms().Prop("localPosition", leftGuildPosition).Delay(TweenTime / 6).Ease(EaseType.EaseOutBounce));
        HOTween.To(rightGuildContainer, TweenTime / 4, new TweenParms().Prop("localPosition", rightGuildPosition).Delay(TweenTime / 6).Ease(EaseType.EaseOutBounce));

        HOTween.To(leftLabel, TweenTime / 4, new TweenParms().Prop("localPosition", leftNamePosition).Delay(TweenTime / 6).Ease(EaseType.EaseOutBounce));
        HOTween.To(rightLabel, TweenTime / 4, new TweenParms().Prop("localPosition", rightNamePosition).Delay(TweenTime / 6).Ease(EaseType.EaseOutBounce));

        // One tween drives both position and scale, so the front fade regains full height while it
        // crosses the screen.
        HOTween.To(frontFade.transform, TweenTime / 3f, new TweenParms().Prop("localPosition", frontFadePosition).Prop("localScale", frontFadeScale).Delay(TweenTime * 5f / 12).Ease(EaseType.Linear));
        HOTween.To(leftSword.transform, TweenTime / 3f, new TweenParms().Prop("localPosition", leftSwordPosition).Delay(TweenTime * 5f / 12).Ease(EaseType.Linear));
        HOTween.To(rightSword.transform, TweenTime / 3f, new TweenParms().Prop("localPosition", rightSwordPosition).Delay(TweenTime * 5f / 12).Ease(EaseType.Linear));


        // Sword fade-in lasts 0.2s but starts with the 0.67s slide, so the swords become visible
        // early in their travel.
        HOTween.To(leftSword, TweenTime / 10f, new TweenParms().Prop("alpha", 1f).Delay(TweenTime * 5f / 12).Ease(EaseType.Linear));
        HOTween.To(rightSword, TweenTime / 10f, new TweenParms().Prop("alpha", 1f).Delay(TweenTime * 5f / 12).Ease(EaseType.Linear));

        HOTween.To(vsLabel.transform, TweenTime / 4, new TweenParms().Prop("localScale", vsScale).Delay(TweenTime * 9f / 12).Ease(EaseType.Linear));
        HOTween.To(vsLabel, TweenTime / 4, new TweenParms().Prop("alpha", 1f).Delay(TweenTime * 9f / 12).Ease(EaseType.Linear));

        HOTween.To(titleContainer, TweenTime / 4, new TweenParms().Prop("localScale", titleScale).Delay(TweenTime * 10 / 12).Ease(EaseType.Linear));
        HOTween.To(titleLabel, TweenTime / 4, new TweenParms().Prop("alpha", 1f).Delay(TweenTime * 10 / 12).Ease(EaseType.Linear));
        HOTween.To(titleLenta, TweenTime / 4, new TweenParms().Prop("alpha", 1f).Delay(TweenTime * 10 / 12).Ease(EaseType.Linear));

        HOTween.To(messageLabel, TweenTime / 4, new TweenParms().Prop("alpha", 1f).Delay(TweenTime).Ease(EaseType.Linear));

        HOTween.To(clock, TweenTime / 4, new TweenParms().Prop("alpha", 1f).Delay(TweenTime).Ease(EaseType.Linear));
        HOTween.To(clockLabel, TweenTime / 4, new TweenParms().Prop("alpha", 1f).Delay(TweenTime).Ease(EaseType.Linear));

        Common.VoidDelegate showOk = () =>
        {
            okButton.SetActive(true);
            ButtonEventListener.AddFunctionToButton(okButton, OnOkClicked);
        };
        // OK appears after 2.5s (TweenTime * 5 / 4), the moment the last fades (message and clock,
        // 2.0 + 0.5) finish.
        Initializer.WaitForProcedure(TweenTime * 5 / 4, showOk);
    }

    void Start()
    {
        // The back fade covers the window, so clicking it at any time triggers OnSkip.
        ButtonEventListener.AddFunctionToButton(backFade.gameObject, OnSkip);
    }

    void Update()
    {
        // Recomputed each frame from server time, so the label counts down while the window is
        // open.
        TimeSpan leftTime = _endDate - UserDataStorage.serverNowTime;
        // The "days" text is used when at least one whole day is left. It shows Days + 1, so
        // 2 days and 5 hours reads as 3 days.
        string timeRes = Localization.instance.Get(leftTime.Days >= 1 ? "#guild_start_pvp_timer_days" : "#guild_start_pvp_timer_hours");
        // Replace is a no-op when the chosen template lacks a placeholder, so both templates pass
        // through all four replacements.
        timeRes = timeRes.Replace("%days%", (leftTime.Days + 1) + string.Empty);
        timeRes = timeRes.Replace("%hrs%", leftTime.Hours + string.Empty);
        timeRes = timeRes.Replace("%mnts%", leftTime.Minutes + string.Empty);
        timeRes = timeRes.Replace("%scnds%", leftTime.Seconds + string.Empty);
        clockLabel.text = timeRes;
    }

    /// <summary>
    /// Swaps to the next queued war without redoing the full intro. With TweenTime 2: containers
    /// slide 285 units out over 0.33–0.83s while title, message and clock fade; the data swap runs
    /// at 0.83s; containers and title come back over 0.83–1.33s; title text returns by 1.67s,
    /// message and clock by 1.83s. Names, swords and vs stay put.
    /// </summary>
    private void AnimateNextGuild()
    {
        HOTween.To(leftGuildContainer, TweenTime / 4, new TweenParms().Prop("localPosition", leftGuildPosition - new Vector3(285f, 0, 0)).Delay(TweenTime / 6).Ease(EaseType.EaseOutBounce));
        HOTween.To(rightGuildContainer, TweenTime / 4, new TweenParms().Prop("localPosition", rightGuildPosition + new Vector3(285f, 0, 0)).Delay(TweenTime / 6).Ease(EaseType.EaseOutBounce));

        HOTween.To(clock, TweenTime / 6, new TweenParms().Prop("alpha", 0f).Ease(EaseType.Linear));
        HOTween.To(clockLabel, TweenTime / 6, new TweenParms().Prop("alpha", 0f).Ease(EaseType.Linear));
        HOTween.To(messageLabel, TweenTime / 6, new TweenParms().Prop("alpha", 0f).Ease(EaseType.Linear));

        HOTween.To(titleContainer, TweenTime / 4, new TweenParms().Prop("localScale", titleScale * 3f).Ease(EaseType.Linear));
        HOTween.To(titleLabel, TweenTime / 4, new TweenParms().Prop("alpha", 0).Ease(EaseType.Linear));
        HOTween.To(titleLenta, TweenTime / 4, new TweenParms().Prop("alpha", 0).Ease(EaseType.Linear));

        // Caller OnOkClicked checks that the queue is non-empty. The war is removed now, not
        // inside the delayed lambda, so the captured newWar is fixed before any other click can
        // act on the queue.
        GuildWarData newWar = lastedWars[0];
        lastedWars.Remove(newWar);

        // Runs at 0.83s, when the slide-out has finished and the containers are off screen, so the
        // badge and text change is never visible.
        Common.VoidDelegate changeInfo = () =>
        {
            // Re-asserts the enlarged title scale that the scale-out tween reached at 0.5s, so the
            // scale-in tween starts from 3x.
            titleContainer.localScale = titleScale * 3f;
            string attackerChars = newWar.IsAttackWar() ? Localization.instance.Get("#guild_attack_war_title") : Localization.instance.Get("#guild_defence_war_title");
            string message = newWar.IsAttackWar() ? Localization.instance.Get("#guild_attack_war_message") : Localization.instance.Get("#guild_defence_war_message");
            instance.titleLabel.text = attackerChars;
            instance.messageLabel.text = message;
            instance._endDate = newWar.GetExpiredDate();

            Transform oldBadge = instance.leftGuildContainer.Find("attackerBadge");
            if (oldBadge != null)
                UnityEngine.Object.Destroy(oldBadge.gameObject);
            oldBadge = instance.rightGuildContainer.Find("defenderBadge");
            if (oldBadge != null)
                UnityEngine.Object.Destroy(oldBadge.gameObject);

            // Badges here are loaded straight from Resources. If the guild's badge prefab is
            // missing, an error is logged and the Badge_No prefab is used instead.
            GameObject badgePref = Resources.Load("Prefabs/GuildBadgePrefabs/" + newWar.attack_guild.badge) as GameObject;
            if (badgePref == null)
            {
                Debug.LogError("There is no prefab with such name!!!!! " + newWar.attack_guild.badge);
                badgePref = Resources.Load("Prefabs/GuildBadgePrefabs/Badge_No") as GameObject;
            }
            GameObject badge = UnityEngine.Object.Instantiate(badgePref) as GameObject;
            // Parented, positioned and named exactly like the badges built in ShowGuildPvP, so the
            // next swap's Find calls locate them.
            badge.transform.parent = instance.leftGuildContainer;
            badge.transform.localPosition = new Vector3(0, 107f, 0.2f);
            badge.transform.localScale = new Vector3(1f, 1f, 1f);
            badge.name = "attackerBadge";
            instance.leftGuildName.text = newWar.attack_guild.name;

            badgePref = Resources.Load("Prefabs/GuildBadgePrefabs/" + newWar.defend_guild.badge) as GameObject;
            if (badgePref == null)
            {
                Debug.LogError("There is no prefab with such name!!!!! " + newWar.defend_guild.badge);
                badgePref = Resources.Load("Prefabs/GuildBadgePrefabs/Badge_No") as GameObject;
            }
            badge = UnityEngine.Object.Instantiate(badgePref) as GameObject;
            badge.transform.parent = instance.rightGuildContainer;
            badge.transform.localPosition = new Vector3(0, 107f, 0.2f);
            badge.transform.localScale = new Vector3(1f, 1f, 1f);
            badge.name = "defenderBadge";
            instance.rightGuildName.text = newWar.defend_guild.name;
        }; 
        Initializer.WaitForProcedure(TweenTime/4 + TweenTime / 6, changeInfo);

        // These delays equal the changeInfo wait (TweenTime/6 + TweenTime/4), so the slide-in
        // starts exactly when the new data is in place.
        HOTween.To(leftGuildContainer, TweenTime / 4, new TweenParms().Prop("localPosition", leftGuildPosition).Delay(TweenTime / 6 + TweenTime / 4).Ease(EaseType.EaseOutBounce));
        HOTween.To(rightGuildContainer, TweenTime / 4, new TweenParms().Prop("localPosition", rightGuildPosition).Delay(TweenTime / 6 + TweenTime / 4).Ease(EaseType.EaseOutBounce));
        HOTween.To(titleContainer, TweenTime / 4, new TweenParms().Prop("localScale", titleScale).Delay(TweenTime / 6 + TweenTime / 4).Ease(EaseType.Linear));
        // Title text fades in a further TweenTime/6 after its scale-in starts, at 1.17s, ending at
        // 1.67s.
        HOTween.To(titleLabel, TweenTime / 4, new TweenParms().Prop("alpha", 1).Delay(TweenTime / 6 + TweenTime / 4+TweenTime/6).Ease(EaseType.Linear));
        HOTween.To(titleLenta, TweenTime / 4, new TweenParms().Prop("alpha", 1).Delay(TweenTime / 6 + TweenTime / 4+TweenTime/6).Ease(EaseType.Linear));
        HOTween.To(clock, TweenTime / 6, new TweenParms().Prop("alpha", 1f).Delay(TweenTime / 6 + TweenTime / 4 + TweenTime / 3).Ease(EaseType.Linear));
        HOTween.To(clockLabel, TweenTime / 6, new TweenParms().Prop("alpha", 1f).Delay(TweenTime / 6 + TweenTime / 4 + TweenTime / 3).Ease(EaseType.Linear));
        HOTween.To(messageLabel, TweenTime / 6, new TweenParms().Prop("alpha", 1f).Delay(TweenTime / 6 + TweenTime / 4 + TweenTime / 3).Ease(EaseType.Linear));

        Common.VoidDelegate showOk = () =>
        {
            okButton.SetActive(true);
            ButtonEventListener.AddFunctionToButton(okButton, OnOkClicked);
        };
        // OK returns after 1.83s (TweenTime/3 + TweenTime/4 + TweenTime/3), which matches the end
        // of the message and clock fade-in (1.5 + 0.33).
        Initializer.WaitForProcedure(TweenTime/3 + TweenTime/4 + TweenTime / 3, showOk);
    }
    

    /// <summary>
    /// Emptying the queue as well as hiding stops the remaining wars from being shown later.
    /// </summary>
    private void OnSkip()
    {
        lastedWars = new List<GuildWarData>();
        WindowManager.HideWindow(NAME, true);
    }

    /// <summary>
    /// OK advances the queue: it plays AnimateNextGuild while wars remain, otherwise the outro. The
    /// button is hidden first, and each sequence shows it again only when its tweens end.
    /// </summary>
    private void OnOkClicked()
    {
        okButton.SetActive(false);
        if (lastedWars.Count > 0)
        {
            AnimateNextGuild();
            return;
        }
        // Outro timeline with TweenTime 2: message, clock and title fade at once; containers and
        // names slide 285 units out over 0.33–0.83s; vs grows and fades over 0.4–0.9s; front fade
        // and swords leave over 0.8–1.47s; backdrop and lights fade over 1.0–1.33s.
        HOTween.To(messageLabel, TweenTime / 6f, new TweenParms().Prop("alpha", 0f).Ease(EaseType.Linear));
        HOTween.To(clock, TweenTime / 6f, new TweenParms().Prop("alpha", 0f).Ease(EaseType.Linear));
        HOTween.To(clockLabel, TweenTime / 6f, new TweenParms().Prop("alpha", 0f).Ease(EaseType.Linear));

        HOTween.To(titleContainer, TweenTime / 4, new TweenParms().Prop("localScale", titleScale * 3f).Ease(EaseType.Linear));
        HOTween.To(titleLabel, TweenTime / 4, new TweenParms().Prop("alpha", 0).Ease(EaseType.Linear));
        HOTween.To(titleLenta, TweenTime / 4, new TweenParms().Prop("alpha", 0).Ease(EaseType.Linear));


        HOTween.To(vsLabel.transform, TweenTime / 4f, new TweenParms().Prop("localScale", vsScale * 3f).Delay(TweenTime * 0.2f).Ease(EaseType.Linear));
        HOTween.To(vsLabel, TweenTime / 4f, new TweenParms().Prop("alpha", 0f).Delay(TweenTime * 0.2f).Ease(EaseType.Linear));

        // Front fade continues its right-to-left travel and exits past the left edge, shrinking
        // back to two thirds of its height, which mirrors its start pose.
        HOTween.To(frontFade.transform, TweenTime / 3f, new TweenParms().Prop("localPosition", new Vector3(Initializer.instance.LeftScreenPos() - frontFadeScale.x / 2f, frontFadePosition.y, frontFadePosition.z)).Prop("localScale", new Vector3(frontFadeScale.x, frontFadeScale.y * 2f / 3f, frontFadeScale.z)).Delay(TweenTime * 0.4f).Ease(EaseType.Linear));

        HOTween.To(leftGuildContainer, TweenTime / 4, new TweenParms().Prop("localPosition", leftGuildPosition - new Vector3(285f, 0, 0)).Delay(TweenTime / 6).Ease(EaseType.EaseOutBounce));
        HOTween.To(rightGuildContainer, TweenTime / 4, new TweenParms().Prop("localPosition", rightGuildPosition + new Vector3(285f, 0, 0)).Delay(TweenTime / 6).Ease(EaseType.EaseOutBounce));

        HOTween.To(leftLabel, TweenTime / 4, new TweenParms().Prop("localPosition", leftNamePosition - new Vector3(285, 0, 0)).Delay(TweenTime / 6).Ease(EaseType.EaseOutBounce));
        HOTween.To(rightLabel, TweenTime / 4, new TweenParms().Prop("localPosition", rightNamePosition + new Vector3(285, 0, 0)).Delay(TweenTime / 6).Ease(EaseType.EaseOutBounce));

        // Swords cross over: the left one heads to the right edge + 300 and the right one to the
        // left edge − 300. Their 0.2s fade makes them invisible by 1.0s.
        HOTween.To(leftSword.transform, TweenTime / 3f, new TweenParms().Prop("localPosition", new Vector3(Initializer.instance.RightScreenPos() + 300f, leftSwordPosition.y, leftSwordPosition.z)).Delay(TweenTime * 0.4f).Ease(EaseType.Linear));
        HOTween.To(rightSword.transform, TweenTime / 3f, new TweenParms().Prop("localPosition", new Vector3(Initializer.instance.LeftScreenPos() - 300f, rightSwordPosition.y, rightSwordPosition.z)).Delay(TweenTime * 0.4f).Ease(EaseType.Linear));

        HOTween.To(leftSword, TweenTime / 10f, new TweenParms().Prop("alpha", 0f).Delay(TweenTime*0.4f).Ease(EaseType.Linear));
        HOTween.To(rightSword, TweenTime / 10f, new TweenParms().Prop("alpha", 0f).Delay(TweenTime*0.4f).Ease(EaseType.Linear));

        HOTween.To(lightB, TweenTime / 6f, new TweenParms().Prop("alpha", 0f).Delay(TweenTime*0.5f).Ease(EaseType.Linear));
        HOTween.To(lightM, TweenTime / 6f, new TweenParms().Prop("alpha", 0f).Delay(TweenTime*0.5f).Ease(EaseType.Linear));
        HOTween.To(lightF, TweenTime / 6f, new TweenParms().Prop("alpha", 0f).Delay(TweenTime*0.5f).Ease(EaseType.Linear));
        HOTween.To(backFade, TweenTime / 6f, new TweenParms().Prop("alpha", 0f).Delay(TweenTime*0.5f).Ease(EaseType.Linear));

        Common.VoidDelegate hide = () =>
        {
            WindowManager.HideWindow(NAME, true);
        };
        // Hides the window at 1.33s (TweenTime * 0.5 + TweenTime / 6), when the backdrop and light
        // fades end.
        Initializer.WaitForProcedure(TweenTime*0.5f + TweenTime/6, hide);
    }
}
