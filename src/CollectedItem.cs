/*
 * Drives one entry in a collect-items list. It shows a chest, premium chest, recipe scroll or set
 * scroll, and when activated it runs that item's reveal sequence. Init stores the item's type and
 * data, hides every reward visual and binds a tap action that depends on the CollectInfoWindow
 * status. Colect then branches by type and opens windows such as the recipe, set, chest-select or
 * premium-unlock window, whose callbacks run one of the fly animations. Most paths end by turning
 * the Reward child into a tooltip or button and asking the window for the next item. The static
 * collectingAllowed flag blocks new collections while a recipe or lucky-chest window is open, and
 * the per-item collected flag stops an item from being collected again.
 */
using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

/// <summary>
/// Expects children named Reward (with RewardImage, RewardName, RewardCount, ring, round, monster
/// and indicator sprites), Suit and Lock, plus a BoxCollider on itself and a BoxCollider,
/// ButtonListener and DescriptionShower on Reward.
/// </summary>
public class CollectedItem : MonoBehaviourExt {
    /// <summary>
    /// Chest shown by CHEST and PREMIUM_CHEST items; AnimateRewardFly reads its bigOpenedSprite, so
    /// it must be set on any path that reaches that method.
    /// </summary>
    public ChestData Data;
    /// <summary>
    /// Monster id passed to the recipe window and to AnimateRecipeFly for RECIPE items; -1 when
    /// Init gets none.
    /// </summary>
    public int RecipeID;
    public SetData setData;
    /// <summary>
    /// Resting local position of the Reward child, recorded only inside the Reward getter on its
    /// first lookup. In statements like Reward.localPosition = RewardPosition + ANIMATION_SHIFT the
    /// getter on the left runs before the right side is read, so the value is recorded in time.
    /// </summary>
    private Vector3 RewardPosition;

    #region Components
    /// <summary>
    /// Each lookup below is lazy: it finds its child by path once and caches it. Transform.Find
    /// returns null for a missing child, so the following GetComponent or gameObject call then
    /// throws.
    /// </summary>
    private Transform _Reward;
    private Transform Reward {
        get {
            if (_Reward == null) {
                _Reward = transform.Find("Reward");
                RewardPosition = _Reward.localPosition;
            }

            return _Reward;
        }
    }

    private UISprite _RewardImage;
    private UISprite RewardImage {
        get {
            if (_RewardImage == null) {
                _RewardImage = transform.Find("Reward/RewardImage").GetComponent<UISprite>();
            }
            return _RewardImage;
        }
    }

    private GameObject _Postament;
    private GameObject Postament {
        get {
            if (_Postament == null) {
                _Postament = transform.Find("Postament").gameObject;
            }
            return _Postament;
        }
    }

    private GameObject _small_fire;
    private GameObject small_fire {
        get {
            if (_small_fire == null) {
                _small_fire = transform.Find("small_fire").gameObject;
            }
            return _small_fire;
        }
    }

    private GameObject _small_fire2;
    private GameObject small_fire2 {
        get {
            if (_small_fire2 == null) {
                _small_fire2 = transform.Find("small_fire2").gameObject;
            }
            return _small_fire2;
        }
    }

    private UILabel _RewardName;
    private UILabel RewardName {
        get {
            if (_RewardName == null) {
                _RewardName = transform.Find("Reward/RewardName").GetComponent<UILabel>();
            }
            return _RewardName;
        }
    }

    private UISprite _RewardMonsterImage;
    private UISprite RewardMonsterImage {
        get {
            if (_RewardMonsterImage == null) {
                _RewardMonsterImage = transform.Find("Reward/RewardMonsterImage").GetComponent<UISprite>();
            }
            return _RewardMonsterImage;
        }
    }

    private UISprite _RewardMonsterShadow;
    private UISprite RewardMonsterShadow {
        get {
            if (_RewardMonsterShadow == null) {
                _RewardMonsterShadow = transform.Find("Reward/RewardMonsterShadow").GetComponent<UISprite>();
            }
            return _RewardMonsterShadow;
        }
    }

    private UISprite _RewardRing;
    private UISprite RewardRing {
        get {
            if (_RewardRing == null) {
                _RewardRing = transform.Find("Reward/RewardRing").GetComponent<UISprite>();
            }
            return _RewardRing;
        }
    }

    private UISprite _RewardRound;
    private UISprite RewardRound {
        get {
            if (_RewardRound == null) {
                _RewardRound = transform.Find("Reward/RewardRound").GetComponent<UISprite>();
            }
            return _RewardRound;
        }
    }

    private UISprite _RewardRingBG;
    private UISprite RewardRingBG {
        get {
            if (_RewardRingBG == null) {
                _RewardRingBG = transform.Find("Reward/RewardRingBG").GetComponent<UISprite>();
            }
            return _RewardRingBG;
        }
    }

    private UISprite _LeftIndicator;
    private UISprite LeftIndicator {
        get {
            if (_LeftIndicator == null) {
                _LeftIndicator = transform.Find("Reward/LeftIndicator").GetComponent<UISprite>();
            }
            return _LeftIndicator;
        }
    }

    private UISprite _SuitImage;
    private UISprite SuitImage {
        get {
            if (_SuitImage == null) {
                _SuitImage = transform.Find("Suit").GetComponent<UISprite>();
            }
            return _SuitImage;
        }
    }

    private UILabel _RewardCount;
    private UILabel RewardCount {
        get {
            if (_RewardCount == null) {
                _RewardCount = transform.Find("Reward/RewardCount").GetComponent<UILabel>();
            }
            return _RewardCount;
        }
    }


    private UISprite _Lock;
    private UISprite Lock {
        get {
            if (_Lock == null) {
                _Lock = transform.Find("Lock").GetComponent<UISprite>();
            }
            return _Lock;
        }
    }
    #endregion

    /// <summary>
    /// Selects the branch taken in Init and Colect; NO matches none of them, so such an item only
    /// gets the hidden visuals and the button binding.
    /// </summary>
    public Type ItemType = Type.NO;
    public enum Type {
        NO, CHEST, PREMIUM_CHEST, RECIPE, SET
    }

    /// <summary>
    /// Set once a collection starts, so repeated taps or chained calls are ignored; the premium
    /// branch resets it because opening is handed to the unlock window.
    /// </summary>
    public bool collected = false;

    /// <summary>
    /// Shared by every instance: while false, Colect on any item returns at once. It is cleared
    /// before a recipe window or the lucky-chest selection opens and set again in their callbacks.
    /// </summary>
    public static bool collectingAllowed = true;


    /// <summary>
    /// Pause in seconds before the window's CollectNext runs to chain to the next item.
    /// </summary>
    private float COLLECT_DELAY_TIME =  0.2f;
    /// <summary>
    /// Offset each fly animation starts from, 100 units below the resting position.
    /// </summary>
    private Vector3 ANIMATION_SHIFT = new Vector3(0, -100, 0);

    /// <summary>
    /// Scale and local position given to the Suit sprite for recipe and set scrolls in place of the
    /// chest layout.
    /// </summary>
    private Vector3 SCROLL_SIZE = new Vector3(75, 75, 1);
    private Vector3 SCROLL_POSITION = new Vector3(-3, 40, -1);

    /// <summary>
    /// True while items are collected in a chain; a player tap sets it false, so the item only asks
    /// the window to recount its button instead of moving on.
    /// </summary>
    private bool CollectNext = true;

    /// <summary>
    /// Duration in seconds of every fade and fly tween.
    /// </summary>
    private float FLY_TIME = 0.3f;

    /// <summary>
    /// Must run before Colect: it stores type and data, picks the Suit sprite and makes all reward
    /// visuals transparent. The chest is dereferenced for CHEST and PREMIUM_CHEST, so it must be
    /// non-null for those types.
    /// </summary>
    public void Init(Type type, ChestData chest = null, int recipe = -1, SetData _setData = null) {
        ItemType = type;
        Data = chest;
        RecipeID = recipe;
        setData = _setData;

        // Chests show their big closed sprite; recipes and sets share the scroll look.
        if (ItemType == Type.CHEST) {
            SuitImage.spriteName = chest.bigSprite;
        } else if (ItemType == Type.PREMIUM_CHEST) {
            SuitImage.spriteName = chest.bigSprite;

            // Builds a separate PremiumChestData with the same id, price, freeLevel and rewards,
            // and passes it to UserDataStorage.CollectPremiumChest only while the window is in
            // COLLECTING status.
            var collectionRewards = new PremiumChestData();
            collectionRewards.id = (Data as PremiumChestData).id;
            collectionRewards.price = (Data as PremiumChestData).price;
            collectionRewards.freeLevel = (Data as PremiumChestData).freeLevel;

            for (int i = 0; i < (Data as PremiumChestData).premiumRewards.Count; ++i) {
                collectionRewards.AddReward((Data as PremiumChestData).premiumRewards[i]);
            }

            if (WindowScriptCore<CollectInfoWindow>.instance.CurrentStatus == CollectInfoWindow.CollectItemsStatus.COLLECTING) {
                UserDataStorage.CollectPremiumChest(collectionRewards);
            }

        } else if (ItemType == Type.RECIPE) {
            SuitImage.spriteName = "scroll";
            SuitImage.transform.localScale = SCROLL_SIZE;
            SuitImage.transform.localPosition = SCROLL_POSITION;
        } else if (ItemType == Type.SET) {
            SuitImage.spriteName = "scroll";
            SuitImage.transform.localScale = SCROLL_SIZE;
            SuitImage.transform.localPosition = SCROLL_POSITION;
        }

        // The lock icon appears only when the window is observing.
        Lock.enabled = WindowScriptCore<CollectInfoWindow>.instance.CurrentStatus == CollectInfoWindow.CollectItemsStatus.OBSERVING;

        // Every reward part starts transparent so the fly animations can fade it in; only the Suit
        // sprite is visible.
        LeftIndicator.alpha = 0;
        RewardImage.alpha = 0;
        RewardName.alpha = 0;
        RewardCount.alpha = 0;
        RewardRing.alpha = 0;
        RewardRingBG.alpha = 0;
        RewardRound.alpha = 0;
        RewardMonsterImage.alpha = 0;
        RewardMonsterShadow.alpha = 0;
        SuitImage.alpha = 1;

        // In COLLECTING status a tap collects this item without chaining to the next one; in
        // OBSERVING status it only makes the window blink its title. Other statuses bind nothing.
        if (WindowScriptCore<CollectInfoWindow>.instance.CurrentStatus == CollectInfoWindow.CollectItemsStatus.COLLECTING) {
            Common.VoidDelegate funcLink = () => {
                CollectNext = false;
                Colect();
            };
            ButtonEventListener.AddFunctionToButton(gameObject, funcLink);
        } else if (WindowScriptCore<CollectInfoWindow>.instance.CurrentStatus == CollectInfoWindow.CollectItemsStatus.OBSERVING) {
            ButtonEventListener.AddFunctionToButton(gameObject, WindowScriptCore<CollectInfoWindow>.instance.BlinkTitle3);
        }
    }

    /// <summary>
    /// Handles one reward from an opened premium chest. It disables the item's collider, shows the
    /// opened sprite and flies the reward in; when the fly ends it sets up the Reward child's
    /// tooltip or click action. It does not ask the window for the next item.
    /// </summary>
    public void PremiumCollected(LevelReward collectedReward) {
        GetComponent<BoxCollider>().enabled = false;
        SuitImage.spriteName = Data.bigOpenedSprite;
        // ITEM takes the item's description as its tooltip. GOLD, ESSENCE and LUCKY_GEMS use a
        // localized text with %count% replaced by the quantity, so a quantity of 250 puts 250 in
        // that spot.
        Common.VoidDelegate innerColletion = () => {
            var reward = collectedReward;
            if (reward.Type == LevelReward.RewardType.ITEM) {
                Reward.GetComponent<BoxCollider>().enabled = true;
                Reward.GetComponent<DescriptionShower>().tipString = ItemsDataHelper.GetItemDataById(reward.item_reward_id).GetDescription();
            }

            if (reward.Type == LevelReward.RewardType.GOLD) {
                Reward.GetComponent<BoxCollider>().enabled = true;
                Reward.GetComponent<DescriptionShower>().tipString = Localization.instance.Get("#gold_collected_descr").Replace("%count%", reward.quantity + "");
            }

            if (reward.Type == LevelReward.RewardType.ESSENCE) {
                Reward.GetComponent<BoxCollider>().enabled = true;
                Reward.GetComponent<DescriptionShower>().tipString = Localization.instance.Get("#essence_collected_descr").Replace("%count%", reward.quantity + "");
            }

            if (reward.Type == LevelReward.RewardType.LUCKY_GEMS) {
                Reward.GetComponent<BoxCollider>().enabled = true;
                Reward.GetComponent<DescriptionShower>().tipString = Localization.instance.Get("#lucky_gem_collected_descr").Replace("%count%", reward.quantity + "");
            }

            // RECIPE and MONSTER swap the tooltip for a button that opens the recipe or monster
            // info window. Other types change nothing on the Reward child.
            if (reward.Type == LevelReward.RewardType.RECIPE) {

                Reward.GetComponent<BoxCollider>().enabled = true;

                Reward.GetComponent<ButtonListener>().enabled = true;
                Reward.GetComponent<DescriptionShower>().enabled = false;

                Common.VoidDelegate showInfo = () => {
                    NewRecipeWindow.ShowRecipe(reward.GetRecipedMonsterId());
                };
                ButtonEventListener.AddFunctionToButton(Reward.gameObject, showInfo);
            }

            if (reward.Type == LevelReward.RewardType.MONSTER) {
                Reward.GetComponent<BoxCollider>().enabled = true;

                Reward.GetComponent<ButtonListener>().enabled = true;
                Reward.GetComponent<DescriptionShower>().enabled = false;

                Common.VoidDelegate showInfo = () => {
                    MonsterInfoWindow.ShowInfo(MonsterDataHelper.GetMonsterDataById(reward.item_reward_id));
                };
                ButtonEventListener.AddFunctionToButton(Reward.gameObject, showInfo);
            }
        };
        AnimateRewardFly(collectedReward, innerColletion);

    }

    /// <summary>
    /// Minimum distance in world units the item must keep from both screen edges to be collectable.
    /// </summary>
    private float COLLECT_DELTA = 40;
    /// <summary>
    /// Entry point for collecting, whether from a tap or from the window's chain. The guards run in
    /// order: already collected, too near a screen edge, collecting blocked globally. After them
    /// the item is marked collected, its collider is disabled and one branch per type runs.
    /// </summary>
    public void Colect() {
        if (collected)
            return;

        // With RightScreenPos at 500 and the item at x 470, 470 + 40 = 510 exceeds 500, so nothing
        // happens. Collected stays false, so a later call can still collect the item.
        if (transform.position.x + COLLECT_DELTA > Initializer.instance.RightScreenPos()
            || transform.position.x - COLLECT_DELTA < Initializer.instance.LeftScreenPos()
            )
            return;

        if (!collectingAllowed) {
            return;
        }

        collected = true;

        GetComponent<BoxCollider>().enabled = false;

        // Continuation shared by the branches. In a chain it schedules the window's CollectNext
        // after COLLECT_DELAY_TIME; after a tap it only recounts the window's button.
        Common.VoidDelegate collectNext = () => {
            if (CollectNext)
                Initializer.WaitForProcedure(COLLECT_DELAY_TIME, WindowScriptCore<CollectInfoWindow>.instance.CollectNext);
            else
                WindowScriptCore<CollectInfoWindow>.instance.RecountButton();
        };

        // Premium chests are not opened here. The item stays tappable and uncollected, the unlock
        // window is asked to open it with this item passed along, and the chain moves on at once.
        if (ItemType == Type.PREMIUM_CHEST) {
            GetComponent<BoxCollider>().enabled = true;

            PremiumChestUnlockWindow.askForOpening(Data as PremiumChestData, true, this);

            collected = false;
            collectNext();
            return;
        }

        // AnimateChestOpen calls innerColletion straight away, which then takes one of three
        // reward paths.
        if (ItemType == Type.CHEST) {
            Common.VoidDelegate innerColletion = () => {
                // Runs when the reward fly ends. It re-enables collecting, continues the chain and
                // turns Reward into a tooltip or a button. For a lucky chest the reward is the one
                // chosen in ChestSelectWindow, not Data.reward.
                Common.VoidDelegate EnableDescr = () => {
                    collectingAllowed = true;
                    collectNext();

                    LevelReward reward = Data.reward;
					if (Data is LuckyChestData)
						reward = WindowScriptCore<ChestSelectWindow>.instance.chosenReward;
                    // These types get a tooltip; types such as LUCKY_GEMS or WARLORD_RECIPE get
                    // neither a tooltip nor a button here.
                    if (reward.Type == LevelReward.RewardType.ITEM || reward.Type == LevelReward.RewardType.GOLD || reward.Type == LevelReward.RewardType.ESSENCE || reward.Type == LevelReward.RewardType.EXP  || reward.Type == LevelReward.RewardType.GEMS) {
                        Reward.GetComponent<BoxCollider>().enabled = true;
                        Reward.GetComponent<DescriptionShower>().tipString = reward.GetTip();
                    }

                    if (reward.Type == LevelReward.RewardType.RECIPE ) {
                        Reward.GetComponent<BoxCollider>().enabled = true;

                        Reward.GetComponent<ButtonListener>().enabled = true;
                        Reward.GetComponent<DescriptionShower>().enabled = false;

                        Common.VoidDelegate showInfo = () => {
                            NewRecipeWindow.ShowRecipe(reward.GetRecipedMonsterId());
                        };
                        ButtonEventListener.AddFunctionToButton(Reward.gameObject, showInfo);
                    }

                    if (reward.Type == LevelReward.RewardType.MONSTER) {
                        Reward.GetComponent<BoxCollider>().enabled = true;

                        Reward.GetComponent<ButtonListener>().enabled = true;
                        Reward.GetComponent<DescriptionShower>().enabled = false;

                        Common.VoidDelegate showInfo = () => {
                            MonsterInfoWindow.ShowInfo(MonsterDataHelper.GetMonsterDataById(reward.item_reward_id));
                        };
                        ButtonEventListener.AddFunctionToButton(Reward.gameObject, showInfo);
                    }

                };
                // Recipe rewards block collecting, fly in and then open the recipe window with
                // EnableDescr as its callback, so the chain resumes only when that window calls
                // back.
                if (Data.reward != null && (Data.reward.Type == LevelReward.RewardType.RECIPE || Data.reward.Type == LevelReward.RewardType.WARLORD_RECIPE)) {
                    collectingAllowed = false;

                    Common.VoidDelegate onRecipeShow = () => {
                        NewRecipeWindow.ShowRecipe(Data.reward.GetRecipedMonsterId(), EnableDescr, true);
                    };

                    AnimateRewardFly(Data.reward, onRecipeShow);
				} else {
					// Lucky chests block collecting while the selection window is open; its
					// callback re-enables collecting and flies the chosen reward.
					if (Data is LuckyChestData) {
						collectingAllowed = false;

						Common.VoidDelegate onRecipeShow = () => {
							collectingAllowed = true;
							AnimateRewardFly(WindowScriptCore<ChestSelectWindow>.instance.chosenReward, EnableDescr);
						};
						ChestSelectWindow.ShowSelection(Data as LuckyChestData, onRecipeShow);
					} else {
						// Ordinary chests apply the reward to user data before the fly starts.
						UserDataStorage.ApplyLevelReward(Data.reward);
						AnimateRewardFly(Data.reward, EnableDescr);
					}
				}

                
            };

            AnimateChestOpen(innerColletion);
        }

        // Recipe scroll sequence: fire the tutorial trigger, block collecting and open the recipe
        // window. Its callback opens the scroll and flies the monster portrait, and the chain
        // continues after the fly.
        if (ItemType == Type.RECIPE) {
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.RECIPE_OPENED);



            // After the fly, continue the chain and make Reward a button that reopens this recipe.
            Common.VoidDelegate OnCollected = () => {
                collectNext();
                Reward.GetComponent<BoxCollider>().enabled = true;

                Reward.GetComponent<ButtonListener>().enabled = true;
                Reward.GetComponent<DescriptionShower>().enabled = false;

                Common.VoidDelegate showInfo = () => {
                    NewRecipeWindow.ShowRecipe(RecipeID, null, false, true);
                };
                ButtonEventListener.AddFunctionToButton(Reward.gameObject, showInfo);
            };

            // Adds (10, -10) to the Suit position set in Init, so the opened scroll sits slightly
            // right and lower.
            Common.VoidDelegate onRecipeShown = () => {
                collectingAllowed = true;
                SuitImage.spriteName = "scroll_open";
                SuitImage.transform.localPosition += new Vector3(10, -10, 0);
                AnimateRecipeFly(RecipeID, OnCollected);
            };

            collectingAllowed = false;
            Common.VoidDelegate onCollect = () => {
                NewRecipeWindow.ShowRecipe(RecipeID, onRecipeShown, true, true);
            };

            AnimateRecipeCollected(onCollect);
        }

        // Set sequence: the set window opens first and its callback runs AnimateSetFly. When that
        // ends, the item becomes a button that reopens the set, collecting is allowed, the set is
        // recorded with UserDataStorage.KnewSet and the chain continues.
        if (ItemType == Type.SET) {
            Common.VoidDelegate onCollect = () => {
                Reward.GetComponent<BoxCollider>().enabled = true;

                Reward.GetComponent<ButtonListener>().enabled = true;
                Reward.GetComponent<DescriptionShower>().enabled = false;

                Common.VoidDelegate showInfo = () => {
                    NewSetWindow.instance.ShowSet(setData);
                };
                ButtonEventListener.AddFunctionToButton(Reward.gameObject, showInfo);

                collectingAllowed = true;
                SuitImage.spriteName = "scroll_open";
                SuitImage.transform.localPosition += new Vector3(10, -10, 0);
                UserDataStorage.KnewSet(setData);
                collectNext();
                return;
            };
            Common.VoidDelegate onRecipeShown = () => {
                AnimateSetFly(setData, onCollect);
            };


            NewSetWindow.instance.ShowSet(setData, onRecipeShown);
        }
    }

    /// <summary>
    /// Calls onComplete immediately if given, with no animation.
    /// </summary>
    void AnimateRecipeCollected(Common.VoidDelegate onComplete) {
        if (onComplete != null)
            onComplete();
    }

    /// <summary>
    /// Calls onComplete immediately if given, with no animation.
    /// </summary>
    void AnimateChestOpen(Common.VoidDelegate onComplete) {
        if (onComplete != null)
            onComplete();
    }

    /// <summary>
    /// Shows a recipe's monster in the Reward group. It spawns the collect effect 70 units above,
    /// fills the portrait from the monster data, fits it into the ring background, then fades the
    /// parts in while Reward flies up. onComplete runs only from the Reward tween's OnComplete,
    /// after FLY_TIME.
    /// </summary>
    void AnimateRecipeFly(int monster, Common.VoidDelegate onComplete) {
        SkillEffect.CreateEffect(transform, new Vector3(0, 70, 0), SkillEffect.EffectType.CHEST_COLLECT);

        Common.VoidDelegate animation = () => {
            RewardMonsterImage.atlas = AtlasHandler.GetSmallMonsterAtlas(MonsterDataHelper.GetMonsterDataById(monster).small_atlas_num);
            RewardMonsterImage.spriteName = MonsterDataHelper.GetMonsterDataById(monster).image;
            RewardMonsterImage.color = MonsterDataHelper.GetMonsterDataById(monster).color;
            RewardMonsterImage.MakePixelPerfect();

            // Fits the portrait inside RewardRingBG and keeps its aspect ratio. A 100 x 100 ring
            // background and a 200 x 150 portrait give ratios 0.5 and 0.667; the minimum, 0.5,
            // makes the portrait 100 x 75.
            float scale = Mathf.Min(RewardRingBG.transform.localScale.x / RewardMonsterImage.transform.localScale.x, RewardRingBG.transform.localScale.y / RewardMonsterImage.transform.localScale.y);
            RewardMonsterImage.transform.localScale *= scale;

            RewardRing.enabled = RewardRingBG.enabled = false;
            RewardCount.text = string.Empty;
            RewardName.text = Localization.instance.Get("#new_recipe");

            TweenDelegate.TweenCallback call = delegate() { if (onComplete != null) onComplete(); };

            LeftIndicator.alpha = 0;
            RewardImage.alpha = 0;
            RewardName.alpha = 0;
            RewardRing.alpha = 0;
            RewardRingBG.alpha = 0;
            RewardRound.alpha = 0;
            RewardCount.alpha = 0;
            RewardMonsterImage.alpha = 0;
            RewardMonsterShadow.alpha = 0;

            // Start state of the fly: 100 units below RewardPosition at scale 0.1. The tween grows
            // it to 0.4 while moving it back.
            Reward.localPosition = RewardPosition + ANIMATION_SHIFT;
            Reward.localScale = new Vector3(0.1f, 0.1f, 1);


            HOTween.To(RewardName, FLY_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic));
            HOTween.To(RewardMonsterImage, FLY_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic));
            HOTween.To(RewardMonsterShadow, FLY_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic));
            HOTween.To(RewardRing, FLY_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic));
            HOTween.To(RewardRingBG, FLY_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic));
            HOTween.To(LeftIndicator, FLY_TIME, new TweenParms().Prop("alpha", 0.58f).Ease(EaseType.EaseInCubic));
            // LeftIndicator fades only to 0.58. RewardRound, RewardImage and RewardCount stay
            // transparent in this animation.
            HOTween.To(Reward, FLY_TIME, new TweenParms().Prop("localScale", new Vector3(0.4f, 0.4f, 1)).Prop("localPosition", RewardPosition).Ease(EaseType.EaseInCubic).OnComplete(call));
        };

        animation();
    }

    /// <summary>
    /// Same fly as AnimateRecipeFly, but for a set: it plays a sound, shows the round frame and the
    /// set icon instead of a portrait, and disables the rings.
    /// </summary>
    void AnimateSetFly(SetData set_data, Common.VoidDelegate onComplete) {
        SoundManager.Play("int_window");
        SkillEffect.CreateEffect(transform, new Vector3(0, 70, 0), SkillEffect.EffectType.CHEST_COLLECT);

        Common.VoidDelegate animation = () => {
            RewardRing.enabled = RewardRingBG.enabled = false;
            RewardRound.enabled = true;
            RewardCount.text = string.Empty;
            RewardName.text = set_data.GetName();

            TweenDelegate.TweenCallback call = delegate() { if (onComplete != null) onComplete(); };

            LeftIndicator.alpha = 0;
            RewardImage.alpha = 0;
            RewardName.alpha = 0;
            RewardRing.alpha = 0;
            RewardRingBG.alpha = 0;
            RewardRound.alpha = 0;
            RewardCount.alpha = 0;
            RewardMonsterImage.alpha = 0;
            RewardMonsterShadow.alpha = 0;

            Reward.localPosition = RewardPosition + ANIMATION_SHIFT;
            Reward.localScale = new Vector3(0.1f, 0.1f, 1);

            RewardImage.spriteName = set_data.icon;
            RewardImage.MakePixelPerfect();

            // Scales the icon so its larger side becomes 130. An icon of 260 x 195 gives scale 2
            // and ends at 130 x 97.5.
            float scale = Mathf.Max(RewardImage.transform.localScale.x, RewardImage.transform.localScale.y) / 130.0f;
            RewardImage.transform.localScale /= scale;

            HOTween.To(RewardName, FLY_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic));
            HOTween.To(RewardRound, FLY_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic));
            HOTween.To(RewardImage, FLY_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic));

            HOTween.To(Reward, FLY_TIME, new TweenParms().Prop("localScale", new Vector3(0.4f, 0.4f, 1)).Prop("localPosition", RewardPosition).Ease(EaseType.EaseInCubic).OnComplete(call));
        };

        animation();
    }

    /// <summary>
    /// Fly used for chest rewards. It needs Data because it swaps the Suit sprite to the opened
    /// chest. Recipe and monster rewards show a portrait; other types show the reward's interface
    /// sprite and its quantity.
    /// </summary>
    void AnimateRewardFly(LevelReward reward, Common.VoidDelegate onComplete) {
        SkillEffect.CreateEffect(transform, new Vector3(0, 70, 0), SkillEffect.EffectType.CHEST_COLLECT);
        SoundManager.Play("int_open_chest");
        SuitImage.spriteName = Data.bigOpenedSprite;
        
        
        Common.VoidDelegate animation = () => {
            RewardImage.spriteName = reward.GetInterfaceSpriteByType();
            RewardImage.MakePixelPerfect();
            RewardName.text = reward.Description();

            // Recipe and monster rewards replace the description with a fixed localized title.
            if (reward.Type == LevelReward.RewardType.RECIPE) {
                RewardName.text = Localization.instance.Get("#new_recipe");
            }

            if (reward.Type == LevelReward.RewardType.MONSTER) {
                RewardName.text = Localization.instance.Get("#new_monster");
            }

            RewardMonsterImage.transform.localScale *= 0.92f;
            RewardRing.enabled = RewardRingBG.enabled = false;
            RewardCount.text = reward.quantity + "";

            // Monster, recipe and warlord recipe rewards show no count; for others the count is
            // the quantity, so 250 shows "250".
            if (reward.Type == LevelReward.RewardType.MONSTER || reward.Type == LevelReward.RewardType.RECIPE || reward.Type == LevelReward.RewardType.WARLORD_RECIPE) {
                RewardCount.text = string.Empty;
            }

            TweenDelegate.TweenCallback call = delegate() { if (onComplete != null) onComplete(); };

            LeftIndicator.alpha = 0;
            RewardImage.alpha = 0;
            RewardName.alpha = 0;
            RewardRing.alpha = 0;
            RewardRingBG.alpha = 0;
            RewardCount.alpha = 0;
            RewardMonsterImage.alpha = 0;
            RewardMonsterShadow.alpha = 0;

            Reward.localPosition = RewardPosition + ANIMATION_SHIFT;
            Reward.localScale = new Vector3(0.1f, 0.1f, 1);

            // WARLORD_RECIPE is not in this branch, so it shows RewardImage instead of a portrait.
            // For RECIPE the monster comes from GetRecipedMonsterId, for MONSTER from
            // item_reward_id.
            if ((reward.Type == LevelReward.RewardType.RECIPE || reward.Type == LevelReward.RewardType.MONSTER)) {

                int monsterId = reward.GetRecipedMonsterId();
                if (reward.Type == LevelReward.RewardType.MONSTER)
                    monsterId = reward.item_reward_id;

                RewardMonsterImage.atlas = AtlasHandler.GetSmallMonsterAtlas(MonsterDataHelper.GetMonsterDataById(monsterId).small_atlas_num);
                RewardMonsterImage.spriteName = MonsterDataHelper.GetMonsterDataById(monsterId).image;
                RewardMonsterImage.color = MonsterDataHelper.GetMonsterDataById(monsterId).color;
                RewardMonsterImage.alpha = 0;
                RewardMonsterImage.MakePixelPerfect();


                // Same aspect-preserving fit into RewardRingBG as in AnimateRecipeFly.
                float scale = Mathf.Min(RewardRingBG.transform.localScale.x / RewardMonsterImage.transform.localScale.x, RewardRingBG.transform.localScale.y / RewardMonsterImage.transform.localScale.y);
                RewardMonsterImage.transform.localScale *= scale;

                HOTween.To(LeftIndicator, FLY_TIME, new TweenParms().Prop("alpha", 0.58f).Ease(EaseType.EaseInCubic));
                HOTween.To(RewardMonsterImage, FLY_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic));
                HOTween.To(RewardMonsterShadow, FLY_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic));
            } else {
                HOTween.To(RewardImage, FLY_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic));
            }

            HOTween.To(RewardName, FLY_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic));
            HOTween.To(RewardRing, FLY_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic));
            HOTween.To(RewardRingBG, FLY_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic));
            HOTween.To(RewardCount, FLY_TIME, new TweenParms().Prop("alpha", 1).Ease(EaseType.EaseInCubic));

            // Only this tween carries the callback; the fades share FLY_TIME, so they finish
            // together with it.
            HOTween.To(Reward, FLY_TIME, new TweenParms().Prop("localScale", new Vector3(0.4f, 0.4f, 1)).Prop("localPosition", RewardPosition).Ease(EaseType.EaseInCubic).OnComplete(call));


        };

        animation();
    }
}
