/*
 * Shows another player's profile: their army laid out on a tile grid, PvP ranks, likes, level,
 * achievements, and buttons for liking, friend invites, guild invites and chat.
 * initPlayerInfoWindow opens the window, clears old content and, when the server is used, raises
 * two waiting flags and asks JalviRo for the PvP player and the achievements. Each static handler
 * clears its flag, stores its result in shared static state, refreshes the window, and the loading
 * overlay hides once both flags are false. Resize builds the tile grid that updateArmy later
 * searches and lights. Closing clears everything and, after a fade, reopens the window recorded in
 * cameFrom.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using System;
using System.Linq;


public class PlayerInfoWindow : WindowScriptCore<PlayerInfoWindow>
{
    #region STATIC METHOD

    /// <summary>
    /// Both waiting flags are set together before the two requests go out and are cleared by their
    /// own handler or by closing; the loading overlay hides only when both are false.
    /// </summary>
    public static bool WaitingPvPPlayerByAccountId = false;
    public static bool WaitingPlayerAchievByAccountId = false;
    /// <summary>
    /// Profile currently shown, filled by the PvP handler or by a fake enemy offline; the button
    /// handlers and the close delegate read its account_id and user_id.
    /// </summary>
    public static PVPPlayer curEnemy;
    /// <summary>
    /// Achievements of the shown player; the handler stores the result even when it is null, and
    /// updateInfo, the guild invite and the friend invite read its UserSocialId.
    /// </summary>
    public static UserAchievements curAchiev;

    /// <summary>
    /// Replaced with a new list on every updateArmy call, holding one MonsterData per saved army
    /// monster, in save order.
    /// </summary>
    public List<MonsterData> curArmy = new List<MonsterData>();
    private Transform _enemyTileContainer;
    /// <summary>
    /// Each lazy accessor in this class runs Find on first use and caches the result; a missing
    /// child makes Find return null, so accessors that go on to .gameObject or GetComponent throw
    /// rather than return null.
    /// </summary>
    private Transform enemyTileContainer
    {
        get
        {
            if (_enemyTileContainer == null)
            {
                _enemyTileContainer = this.transform.Find("ArmyContainer/ArmyTiles");
            }
            return _enemyTileContainer;
        }
    }
    private Transform _enemyUnitContainer;
    private Transform enemyUnitContainer 
    {
        get
        {
            if (_enemyUnitContainer == null)
            {
                _enemyUnitContainer = this.transform.Find("ArmyContainer/ArmyUnits");
            }
            return _enemyUnitContainer;
        }
    }

    /// <summary>
    /// Filled only by Resize, which destroys and recreates the grid; updateArmy looks tiles up here
    /// by column and row, and EmptyEnemyTilesAndMonsters resets their indicators without destroying
    /// them.
    /// </summary>
    private List<BackpackTile> tiles = new List<BackpackTile>();

    /// <summary>
    /// startTransform and startPlayer are captured once in Start while still zero, and Show
    /// restores them so the achievements list opens scrolled to its start; a real starting position
    /// of exactly zero would read as not captured, and Show would then skip the restore.
    /// </summary>
    private Vector3 startTransform = Vector3.zero;
    private Vector4 startPlayer = Vector4.zero;

    private GameObject _left_border;
    private GameObject left_border
    {
        get
        {
            if (_left_border == null)
            {
                _left_border = this.transform.Find("InterfaceItems/BorderSprite").gameObject;
            }
            return _left_border;
        }
    }

    private UILabel _TeamTitle_TF;
    private UILabel TeamTitle_TF
    {
        get
        {
            if (_TeamTitle_TF == null)
            {
                _TeamTitle_TF = this.transform.Find("TopLeftContainer/TeamTitle_TF").GetComponent<UILabel>();
            }
            return _TeamTitle_TF;
        }
    }

    private UILabel _Level_TF;
    private UILabel Level_TF
    {
        get
        {
            if (_Level_TF == null)
            {
                _Level_TF = this.transform.Find("TopLeftContainer/Exp/Level_TF").GetComponent<UILabel>();
            }
            return _Level_TF;
        }
    }

    private UILabel _PvP_Monthly_tf;
    private UILabel PvP_Monthly_tf
    {
        get
        {
            if (_PvP_Monthly_tf == null)
            {
                _PvP_Monthly_tf = this.transform.Find("TopContainer/PvE_Info/PvE_tf").GetComponent<UILabel>();
            }
            return _PvP_Monthly_tf;
        }
    }

    private UILabel _PvP_tf;
    private UILabel PvP_tf
    {
        get
        {
            if (_PvP_tf == null)
            {
                _PvP_tf = this.transform.Find("TopContainer/PvP_Info/PvP_tf").GetComponent<UILabel>();
            }
            return _PvP_tf;
        }
    }

    private UILabel _like_tf;
    private UILabel like_tf
    {
        get
        {
            if (_like_tf == null)
            {
                _like_tf = this.transform.Find("TopContainer/AllLikes/like_tf").GetComponent<UILabel>();
            }
            return _like_tf;
        }
    }
    /// <summary>
    /// Local like total, seeded from curEnemy.like_count, so the like button can bump the label
    /// without waiting for a reload.
    /// </summary>
    private int likeCount;

    private UILabel _army_strength_tf;
    private UILabel army_strength_tf
    {
        get
        {
            if (_army_strength_tf == null)
            {
                _army_strength_tf = this.transform.Find("BottomLeft/ArmyStr/army_strength_tf").GetComponent<UILabel>();
            }
            return _army_strength_tf;
        }
    }

    private UISprite _sky;
    private UISprite sky
    {
        get
        {
            if (_sky == null)
            {
                _sky = this.transform.Find("ArmyContainer/Sky").GetComponent<UISprite>();
            }
            return _sky;
        }
    }

    private GameObject _closeButton;
    private GameObject closeButton
    {
        get
        {
            if (_closeButton == null)
            {
                _closeButton = this.transform.Find("TopRightContainer/Button_Close").gameObject;
            }
            return _closeButton;
        }
    }

    private GameObject _InviteButton;
    private GameObject InviteButton
    {
        get
        {
            if (_InviteButton == null)
            {
                _InviteButton = this.transform.Find("BottomButtonsPanel/InviteButton").gameObject;
            }
            return _InviteButton;
        }
    }

    private GameObject _LikeButton;
    private GameObject LikeButton
    {
        get
        {
            if (_LikeButton == null)
            {
                _LikeButton = this.transform.Find("BottomContainer/LikeButton").gameObject;
            }
            return _LikeButton;
        }
    }

    private GameObject _AwakeButton;
    private GameObject AwakeButton
    {
        get
        {
            if (_AwakeButton == null)
            {
                _AwakeButton = this.transform.Find("BottomButtonsPanel/AwakeButton").gameObject;
            }
            return _AwakeButton;
        }
    }

    /// <summary>
    /// Assigned in the inspector, unlike the other buttons, which are found by path.
    /// </summary>
    public GameObject ChatButton;

    private GameObject _GuildInvite;
    private GameObject GuildInvite
    {
        get
        {
            if (_GuildInvite == null)
            {
                _GuildInvite = this.transform.Find("BottomButtonsPanel/GuildInvite").gameObject;
            }
            return _GuildInvite;
        }
    }

    private PlayerInfoWindowItemController _AchievementsListController;
    private PlayerInfoWindowItemController AchievementsListController
    {
        get
        {
            if (_AchievementsListController == null)
            {
                _AchievementsListController = this.transform.Find("Achievements/AchievementsListController").GetComponent<PlayerInfoWindowItemController>();
            }
            return _AchievementsListController;
        }
    }

    private UnityEngine.BoxCollider _sliderCollider;
    private UnityEngine.BoxCollider sliderCollider
    {
        get
        {
            if (_sliderCollider == null)
            {
                _sliderCollider = this.transform.Find("Achievements/AchievementsListController/DragObject").GetComponent<UnityEngine.BoxCollider>();
            }
            return _sliderCollider;
        }
    }


    /// <summary>
    /// These inspector references are moved and scaled in Resize to fit the current screen width.
    /// </summary>
    public Transform frame;
    public Transform podlozha_bg;
    public Transform topPodl;
    public Transform botPodl;
    public Transform loading_bg;
    public GameObject loading_tf;

    // For previus window activation
    public static PreviusWindow cameFrom = PreviusWindow.RatingWindow;

    /// <summary>
    /// Read only by the switch in onCloseButtonClicked; each value decides which windows reopen
    /// after this one closes, and NONE is set by the chat button.
    /// </summary>
    public enum PreviusWindow
    {
        RatingWindowFromPvPDefeat,
        RatingWindowFromLevelCompleted,
        RatingWindowFromMatchLog,
        RatingWindow,
        RevengeWindow,
        FriendsWindow,
        TeamWindow,
        TeamWindowPvP,
        TournamentWindow,
        GuildWindow,
        GuildMembersWindow,
        BossRaidRatingWindow,
        ChatWindow,
        NONE
    }
        
    /// <summary>
    /// Stores AlreadyFriend in the static isFriend, which updateArmy reads to keep the invite
    /// button hidden; all action buttons start hidden and are turned on only once data arrives.
    /// </summary>
    public static void initPlayerInfoWindow(string opponent_account_id, bool AlreadyFriend = false)
    {
        isFriend = AlreadyFriend;
        WindowManager.ShowWindow(NAME);
        instance.loadingState(true);
        instance.EmptyEnemyTilesAndMonsters();
        instance.InviteButton.SetActive(false);
        instance.LikeButton.SetActive(false);
        instance.ChatButton.SetActive(false);
        instance.AwakeButton.SetActive(false);
        instance.GuildInvite.SetActive(false);
        if (GameSettings.USE_SERVER)
        {
            // Both flags go up before either request is sent, so whichever handler runs first
            // cannot hide the loading overlay while the other result is still pending.
            WaitingPlayerAchievByAccountId = true;
            WaitingPvPPlayerByAccountId = true;

            JalviRo.GetPvPPlayerByAccountId(opponent_account_id);
            JalviRo.GetPlayerAchievByAccountId(opponent_account_id);
        }
        else
        {
            // Offline path: the first fake enemy is drawn at once, and curAchiev is not touched,
            // so updateInfo and the guild invite logic do not run here.
            curEnemy = PvPWindow.GetFakeEnemies(1)[0];
            WindowScriptCore<PlayerInfoWindow>.instance.updateArmy();
        }
    }

    /// <summary>
    /// Called by both handlers; the overlay hides on whichever result arrives second, whatever
    /// their order.
    /// </summary>
    private void checkForAllLoadCompleted()
    {
        if (!WaitingPlayerAchievByAccountId && !WaitingPvPPlayerByAccountId) 
        {
            loadingState(false);
        }
    }

    /// <summary>
    /// The flag is cleared even for a null result so loading can still finish; a null result is
    /// stored in curAchiev but skips updateInfo, which reads curAchiev's fields.
    /// </summary>
    public static void PlayerAchievByAccountIdRecievedHandler(UserAchievements curAch)
    {
        WaitingPlayerAchievByAccountId = false;
        curAchiev = curAch;
        if (curAch != null)
        {
            instance.updateInfo();
        }
        instance.checkForAllLoadCompleted();
    }

    /// <summary>
    /// Unlike the achievements handler, a null player leaves curEnemy at its previous value and
    /// skips the army refresh.
    /// </summary>
    public static void PvPPlayerByAccountIdRecievedHandler(PVPPlayer pvp_player)
    {
        WaitingPvPPlayerByAccountId = false;
        if (pvp_player != null)
        {
            curEnemy = pvp_player;
            instance.updateArmy();
        }
        instance.checkForAllLoadCompleted();
    }

    #endregion

    /// <summary>
    /// Tiles are kept and only have their indicators switched off, while spawned monsters are
    /// destroyed; the loop runs from the last child down to index 0.
    /// </summary>
    void EmptyEnemyTilesAndMonsters() 
    {
        for (int i = 0; i < tiles.Count; i++)
        {
            tiles[i].SetIndicatorsEnabled(false, false, -1, false, false, ModifierType.GOLD, 999);
        }
        for (int i = enemyUnitContainer.childCount - 1; i > -1; i--)
        {
            Destroy(enemyUnitContainer.GetChild(i).gameObject);
        }
        army_strength_tf.text = "";
        PvP_tf.text = "";
        PvP_Monthly_tf.text = "";
        like_tf.text = "";
        Level_TF.text = "";
        TeamTitle_TF.text = "";
        
        // Resetting likeCount here keeps a like click from adding to the previous profile's total.
        likeCount = 0;
    }

    private static bool isFriend = false;

    /// <summary>
    /// The guild invite appears only when the shown social id differs from the local one, the shown
    /// player has no guild name, and the local user either has guild open or a GuildStatusInt above
    /// 0.
    /// </summary>
    public void updateInfo()
    {
        AchievementsListController.updateItems();
        
        if (JalviRo.GetSocialIdFromPlayerPrefs() != curAchiev.UserSocialId &&
            string.IsNullOrEmpty(curAchiev.GuildName) &&
            (UserDataStorage.achievements.isOpenGuild ||
             UserDataStorage.achievements.GuildStatusInt > 0))
        {
            instance.GuildInvite.SetActive(true);
        }
        else
        {
            instance.GuildInvite.SetActive(false);
        }
    }

    /// <summary>
    /// Ranks are shown one-based: a weekly rank of 0 shows "1", while a negative rank or PvP being
    /// unavailable shows "-"; army strength is truncated by the int cast, so 1234.9 shows "1234".
    /// </summary>
    public void updateArmy()
    {
        army_strength_tf.text = ((int)curEnemy.armyStrength).ToString();
        PvP_tf.text = !UserDataStorage.PvP_Available || curEnemy.pvp_weekly_rank < 0 ? "-" : (curEnemy.pvp_weekly_rank + 1).ToString();
        PvP_Monthly_tf.text = !UserDataStorage.PvP_Available || curEnemy.pvp_monthly_rank < 0 ? "-" : (curEnemy.pvp_monthly_rank + 1).ToString();
        like_tf.text = curEnemy.like_count.ToString();
        likeCount = curEnemy.like_count;
        Level_TF.text = curEnemy.level.ToString();
        TeamTitle_TF.text = curEnemy.user_id;

        curArmy = new List<MonsterData>();
        // real_id is numbered in save-data order from 4050, so the third monster gets 4052.
        int monsterId = 4050;
        foreach(MonsterSaveData mon in curEnemy.ArmyMonsterSaveData) 
        {
            MonsterData monster = MonsterData.ApplySaveData(mon);
            List<int> skin = SkinDataHelper.GetMonsterSkinFamilies(monster.monster_id);
            // Picks the first active enemy skin that belongs to one of this monster's skin
            // families; when none matches, Find returns 0 and 0 is passed to GetSkin.
            var enemySkin = new List<int>(curEnemy.skins.active).Find(x => skin.Contains(x));
            monster.ApplySkin(SkinDataHelper.GetSkin(enemySkin, monster.monster_id));
            monster.real_id = monsterId;
            monsterId++;
            curArmy.Add(monster);
            monster.Owner = MonsterData.OwnerType.ENEMY;
            // Unit position from its army place: place (2, 1) gives x = 2 × 99 = 198, y = (5 − 1)
            // × 73 = 292, z = 0.1 × 4 = 0.4.
            float x = mon.ArmyPlace.x * 99f;
            float y = (5f - mon.ArmyPlace.y) * 73;
            float z = 0.1f * (5f - mon.ArmyPlace.y);
            Vector3 position = new Vector3(x, y, z);
            FieldMonster newMon = PrefabCreator.CreateFieldMonster(enemyUnitContainer, position, monster, mon.ArmyPlace, MonsterData.OwnerType.ENEMY, false);
            newMon.gameObject.name = "monster_" + mon.ArmyPlace.x + "_" + mon.ArmyPlace.y;
            newMon.SetRarityInfoEnabled(true);
            // Set Tile Light
            var tile = tiles.Find(tl => tl.column == mon.ArmyPlace.y && tl.row == -mon.ArmyPlace.x);
            if (tile != null)
            {
                // Warlord is decided by monster_id, so every army monster sharing the warlord's
                // monster_id is flagged.
                bool isWarlord = mon.monster_id == curEnemy.warlord_monster_id;
                bool hasInborn = monster.inbornModificator != null && monster.inbornModificator.HasInbornBonus();
                // When the monster has no inborn bonus, GOLD is passed only as a placeholder type
                // next to hasInborn = false.
                ModifierType inbornType = ModifierType.GOLD;
                if (monster.inbornModificator != null && monster.inbornModificator.HasInbornBonus())
                    inbornType = monster.inbornModificator.modifierType;
                tile.SetIndicatorsEnabled(true, hasInborn, monster.level, monster.level == monster.max_level, isWarlord, inbornType, -3.66f);
            }
        }

        AchievementsListController.updatePlayDays(curEnemy.totalPlayDays);
        // All four buttons stay hidden on the local player's own profile; like also needs the
        // profile not already liked, and invite needs a free friend slot and isFriend false.
        var likeButtonState = curEnemy.account_id != JalviRo.GetAccountId() && !curEnemy.liked;
        var inviteButtonState = curEnemy.account_id != JalviRo.GetAccountId() && UserDataStorage.CurFriends_IDs_List.Count < UserDataStorage.MaxFriendsCount && !isFriend;
        var awakeButtonState = curEnemy.account_id != JalviRo.GetAccountId();
        var chatButtonState = curEnemy.account_id != JalviRo.GetAccountId();
        instance.InviteButton.SetActive(inviteButtonState);
        instance.LikeButton.SetActive(likeButtonState);
        instance.ChatButton.SetActive(chatButtonState);
        instance.AwakeButton.SetActive(awakeButtonState);
    }

    /// <summary>
    /// Shows or hides the loading backdrop and its label together.
    /// </summary>
    public void loadingState(bool setLoading = true)
    {
        loading_bg.gameObject.SetActive(setLoading);
        loading_tf.SetActive(setLoading); 
    }

    /// <summary>
    /// Lays everything out from the left screen edge: the border sits 303 units right of it, the
    /// background starts at the border, and the top and bottom strips run from 14 left of the edge
    /// to 15 past the right edge.
    /// </summary>
    public override void Resize()
    {
        base.Resize();
        Transform leftBorderRect = left_border.transform;
        leftBorderRect.position = new Vector3(Initializer.instance.LeftScreenPos() + 303, leftBorderRect.position.y, leftBorderRect.position.z);
        frame.localScale = new Vector3(Initializer.instance.GetWorldWidth() + 25, frame.localScale.y, frame.localScale.z);
        podlozha_bg.position = new Vector3(leftBorderRect.position.x, podlozha_bg.position.y, podlozha_bg.position.z);
        // Background width is the world width minus the border's offset from the left edge plus
        // 20; with the border 303 in, that is worldWidth − 283.
        podlozha_bg.localScale = new Vector3(Initializer.instance.GetWorldWidth() - (leftBorderRect.position.x - Initializer.instance.LeftScreenPos()) + 20, podlozha_bg.localScale.y, podlozha_bg.localScale.z);
        topPodl.position = new Vector3(Initializer.instance.LeftScreenPos() - 14, topPodl.position.y, topPodl.position.z);
        botPodl.position = new Vector3(Initializer.instance.LeftScreenPos() - 14, botPodl.position.y, botPodl.position.z);
        loading_bg.localScale = new Vector3(Initializer.instance.GetWorldWidth(), Initializer.instance.GetWorldHeight(), loading_bg.localScale.z);
        topPodl.localScale = new Vector3(Initializer.instance.RightScreenPos() - topPodl.position.x + 15, topPodl.localScale.y, topPodl.localScale.z);
        botPodl.localScale = new Vector3(Initializer.instance.RightScreenPos() - botPodl.position.x + 15, botPodl.localScale.y, botPodl.localScale.z);
        Transform sky = this.sky.transform;
        sky.position = new Vector3(leftBorderRect.position.x, sky.position.y, sky.position.z);
        enemyTileContainer.position = new Vector3(leftBorderRect.position.x - 55, enemyTileContainer.position.y, enemyTileContainer.position.z);
        enemyUnitContainer.position = new Vector3(leftBorderRect.position.x - 55, enemyUnitContainer.position.y, enemyUnitContainer.position.z);
        // Tile rows fill the space left of the border: an offset of 303 gives (int)(303 / 99) + 1
        // = 3 + 1 = 4 rows of 5 tiles, 20 in total.
        int tilesCount = (int)((leftBorderRect.position.x - Initializer.instance.LeftScreenPos()) / 99f) + 1;

        // The old grid is destroyed and the list replaced, so any indicators lit by updateArmy are
        // lost until updateArmy runs again.
        for (int i = enemyTileContainer.childCount - 1; i > -1; i--)
        {
            Destroy(enemyTileContainer.GetChild(i).gameObject);
        }
        tiles = new List<BackpackTile>();
        // Sky sprite follows the current level's decor, or the name "" when no level is loaded.
        if (UserDataStorage.currentLevel != null)
        {
            this.sky.spriteName = DecorDataHelper.getSkyByName(UserDataStorage.currentLevel.decorName);
        }
        else
        {
            this.sky.spriteName = DecorDataHelper.getSkyByName("");
        }

        for (int i = 0; i < tilesCount; i++)
        {
            var row = new GameObject("TileRow_" + i);
            row.transform.parent = enemyTileContainer;
            row.transform.localScale = new Vector3(1, 1, 1);
            // Each row is shifted 99 units further left than the one before it.
            row.transform.localPosition = new Vector3(-i * 99f, 0, 0);
            MyUtil.SetLayerRecursively(row, enemyTileContainer.gameObject.layer);
            for (int j = 0; j < 5; j++)
            {
                // A fresh empty row of width 5 is built for each tile, using the outer row index
                // i.
                var tileData = RowData.EmptyRow(i, 5);
                var tile = PrefabCreator.CreateTile(row.transform, tileData, j, 0, "backpack_tile", "wood", -0.1f);
                tile.applyColorTint(Color.white, Color.white);
                if (UserDataStorage.currentLevel != null)
                {
                    tile.GenerateDecorAndBg(UserDataStorage.currentLevel.decorName);
                }

                (tile as BackpackTile).SetIndicatorsEnabled(false, false, -1, false, false, ModifierType.GOLD, 999);
                (tile as BackpackTile).tileState = BackpackTile.State.OPEN;
                // Colliders are turned off so the display grid takes no clicks.
                tile.GetComponent<BoxCollider>().enabled = false;
                tiles.Add(tile as BackpackTile);
            }
        }
    }

    /// <summary>
    /// Init gets the border's x so the achievements list is set up relative to it; the slider
    /// collider height is achieves.Count × EACH_ITEM_SHIFT − 600, and centering at half that height
    /// makes it extend upward from its origin.
    /// </summary>
    void Start()
    {
        AchievementsListController.Init(left_border.transform.position.x);
        EmptyEnemyTilesAndMonsters();
        sliderCollider.size = new Vector3(sliderCollider.size.x, AchievementsListController.achieves.Count * PlayerInfoWindowItemController.EACH_ITEM_SHIFT - (4 * 150), sliderCollider.size.z);
        sliderCollider.center = new Vector3(sliderCollider.center.x, sliderCollider.size.y / 2, sliderCollider.center.z);

        // Each button is wired once here; ChatButton must already be assigned in the inspector by
        // this point.
        ButtonEventListener.AddFunctionToButton(closeButton, onCloseButtonClicked);
        ButtonEventListener.AddFunctionToButton(InviteButton, onInviteButtonClicked);
        ButtonEventListener.AddFunctionToButton(LikeButton, onLikeButtonClicked);
        ButtonEventListener.AddFunctionToButton(AwakeButton, onAwakeButtonClicked);
        ButtonEventListener.AddFunctionToButton(ChatButton, onChatButtonClicked);
        ButtonEventListener.AddFunctionToButton(GuildInvite, onGuildInviteClicked);
        // The list position is captured only on the first Start, while startTransform is still
        // zero, so later Show calls restore to this first state.
        if (startTransform == Vector3.zero)
        {
            startTransform = AchievementsListController.transform.localPosition;
            startPlayer = AchievementsListController.GetComponent<UIPanel>().clipRange;
        }
    }

    /// <summary>
    /// Chat works through closing: cameFrom is set to NONE so the close delegate hides all windows,
    /// shows the map and opens chat with this player.
    /// </summary>
    void onChatButtonClicked()
    {
        if (curEnemy != null && !string.IsNullOrEmpty(curEnemy.account_id))
        {
            cameFrom = PreviusWindow.NONE;
            onCloseButtonClicked();
        }
    }

    /// <summary>
    /// Writes the local user's own name into the title label, replacing the shown player's user_id.
    /// </summary>
    public void UpdatePlayerName()
    {
        TeamTitle_TF.text = UserDataStorage.UserName;
    }

    void onAwakeButtonClicked()
    {
        instance.AwakeButton.SetActive(false);
        var targetAccountId = curEnemy.account_id;
        if (GameSettings.USE_SERVER)
        {
        }
    }

    /// <summary>
    /// Hiding the button allows one like per refresh; the label rises at once, and the server is
    /// told only when USE_SERVER is on and a profile is loaded.
    /// </summary>
    void onLikeButtonClicked()
    {
        instance.LikeButton.SetActive(false);
        likeCount += 1;
        like_tf.text = likeCount.ToString();
        if (GameSettings.USE_SERVER && curEnemy != null)
        {
            JalviRo.SetLikeToPlayer(curEnemy.account_id);
        }
    }

    /// <summary>
    /// Sends the local player's guild id with the shown player's social id; it needs curAchiev set
    /// and the local player in a guild.
    /// </summary>
    void onGuildInviteClicked()
    {
        instance.GuildInvite.SetActive(false);
        var guildId = JalviRo.AllGuildInfo.GetPlayerGuild().id;
        var designatedUUID = curAchiev.UserSocialId;
        JalviRo.SendInviteToPlayerWithSocialId(guildId, designatedUUID);
    }

    /// <summary>
    /// The button hides before any check, so it stays hidden even when no invite goes out; a full
    /// friend list shows a message, and an account already in the pending invites dictionary is
    /// skipped without notice.
    /// </summary>
    void onInviteButtonClicked()
    {
        instance.InviteButton.SetActive(false);
        if (GameSettings.USE_SERVER)
        {
            if (curEnemy != null && JalviRo.GetAccountId() != curEnemy.account_id && curAchiev != null)
            {
                if (UserDataStorage.CurFriends_IDs_List.Count < UserDataStorage.MaxFriendsCount)
                {
                    if (!UserDataStorage.CurInvites_UserId_InvID_Dic.ContainsKey(curEnemy.account_id))
                    {
                        Dictionary<string, string> param = new Dictionary<string, string>();
                        param.Add("Action", "Invite");
                        StatisticsHelper.SendFlury("Window_opened:" + transform.name, param);

                        QuestHandler.GetSignal(QuestHandler.QuestSignal.FriendInvited);
                        JalviRo.InvitePlayerAfterPvP(curAchiev.UserSocialId);
                    }
                }
                else
                {
                    PictureWindow.ShowMessage(PictureWindow.ShowMessageType.CANT_ADD_FRIEND);
                }
            }
        }
    }

    /// <summary>
    /// Waiting flags and shown content are cleared at once, while the window switch waits inside
    /// the delegate given to the one-second fade.
    /// </summary>
    void onCloseButtonClicked()
    {
        WaitingPvPPlayerByAccountId = false;
        WaitingPlayerAchievByAccountId = false;
        AchievementsListController.setToDefaultState();
        instance.EmptyEnemyTilesAndMonsters();
        // The top panel is shown again only if Show found it visible.
        if (!TopPanelPrevHided)
        {
            TopPanel.instance.show();
        }
        Common.VoidDelegate dbf = () =>
            {
                WindowManager.HideWindow(NAME);
                switch (cameFrom)
                {
                    case PreviusWindow.RatingWindowFromLevelCompleted:
                        WindowManager.SetBackFadeEnabled();
                        WindowManager.ShowWindow(LevelCompletedWindow.NAME);
                        RatingWindow.ShowPrevRatingWindow();
                        break;
                    case PreviusWindow.RatingWindowFromPvPDefeat:
                        WindowManager.SetBackFadeEnabled();
                        WindowManager.ShowWindow(PvPDefeatWindow.NAME);
                        RatingWindow.ShowPrevRatingWindow();
                        break;
                    case PreviusWindow.RatingWindow:
                        RatingWindow.ShowPrevRatingWindow();
                        break;
                    case PreviusWindow.RevengeWindow:
                        MatchLogWindow.ShowPrevMatchesLogWindow();
                        break;
                    case PreviusWindow.FriendsWindow:
                        WindowManager.ShowWindow(FriendsWindow.NAME);
                        break;
                    case PreviusWindow.TeamWindow:
                        WindowManager.ShowWindow(BackPackWindow.NAME);
                        break;
                    case PreviusWindow.RatingWindowFromMatchLog:
                        RatingWindow.ShowPrevRatingWindow();
                        MatchLogWindow.ShowPrevMatchesLogWindow();
                        break;
                    case PreviusWindow.TeamWindowPvP:
                        WindowManager.ShowWindow(TeamPanelWindow.NAME);
                        WindowManager.ShowWindow(PvPWindow.NAME);
                        break;
                    case PreviusWindow.TournamentWindow:
                        TournamentWindow.ShowPrevTournamentWindow();
                        break;
                    case PreviusWindow.GuildWindow:
                        GuildWindow.ShowGuildWindow(true);
                        break;
                    case PreviusWindow.GuildMembersWindow:
                        WindowManager.ShowWindow(GuildInfoWindow.NAME);
                        GuildMembersWindow.ShowGuildMembersWindow();
                        break;
                    case PreviusWindow.BossRaidRatingWindow:
                        GuildBossFightWindow.ShowPrevGuildBossFightWindow();
                        BossRaidRatingWindow.ShowPrevRatingWindow();
                        break;
                    case PreviusWindow.ChatWindow:
                        WindowManager.ShowWindow(ChatWindow.NAME, null);
                        break;
                    // Opens chat with the closed profile's account id and user name, so curEnemy
                    // must still be set when the fade finishes.
                    case PreviusWindow.NONE:
                        WindowManager.HideAllWindows();
                        WindowManager.ShowWindow(MapWindow.NAME, null, true);
                        ChatWindow.showChatWindow(curEnemy.account_id, curEnemy.user_id);
                        break;
                }
            };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(dbf, 1f);
    }

    /// <summary>
    /// Records in Show whether the top panel was already hidden, so closing restores its earlier
    /// state rather than always showing it.
    /// </summary>
    bool TopPanelPrevHided = false;
    /// <summary>
    /// Enables info actions, hides the top panel and resets the achievements scroll before
    /// base.Show runs.
    /// </summary>
    public override void Show()
    {
        MonsterActionBehaviour<InfoBehaviour>.instance.SetActionAllowed(true);
        TopPanelPrevHided = TopPanel.instance.isTopPanelHided();
        TopPanel.instance.hide();
        if (startTransform != Vector3.zero)
        {
            AchievementsListController.transform.localPosition = startTransform;
            AchievementsListController.GetComponent<UIPanel>().clipRange = startPlayer;
        }
        base.Show();
    }

    public override void Hide()
    {
        base.Hide();
    }
}
