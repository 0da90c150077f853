/*
 * Runs the guild gem donation tab. A slider maps to a gem amount that is never below the
 * configured minimum, and the tab shows the player's and the guild's gem totals, a flavour line
 * chosen by amount band, and a donate button styled by eligibility. Clicking donate first checks
 * rank, spend and days-in-guild rules, then either donates and refreshes or opens the
 * not-enough-gems window with the shortfall. Init resets the slider and recomputes everything, so
 * it runs after each donation.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using static Common;
using UnityEngine;

public class GuildDonateTab : MonoBehaviourExt
{
    public UISlider slider;
    public UILabel valLabel;
    public UILabel sliderDescr;
    public UILabel countLabel;
    public UILabel guildCountLabel;
    public UIImageButton donateButton;
    public UILabel donateButtonLabel;

    private ObscuredInt donateValue = 0;

    private static VoidDelegate cct;

	// Use this for initialization
	void Start ()
    {
        // Listeners are removed before one is added, so the click handler is not attached twice to
        // the same button.
        ButtonEventListener.RemoveFunctionFromButton(donateButton.gameObject);
        ButtonEventListener.AddFunctionToButton(donateButton.gameObject, OnDonateClicked);
	}
	
    public void Show()
    {
        gameObject.SetActive(true);
        Init();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void OnSliderChange()
    {
        float val = slider.sliderValue;
        // The slider spans gems + 1000, so an amount above the balance can be picked and is
        // handled on click. With 500 gems at 0.5, the value is (1500 * 0.5) = 750, then raised to
        // the minimum if lower.
        donateValue = Mathf.Max((int)(((double)UserDataStorage.Gems + 1000) * val), Constants.guild_minimum_donate_value);
        valLabel.text = Localization.instance.Get("#guild_donate_button_label").Replace("%val%", donateValue + string.Empty);

        bool canDonate = UserCanDonate();
        // The button sprite reflects both eligibility and a non-zero amount, while isEnabled below
        // depends on the amount alone, so an ineligible player can still click and see the reason.
        UIButtonType new_state = (canDonate && donateValue > 0) ? UIButtonType.STANDART_NEW : UIButtonType.DISABLED_NEW;
        MyUtil.SetUIButtonSprite(new_state, donateButton, donateButtonLabel);
        donateButton.isEnabled = (donateValue == 0) ? false : true;

		string subdescr_key = GetGuildDonateSubdescr (donateValue, UserDataStorage.Gems);
		sliderDescr.text = Localization.instance.Get(subdescr_key);
    }

	/// <summary>
	/// Bands are upper-inclusive: 50 maps to the 50 key, 51 to 120 map to the next ones (120 gives
	/// the 200 key), and anything above 5000 maps to the "more" key.
	/// </summary>
	public static string GetGuildDonateSubdescr(float curValue, double maxvalue) {
		string key = string.Empty;
		if (curValue <= 50) {
			key = "#guild_donate_subdescr_50";
		} else if (curValue <= 100) {
			key = "#guild_donate_subdescr_100";
		} else if (curValue <= 200) {
			key = "#guild_donate_subdescr_200";
		} else if (curValue <= 350) {
			key = "#guild_donate_subdescr_350";
		} else if (curValue <= 500) {
			key = "#guild_donate_subdescr_500";
		} else if (curValue <= 1000) {
			key = "#guild_donate_subdescr_1000";
		} else if (curValue <= 2000) {
			key = "#guild_donate_subdescr_2000";
		} else if (curValue <= 3500) {
			key = "#guild_donate_subdescr_3500";
		} else if (curValue <= 5000) {
			key = "#guild_donate_subdescr_5000";
		} else {
			key = "#guild_donate_subdescr_more";
		}
		return key;
	}

    /// <summary>
    /// Setting the slider to 0 and recomputing puts the amount back at the minimum donation and
    /// refreshes the button state.
    /// </summary>
    public void Init()
    {
        countLabel.text = UserDataStorage.Gems + "[gem]";
        guildCountLabel.text = JalviRo.AllGuildInfo.GetPlayerGuild(true).gems + "[gem]";
        slider.sliderValue = 0f;
        OnSliderChange();
    }


    public void checkPayButtonState()
    {
        Debug.LogError("checkPayButtonState" + UserCanDonate());
        UIButtonType new_state = UserCanDonate() ? UIButtonType.STANDART_NEW : UIButtonType.DISABLED_NEW;
        MyUtil.SetUIButtonSprite(new_state, donateButton, donateButtonLabel);

        Debug.LogError("checkPayButtonState end");
    }

    /// <summary>
    /// All three are needed: a high enough player level, enough past spending, and enough days
    /// since joining the current guild.
    /// </summary>
    public static bool UserCanDonate() {
        return  UserDataStorage.Level >= Constants.GuildDonateRank
        && UserDataStorage.EnoughtSpendForGuildDonate
        && UserDataStorage.EnoughtDaysLeftForGuildDonate;

    }

    private void OnDonateClicked()
    {
		// A donation request still awaiting its answer blocks further clicks.
		if (JalviRo.WaitingForDonateAnswer)
			return;

        var canDonate = UserCanDonate();
        if (!canDonate)
        {
            // The days-lock message wins over the rank message. Remaining days are the whole days
            // from now to join date plus lock days, plus one, so 2 days 5 hours left shows as 3.
            string flyText = !UserDataStorage.EnoughtDaysLeftForGuildDonate
                ? Localization.Localize("#guild_donate_days_lock_descr")
                    .Replace("%val%",
                        ((UserDataStorage.EnterInNewGuild.AddDays(Constants.DONATE_LOCK_DAYS) -
                          UserDataStorage.serverNowTime).Days + 1) + string.Empty)
                : Localization.Localize("#guild_donate_lock_descr")
                    .Replace("%val%", Constants.GuildDonateRank + string.Empty);

            TextField.MakeFlyingText(
                donateButton.transform,
                TextField.GUILD_FLY_TEXT_SHIFT,
                flyText,
                Color.white,
                TextField.DEFAULT_FLY_TEXT_SCALE,
                "Badaboom", 0);
            return;
        }

        // The congratulation window is set up before the donation call, and the tab is refreshed
        // right after so the labels show the new balance.
        if (donateValue <= UserDataStorage.Gems)
        {
            VoidDelegate onComplete = () => { };
            CongratulationWindow.SetGuildCompleted(donateValue, onComplete);
            //каст из-за obscured число
            UserDataGuildModule.Donate((int)donateValue);
            Init();

            SoundManager.Play("int_buy", false, 1000);
        }
        else
        {
            // The shortfall is passed in, e.g. a 750 donation with 500 gems asks for 250 gems.
            NoMoneyWindow.ShowNoMoneyWindow(ResourceType.GEMS, (int)(donateValue - UserDataStorage.Gems));
        }
        // кнопка

        checkPayButtonState();

    }
}
