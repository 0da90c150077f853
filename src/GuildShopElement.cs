/*
 * Drives one guild shop tile in two modes. Init is the regular shop, with a gem price, a
 * rank-based check and purchase through BuyItemWindow. InitInCastle is the guild castle shop, with
 * a contribution price and an immediate purchase. Both modes store curData and run MainInit for
 * the shared visuals, and Start wires the buy button to OnButtonClick, which branches on
 * isGuildCastle. An init method must run before the button is clicked, since every path reads
 * curData.
 */
using System;
using UnityEngine;

public class GuildShopElement : MonoBehaviourExt
{
    public GameObject buyButton;

    public GameObject NotGmLabel;

    public UILabel buyLabel;

    public UILabel title;

    public UILabel description;

    public UISprite image;

    public Monster monster;

    public UISprite frame;

    public UISprite back1;

    public UISprite back2;

    public UISprite back3;

    public UILabel CastleTitle;
    public UILabel Castlecount;
    /// <summary>
    /// Chooses the branch in OnButtonClick. Init sets it to false and InitInCastle sets it to true.
    /// </summary>
    private bool isGuildCastle = false;
    /// <summary>
    /// Only InitInCastle sets this field.
    /// </summary>
    public int itemId;

    private GuildShopData curData;
    
    private void Start()
    {
        ButtonEventListener.AddFunctionToButton(this.buyButton, new Common.VoidDelegate(this.OnButtonClick));
    }

    private void MainInit()
    {
        // A monster reward shows the Monster component in place of the sprite. Every other reward
        // type shows the sprite and hides the monster.
        if (curData.smallReward.Type == LevelReward.RewardType.MONSTER)
        {
            MonsterData monsterData;
            monsterData = MonsterDataHelper.GetMonsterDataById(curData.smallReward.item_reward_id, true);
            InbornModifierObscured im = monsterData.CreateFullMegaEvolveInbornModifier(false, true, false);    // bad hack to get actual stats for mega evolve monsters
            monsterData.ApplyInbornModifiers(im, false, false, false);

            this.monster.Data = monsterData;
            this.image.gameObject.SetActive(false);
            this.monster.gameObject.SetActive(true);
        }
        else
        {
            this.image.spriteName = curData.image;
            this.image.MakePixelPerfect();
            // The pixel-perfect size is scaled so its larger side becomes 174: an 87x58 sprite
            // gets a factor of 2 and ends at 174x116.
            float scale = 174f / Mathf.Max(this.image.transform.localScale.x, this.image.transform.localScale.y);
            this.image.transform.localScale *= scale;
            this.image.color = curData.imageColor;
            this.image.gameObject.SetActive(true);
            this.monster.gameObject.SetActive(false);
        }
        this.frame.color = curData.frameColor;
        this.back1.color = curData.bg1Color;
        this.back2.color = curData.bg2Color;
        this.back3.color = curData.bg3Color;

        // In both modes MainInit hides NotGmLabel and shows the button. Whether the item can be
        // bought is shown only by the green or gray sprite.
        this.NotGmLabel.SetActive(false);
        this.buyButton.SetActive(true);
    }
    public void Init(GuildShopData data)
    {
        this.curData = data;
        MainInit();
        isGuildCastle = false;
        description.text = curData.GetDescription();
        title.text = curData.GetOldName();
        buyLabel.text = data.smallPrice.ToString() + "[gem]";

        // The button is green only when the player has the right to buy and the data allows the
        // player's rank. The same check runs again on click, because the sprite does not block
        // purchases.
        bool activeButton = JalviRo.AllGuildInfo.HasRightToBuyInGuildShop()
                            && this.curData.CanBuy(JalviRo.AllGuildInfo.GetPlayerGuildRank());
        UIButtonType sprite = activeButton ? UIButtonType.Green : UIButtonType.Gray;
        MyUtil.SetUIButtonSprite(sprite, buyButton.GetComponent<UIImageButton>(), buyLabel);
        // The castle-only labels are blanked in regular mode.
        this.CastleTitle.text = string.Empty;
        this.Castlecount.text = string.Empty;
        
    }

    public void InitInCastle(GuildShopData gsData)
    {
        this.itemId = gsData.id;
        this.curData = gsData;
        this.MainInit();
        this.CastleTitle.text = this.curData.GetName();
        // The count text fills %val% with smallCount.
        this.Castlecount.text = Localization.instance.Get("#guild_castle_shop_count").Replace("%val%", gsData.smallCount + string.Empty);
        this.description.text = string.Empty;
        this.isGuildCastle = true;
        this.title.text = string.Empty;
        this.buyLabel.text = gsData.smallPrice + "[contribution]";
        // Availability in castle mode comes only from curData.canBuyInGuildCastleShop.
        bool activeButton = canBuyItem();
        UIButtonType sprite = activeButton ? UIButtonType.Green : UIButtonType.Gray;
        MyUtil.SetUIButtonSprite(sprite, this.buyButton.GetComponent<UIImageButton>(), this.buyLabel);
    }

    private bool canBuyItem()
    {
        return curData.canBuyInGuildCastleShop();
    }

    private void OnButtonClick()
    {
        bool canBuy = true;

        if (this.isGuildCastle == true)
        {
            // If the item can't be bought here, a castle-mode click does nothing and shows no
            // message.
            canBuy = this.canBuyItem();
            if (canBuy == true)
            {
                if (this.curData.smallPrice <= UserDataStorage.Contribution) // contribution - спрашивает можем ли мы купить его по контрибуте или нет. 
                {
                    // Order matters: the reward is applied, contribution is deducted locally and
                    // reported, and the purchase time and item id are recorded, all before the
                    // partial Guild_castle commit, so the save includes every change.
                    UserDataStorage.ApplyReward(this.curData.smallReward, true);
                    UserDataStorage.Contribution -= (int)curData.smallPrice;
					JalviRo.SpendContributionCastle((int)this.curData.smallPrice); //sendINFO
                    UserDataStorage.LastBoughtInGuildShop = UserDataStorage.serverNowTime; //записывает время 
                    UserDataStorage.addGuidCastleShopItemsBoughtToday(this.curData.id);// записывает айди
                    UserDataStorage.SaveCurrentUserData(UserData.GetFieldsForPartialCommit(PartialCommitType.Guild_castle), false, false); //sendINFO
                    // This runs when the reward effect completes: it refreshes the research window
                    // with -1, then shows the new-level window with an empty callback.
                    Common.VoidDelegate onComplite = () =>
                    {
                        GuildCastleResearchWindow.instance.onStartUpdating(-1);
                        NewLevelWindow.ShowNewLevel(delegate()
                        {
                        });
                    };

                    // The effect starts at the tile's position moved by -25 on z and is parented
                    // to the research window.
                    Vector3 rewardPos = transform.position - new Vector3(0, 0, 25);
                    Common.VoidDelegate fix = onComplite;
                    MapRewardEffect.CreateRewardEffect(GuildCastleResearchWindow.instance.transform, 
                                                        rewardPos, 
                                                        curData.smallReward, 
                                                        null, 
                                                        showBoostInfo: false, onComplete: fix);
                }
                else
                {
                    // The shortfall goes to the window: with a price of 150 and a contribution of
                    // 100, it receives 50.
                    int lackOfContribution =
                      (int)this.curData.smallPrice - (int)UserDataStorage.Contribution;
                    NoMoneyWindow.ShowNoContribution(lackOfContribution);
                }
            }
        }
        else
        {
            // The regular mode spends nothing here. BuyItemWindow handles the purchase, and a
            // refusal only shows flying text above the button.
            canBuy = JalviRo.AllGuildInfo.HasRightToBuyInGuildShop() && this.curData.CanBuy(JalviRo.AllGuildInfo.GetPlayerGuildRank());
            if (canBuy)
            {
                BuyItemWindow.ShowBuyGuildShopWindow(curData);
            }
            else
            {
                string message = Localization.instance.Get("#cant_buy_in_guild_shop");
                TextField.MakeFlyingText(buyButton.transform, TextField.GUILD_FLY_TEXT_SHIFT, message, Color.white, TextField.DEFAULT_FLY_TEXT_SCALE, "Badaboom", 0);
            }
        }
    }
}
