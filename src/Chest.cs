/*
 * Battlefield chest item that sets up its sprite from ChestData, decides whether it may be picked
 * up, and follows one of three collection paths chosen by the runtime type of Data. Small chests
 * apply their reward immediately and play an open-and-fade animation before the object is
 * destroyed. Premium chests and every other chest type first fly toward the reward counter and are
 * then added to the collected-chest list. Two separate flags make sure the animation and the
 * reward each start at most once per chest.
 */
using UnityEngine;

public class Chest : FieldItem
{
    private const float FADE_TIME = 0.5f;

    private const float FADE_DELAY = 0.4f;

    public ChestData Data;

    public bool premium;

    /// <summary>
    /// Guards AnimateAndCollect against a second start; Init sets it back to false.
    /// </summary>
    private bool alreadyCollected;

    private UISprite _Picture;

    private UISprite _Shadow;

    private GameObject _ChestStars;

    /// <summary>
    /// Guards Collect, so the quest signal and the reward fire only once; Init never resets it.
    /// </summary>
    private bool collected;

    public UISprite Picture
    {
        get
        {
            if (_Picture == null)
            {
                _Picture = transform.Find("Back").GetComponent<UISprite>();
            }
            return _Picture;
        }
    }

    public UISprite Shadow
    {
        get
        {
            if (_Shadow == null)
            {
                _Shadow = transform.Find("Shadow").GetComponent<UISprite>();
            }
            return _Shadow;
        }
    }

    public GameObject ChestStars
    {
        get
        {
            if (_ChestStars == null)
            {
                _ChestStars = transform.Find("chestStars").gameObject;
            }
            return _ChestStars;
        }
    }

    /// <summary>
    /// Builds the prefab through PrefabCreator and then runs Init, so the returned chest already
    /// has its sprite, tint and star effect set.
    /// </summary>
    public static Chest CreateChest(Transform ch_parent, Vector3 chest_coords, Vector2 tile_coords, ChestData chestData, bool createAtGoldMine = false)
    {
        Chest chest = PrefabCreator.CreateChest(ch_parent, chest_coords, tile_coords, chestData);
        chest.Init(createAtGoldMine);
        return chest;
    }

    public void Init(bool createAtGoldMine)
    {
        Picture.spriteName = Data.sprite;
        // Wood and stone small chests are first snapped to their sprite's pixel size and then
        // shrunk to 80 %. For example, a 50×40 sprite ends at a scale of 40×32.
        if (Data != null && Data.GetType() == typeof(SmallChestData))
        {
            if (Data.reward.Type == LevelReward.RewardType.WOOD || Data.reward.Type == LevelReward.RewardType.STONE)
            {
                float scale = 0.8f;
                Picture.MakePixelPerfect();
                Picture.transform.localScale = new Vector3(Picture.transform.localScale.x * scale, Picture.transform.localScale.y * scale, Picture.transform.localScale.z);
            }
        }
        // Gold from a small chest dropped at a gold mine swaps to the coin-bank sprite in
        // Interface_2_Atlas, scaled to 70 % of its pixel size and lowered by 5 units.
        if (Data != null && Data.GetType() == typeof(SmallChestData) && createAtGoldMine && Data.reward.Type == LevelReward.RewardType.GOLD)
        {
            Picture.atlas = AtlasHandler.GetAtlasByString("Interface_2_Atlas");
            Picture.spriteName = "coins_bank";
            float scale = 0.7f;
            Picture.MakePixelPerfect();
            Picture.transform.localScale = new Vector3(Picture.transform.localScale.x * scale, Picture.transform.localScale.y * scale, Picture.transform.localScale.z);
            Picture.transform.localPosition += new Vector3(0f, -5f, 0f);
        }
        Picture.color = UserDataStorage.currentLevel.colorTintChest;
        // The star effect shows only when Data is not a SmallChestData, which covers premium
        // chests, other chest types and a null Data.
        bool active = Data as SmallChestData == null;
        ChestStars.SetActive(active);
        alreadyCollected = false;
    }

    public override void Collect()
    {
        if (collected)
        {
            return;
        }
        collected = true;
        // The quest signal is sent before the type-specific branch, so every collected chest
        // counts toward quests whatever reward path follows.
        QuestHandler.GetSignal(QuestHandler.QuestSignal.ChestCollected, Data, 1);
        if (Data is SmallChestData)
        {
            ApplyAndShowReward();
        }
        else if (Data is PremiumChestData)
        {
            AddChestToReserve();
        }
        else
        {
            AddChestToEndLevelRewards();
        }
        base.Collect();
    }

    /// <summary>
    /// Small chests run the sequence at once. Other chests first wait delaytime seconds through
    /// Initializer.WaitForProcedure, and the null checks inside the delegates cover the object
    /// having been destroyed during that wait.
    /// </summary>
    public override void AnimateAndCollect(float delaytime = 0f)
    {
        if (alreadyCollected || (transform == null))
        {
            return;
        }
        alreadyCollected = true;
        Common.VoidDelegate act = delegate
        {
            if (!(this == null) && !(transform == null))
            {
                // act3 collects the chest and then destroys it. Small chests are destroyed only
                // after OpenChest's fade finishes; other chests are destroyed straight away,
                // because their flight effect has already played.
                Common.VoidDelegate act3 = delegate
                {
                    Collect();
                    Common.VoidDelegate act5 = delegate
                    {
                        if (this != null && gameObject != null)
                        {
                            global::UnityEngine.Object.Destroy(gameObject);
                        }
                    };
                    if (Data is SmallChestData)
                    {
                        OpenChest(act5);
                    }
                    else
                    {
                        act5();
                    }
                };
                if (!(Data is SmallChestData))
                {
                    // Non-small chests make their picture transparent and deactivate the object.
                    // The RewardEffect flight then stands in for the chest on screen.
                    Color color = Picture.color;
                    color.a = 0f;
                    Picture.color = color;
                }
                if (Data is SmallChestData)
                {
                    act3();
                }
                else if (Data is PremiumChestData)
                {
                    gameObject.SetActive(false);
                    Vector3 item = transform.position;
                    Vector3 v = Vector3.zero;
                    v = BattlefieldWindow.RewardChestsPos;
                    // The start and end of the flight share one depth, 5 units in front of the
                    // reward-counter position. For example, a counter at z = 0 gives a flight at z
                    // = -5 from the chest's x/y to the counter's x/y.
                    item.z = (v.z = BattlefieldWindow.RewardChestsPos.z - 5f);
                    RewardEffect.CreateRewardEffect(WindowScriptCore<BattlefieldWindow>.instance.transform.root, item, v, act3, RewardEffect.Effect_Type.PREMIUM_CHEST);
                }
                else
                {
                    gameObject.SetActive(false);
                    Vector3 item = transform.position;
                    Vector3 v = Vector3.zero;
                    v = BattlefieldWindow.RewardChestsPos;
                    item.z = (v.z = BattlefieldWindow.RewardChestsPos.z - 5f);
                    RewardEffect.CreateRewardEffect(WindowScriptCore<BattlefieldWindow>.instance.transform.root, item, v, act3, RewardEffect.Effect_Type.CHEST);
                }
            }
        };
        if (!(Data is SmallChestData))
        {
            Initializer.WaitForProcedure(delaytime, act);
        }
        else
        {
            act();
        }
    }

    /// <summary>
    /// Shows the opened sprite, then fades the shadow and the picture to transparent over 0.5 s
    /// after a 0.4 s delay. The same finishing body, which zeroes both alphas and calls onCompl, is
    /// scheduled by a 0.9 s wait and by the picture tween's completion; both land at about 0.4 +
    /// 0.5 = 0.9 s.
    /// </summary>
    public void OpenChest(Common.VoidDelegate onCompl)
    {
        Picture.spriteName = Data.openedSprite;
        Holoville.HOTween.Core.TweenDelegate.TweenCallback onComplete = delegate
        {
            if (this != null)
            {
                Shadow.alpha = 0f;
                Picture.alpha = 0f;
                if (onCompl != null)
                {
                    onCompl();
                }
            }
        };
        Common.VoidDelegate act = delegate
        {
            if (this != null)
            {
                Shadow.alpha = 0f;
                Picture.alpha = 0f;
                if (onCompl != null)
                {
                    onCompl();
                }
            }
        };
        Initializer.WaitForProcedure(0.9f, act);
        Holoville.HOTween.HOTween.To(Shadow, FADE_TIME, new Holoville.HOTween.TweenParms().Prop("color", new Color(1f, 1f, 1f, 0f)).Delay(FADE_DELAY));
        Holoville.HOTween.HOTween.To(Picture, FADE_TIME, new Holoville.HOTween.TweenParms().Prop("color", new Color(1f, 1f, 1f, 0f)).OnComplete(onComplete).Delay(FADE_DELAY));
    }

    private void AddChestToEndLevelRewards()
    {
        CollectInfoWindow.AddChest(Data);
        BattlefieldWindow.UpdateRewardCount();
    }

    private void AddChestToReserve()
    {
        CollectInfoWindow.AddChest(Data);
        BattlefieldWindow.UpdateRewardCount();
    }

    /// <summary>
    /// Records the reward for the level summary, applies it, refreshes the battle item bar if one
    /// exists, and gives item rewards to the field. It then plays the pickup effect and sound and
    /// flies the reward from the chest toward the top panel at z = -5.
    /// </summary>
    private void ApplyAndShowReward()
    {
        UserDataStorage.AddCollectedOnLevelReward(Data.reward);
        UserDataStorage.ApplyReward(Data.reward, true);
        if (BattleItemsController.instance != null)
        {
            BattleItemsController.instance.UpdateBattleItems();
        }
        if (Data.reward.Type == LevelReward.RewardType.ITEM)
        {
            FieldController.instance.addItem(Data.reward.item_reward_id, Data.reward.quantity);
        }
        SkillEffect.CreateEffect(transform, new Vector3(0f, -10f, 0f), SkillEffect.EffectType.SMALL_CHEST_PICKUP, true, true);
        SoundManager.Play("fight_chest");
        GameObject rewardContainer = TopPanel.instance.gameObject;
        Vector3 position = transform.position;
        position.z = -5f;
        FlyReward.MakeReward(rewardContainer, position, Data.reward, true, Vector3.zero);
    }

    /// <summary>
    /// Hit test against an axis-aligned box centred on the picture's world position, whose width
    /// and height are taken from its localScale. For example, a picture at (100, 50) with scale
    /// (40, 30) accepts x from 80 to 120 and y from 35 to 65, edges included.
    /// </summary>
    public override bool Collided(Vector3 pos)
    {
        if (Picture.transform.position.x - Picture.transform.localScale.x / 2f <= pos.x && Picture.transform.position.x + Picture.transform.localScale.x / 2f >= pos.x && Picture.transform.position.y - Picture.transform.localScale.y / 2f <= pos.y && Picture.transform.position.y + Picture.transform.localScale.y / 2f >= pos.y)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Scans the 3×3 block of tiles centred on the chest, including its own tile. Any enemy that is
    /// not a wall blocks collection; only when none is found does the base rule decide.
    /// </summary>
    public override bool AvailableForCollecting(bool firstTimeCheck = true)
    {
        for (int i = -1; i <= 1; i++)
        {
            for (int j = -1; j <= 1; j++)
            {
                if (FieldUtils.EnemyOnTile(new Vector2(Coords.x + (float)i, Coords.y + (float)j)) != null && !FieldUtils.EnemyOnTile(new Vector2(Coords.x + (float)i, Coords.y + (float)j)).Data.IsWall)
                {
                    return false;
                }
            }
        }
        return base.AvailableForCollecting();
    }

    /// <summary>
    /// After the base rejection handling, it highlights the same non-wall enemies in the 3×3 block
    /// that AvailableForCollecting treats as blockers.
    /// </summary>
    public override void ProcessCollectRejection()
    {
        base.ProcessCollectRejection();
        for (int i = -1; i <= 1; i++)
        {
            for (int j = -1; j <= 1; j++)
            {
                EnemyMonster enemyMonster = FieldUtils.EnemyOnTile(new Vector2(Coords.x + (float)i, Coords.y + (float)j));
                if (enemyMonster != null && !enemyMonster.Data.IsWall)
                {
                    enemyMonster.ShowNewTweened();
                }
            }
        }
    }
}
