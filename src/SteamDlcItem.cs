/*
 * Shows the reward panel for one Steam DLC. Init looks up the DLC data by id and wires the two
 * buttons. Pressing OK grants every reward, records the DLC id as used and saves user data. It
 * then plays a tween that reveals the received-items view and hides the OK button. Pressing Get
 * closes the Steam DLC window behind a fade transition.
 */
using UnityEngine;
using Holoville.HOTween;
using System.Collections.Generic;

public class SteamDlcItem : MonoBehaviour
{
    public Transform ElementsContainer;
    public GameObject OkButton;
    public GameObject GetButton;

    public GameObject GetContainer;
    public GameObject AllItems;
    public UISprite fade;
    public UILabel recieveTitle;

    DlcData data;
    private static Common.VoidDelegate cgd;

    public void Init(int id)
    {
        // Init must run before OK is pressed, because ApplySteamDLCRewards reads data.rewards and
        // data.id.
        data = DlcDataHelper.GetAllDlcIds(id);
        ButtonEventListener.AddFunctionToButton(OkButton, OnOkButton);
        ButtonEventListener.AddFunctionToButton(GetButton, OnGetButton);
    }

    void OnOkButton()
    {
        // Rewards are granted and saved before the animation starts, so the grant does not wait on
        // the tweens.
        ApplySteamDLCRewards();
        Animation();
    }

    void ApplySteamDLCRewards()
    {
        List<LevelReward> rewards = data.rewards;
        float gems = 0;
        // Gem rewards are summed while they are applied, and the total is added to vipPoints once
        // after the loop. For example, gem rewards of 50 and 30 add 80 VIP points.
        foreach (LevelReward elementReward in data.rewards)
        {
            // ApplyReward receives the clone, not the entry in data.rewards.
            LevelReward appliedReward = elementReward.Clone();
            if (elementReward.Type == LevelReward.RewardType.GEMS)
                gems += appliedReward.quantity;
            UserDataStorage.ApplyReward(appliedReward, true);
        }
        // The float total is truncated to an int here.
        UserDataStorage.vipPoints += (int)gems;
        // steamUsedDLC is a list of ids, each followed by a pipe. Using DLC 3 and then DLC 7
        // leaves it as "3|7|".
        if (string.IsNullOrEmpty(UserDataStorage.steamUsedDLC))
            UserDataStorage.steamUsedDLC = data.id + "|";
        else
            UserDataStorage.steamUsedDLC += data.id + "|";
        UserDataStorage.SaveCurrentUserData(null, true, false);
    }

    void Animation()
    {
        GetContainer.SetActive(true);
        AllItems.SetActive(false);

        if (ElementsContainer != null)
        {
            // Over 1.3 seconds, moves the container to fixed x and y while keeping its current z,
            // and scales it up by 1.2.
            HOTween.To(ElementsContainer, 1.3f, new TweenParms()
                .Prop("localPosition", new Vector3(180, -150, ElementsContainer.localPosition.z))
                .Prop("localScale", ElementsContainer.localScale * 1.2f));
        }

        if (fade != null)
        {
            // Alpha is set to 0 before the object is activated, so the fade starts transparent and
            // tweens to 0.75.
            fade.alpha = 0;
            fade.gameObject.SetActive(true);
            HOTween.To(fade, 1.1f, new TweenParms()
                .Prop("alpha", 0.75f));
        }

        if (recieveTitle != null)
        {
            recieveTitle.alpha = 0;
            recieveTitle.enabled = true;
            HOTween.To(recieveTitle, 1.1f, new TweenParms()
                .Prop("alpha", 1));
        }

        OkButton.SetActive(false);
    }

    void OnGetButton()
    {
        // The window is hidden inside this delegate, so the hide happens as part of the fade
        // transition and not immediately.
        Common.VoidDelegate Get = () => {
            WindowScriptCore<SteamDLCWindow>.instance.HideWindow();
        };

        WindowManager.instance.TweenWindowChangeFadeWithDelegate(Get, 1f, null);
    }
}
