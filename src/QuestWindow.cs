/*
 * Runs the quest window: it finds its child UI objects by path and caches them on first use, sorts
 * the quest containers, and links each tab button to a container that shows one quest kind.
 * ShowQuestWindow fills every container from UserDataStorage.CurrentQuests, picks a tab, sizes the
 * scroll collider and fades the window in. ChangeStateToQuest fades it back out. AddQuest and
 * RemoveQuest send a quest to the container for its kind, or to the Scenery container if none
 * matches, then refresh the badge counts on the tabs. ShowReward plays a separate pop-up for a
 * reward, and Hide sends any tournament points gathered while the window was open.
 */
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;
using TweenCallback = Holoville.HOTween.Core.TweenDelegate.TweenCallback;
using VoidDelegate = Common.VoidDelegate;

public class QuestWindow : WindowScriptCore<QuestWindow>
{
    /// <summary>
    /// Space added per container in MoveContainers, on top of the per-quest gap below.
    /// </summary>
    public static readonly float CONTAINER_TOP_GAP = 60f;
    /// <summary>
    /// Height counted for each quest in MoveContainers; one container with 2 quests adds 60 + 2 *
    /// 145 = 350 to the slider height.
    /// </summary>
    public static readonly float CONTAINER_QUEST_GAP = 145f;
    /// <summary>
    /// Start offset for the height sum in MoveContainers, so the running total begins at -20.
    /// </summary>
    public static readonly float CONTAINER_QUEST_TOP_GAP = 20f;
    /// <summary>
    /// Fade-in time for the reward pop-up and for the whole window panel. The other fades use
    /// TWEEN_OUT_TIME.
    /// </summary>
    private static readonly float TWEEN_IN_TIME = 0.2f;
    /// <summary>
    /// Time the reward pop-up stays fully visible before it starts to fade out.
    /// </summary>
    private static readonly float TWEEN_DELAY = 0.4f;
    private static readonly float TWEEN_OUT_TIME = 0.2f;
    /// <summary>
    /// The drag collider is turned on only when the visible container holds more than this many
    /// quests, so lists of 3 or fewer do not scroll.
    /// </summary>
    private static readonly int MIN_COUNT = 3;

    private GameObject _rewardContainer;
    private UISprite _rewardFade;
    private UISprite _rewardImage;
    private UISprite _rewardMonsterImage;
    private UILabel _rewardName;
    private UILabel _rewardTitle;
    private UILabel _rewardCount;
    private List<QuestContainer> _questContainers;
    private BoxCollider _sliderCollider;
    private UIPanel _dragPanel;
    private GameObject _closeButton;
    private TabButton _dailyButton;
    private UISprite _dailyPimp;
    private UILabel _dailyPimpTf;
    private TabButton _sceneryButton;
    private UISprite _sceneryPimp;
    private UILabel _sceneryPimpTf;
    private TabButton _scriptButton;
    private UISprite _scriptPimp;
    private UILabel _scriptPimpTf;
    private TabButton _tournamentButton;
    private TabButton _idnetAchievButton;
    private UISprite _tournamentPimp;
    private UILabel _tournamentPimpTf;
    private TabButton _epicButton;
    private UISprite _epicPimp;
    private UILabel _epicPimpTf;
    /// <summary>
    /// Reset to zero by OnCloseClicked. Nothing else in this class reads or writes it.
    /// </summary>
    public static int rewardsCount;
    /// <summary>
    /// Scaled in Resize to match the world width.
    /// </summary>
    public Transform fade;

    #region Getters
    private GameObject rewardContainer
    {
        get
        {
            // Uses ?? to cache the result, which checks only the C# reference and not Unity's
            // overloaded null. Once set, the reference is kept even if the object is later
            // destroyed. The getters that use == null do test for destroyed objects.
            return _rewardContainer ?? (_rewardContainer = transform.Find("RewardContainer").gameObject);
        }
    }
    private UISprite rewardFade
    {
        get
        {
            // Each reward part is looked up under rewardContainer, so that container is found
            // first on any first access.
            return _rewardFade ?? (_rewardFade = rewardContainer.transform.Find("Reward_fade").GetComponent<UISprite>());
        }
    }
    private UISprite rewardImage
    {
        get
        {
            return _rewardImage ?? (_rewardImage = rewardContainer.transform.Find("Reward_Image").GetComponent<UISprite>());
        }
    }
    private UISprite rewardMonsterImage
    {
        get
        {
            return _rewardMonsterImage ?? (_rewardMonsterImage = rewardContainer.transform.Find("Reward_MonsterImage").GetComponent<UISprite>());
        }
    }
    private UILabel rewardName
    {
        get
        {
            return _rewardName ?? (_rewardName = rewardContainer.transform.Find("Reward_Name").GetComponent<UILabel>());
        }
    }
    private UILabel rewardTitle
    {
        get
        {
            return _rewardTitle ?? (_rewardTitle = rewardContainer.transform.Find("Reward_Title").GetComponent<UILabel>());
        }
    }
    private UILabel rewardCount
    {
        get
        {
            return _rewardCount ?? (_rewardCount = rewardContainer.transform.Find("Reward_Count").GetComponent<UILabel>());
        }
    }
    private List<QuestContainer> questContainers
    {
        get
        {
            // An empty list is rebuilt on every access, so the scan repeats each time until at
            // least one QuestContainer is found.
            if (_questContainers == null || _questContainers.Count == 0)
            {
                _questContainers = new List<QuestContainer>();

                Transform container = transform.Find("QuestAnchor/QuestContainer");
                // Only direct children that carry a QuestContainer component are collected, in
                // their order in the hierarchy.
                for (int i = 0; i < container.childCount; i++)
                {
                    if (container.GetChild(i).GetComponent<QuestContainer>() != null)
                    {
                        _questContainers.Add(container.GetChild(i).GetComponent<QuestContainer>());
                    }
                }
                // Each of the four named containers below is moved to index 0 in turn, so the last
                // one moved ends up first. The final order is Epic, Tournament, Script, Scenery,
                // then the rest in child order. Matching is by the start of the GameObject name,
                // and a name that is not found is skipped.
                QuestContainer questContainer = _questContainers.Find(x => x.name.StartsWith("Scenery"));
                if (questContainer != null)
                {
                    _questContainers.Remove(questContainer);
                    _questContainers.Insert(0, questContainer);
                }
                QuestContainer questContainerScr = _questContainers.Find(x => x.name.StartsWith("Script"));
                if (questContainerScr != null)
                {
                    _questContainers.Remove(questContainerScr);
                    _questContainers.Insert(0, questContainerScr);
                }
                QuestContainer questContainerTournament = _questContainers.Find(x => x.name.StartsWith("Tournament"));
                if (questContainerTournament != null)
                {
                    _questContainers.Remove(questContainerTournament);
                    _questContainers.Insert(0, questContainerTournament);
                }
                QuestContainer questContainerEpic = _questContainers.Find(x => x.name.StartsWith("Epic"));
                if (questContainerEpic != null)
                {
                    _questContainers.Remove(questContainerEpic);
                    _questContainers.Insert(0, questContainerEpic);
                }
            }
            return _questContainers;
        }
    }
    private BoxCollider sliderCollider
    {
        get
        {
            // This getter and the ones that follow use Unity's == null, so a destroyed component
            // is searched for again.
            if (_sliderCollider == null)
            {
                _sliderCollider = transform.Find("QuestAnchor/QuestContainer/DragObject").GetComponent<BoxCollider>();
            }
            return _sliderCollider;
        }
    }
    private UIPanel dragPanel
    {
        get
        {
            if (_dragPanel == null)
            {
                _dragPanel = transform.Find("QuestAnchor/QuestContainer").GetComponent<UIPanel>();
            }
            return _dragPanel;
        }
    }
    private GameObject closeButton
    {
        get
        {
            if (_closeButton == null)
            {
                _closeButton = transform.Find("RightAnchor/CloseButton").gameObject;
            }
            return _closeButton;
        }
    }
    private TabButton dailyButton
    {
        get
        {
            if (_dailyButton == null)
            {
                _dailyButton = transform.Find("RightAnchor/DailyButton").GetComponent<TabButton>();
            }
            return _dailyButton;
        }
    }
    private UISprite dailyPimp
    {
        get
        {
            if (_dailyPimp == null)
            {
                // Each tab button has a "pimp" sprite and a "pimp_tf" label as children.
                // UpdateCounters uses them as a badge showing the number of completed quests.
                _dailyPimp = dailyButton.transform.Find("pimp").GetComponent<UISprite>();
            }
            return _dailyPimp;
        }
    }
    private UILabel dailyPimpTf
    {
        get
        {
            if (_dailyPimpTf == null)
            {
                _dailyPimpTf = dailyButton.transform.Find("pimp_tf").GetComponent<UILabel>();
            }
            return _dailyPimpTf;
        }
    }
    private TabButton sceneryButton
    {
        get
        {
            if (_sceneryButton == null)
            {
                _sceneryButton = transform.Find("RightAnchor/SceneryButton").GetComponent<TabButton>();
            }
            return _sceneryButton;
        }
    }
    private UISprite sceneryPimp
    {
        get
        {
            if (_sceneryPimp == null)
            {
                _sceneryPimp = sceneryButton.transform.Find("pimp").GetComponent<UISprite>();
            }
            return _sceneryPimp;
        }
    }
    private UILabel sceneryPimpTf
    {
        get
        {
            if (_sceneryPimpTf == null)
            {
                _sceneryPimpTf = sceneryButton.transform.Find("pimp_tf").GetComponent<UILabel>();
            }
            return _sceneryPimpTf;
        }
    }
    private TabButton scriptButton
    {
        get
        {
            if (_scriptButton == null)
            {
                _scriptButton = transform.Find("RightAnchor/ScriptButton").GetComponent<TabButton>();
            }
            return _scriptButton;
        }
    }
    private UISprite scriptPimp
    {
        get
        {
            if (_scriptPimp == null)
            {
                _scriptPimp = scriptButton.transform.Find("pimp").GetComponent<UISprite>();
            }
            return _scriptPimp;
        }
    }
    private UILabel scriptPimpTf
    {
        get
        {
            if (_scriptPimpTf == null)
            {
                _scriptPimpTf = scriptButton.transform.Find("pimp_tf").GetComponent<UILabel>();
            }
            return _scriptPimpTf;
        }
    }
    private TabButton tournamentButton
    {
        get
        {
            return _tournamentButton ?? (_tournamentButton = transform.Find("RightAnchor/TournamentButton").GetComponent<TabButton>());
        }
    }

    /// <summary>
    /// This tab gets only the empty onIdNetachiev handler. It is also left out of the fade-in and
    /// fade-out tweens that the other tabs go through.
    /// </summary>
    private TabButton idnetAchievButton
    {
        get
        {
            return _idnetAchievButton ?? (_idnetAchievButton = transform.Find("RightAnchor/IdAchievButton").GetComponent<TabButton>());
        }
    }

    private UISprite tournamentPimp
    {
        get
        {
            return _tournamentPimp ?? (_tournamentPimp = tournamentButton.transform.Find("pimp").GetComponent<UISprite>());
        }
    }
    private UILabel tournamentPimpTf
    {
        get
        {
            return _tournamentPimpTf ?? (_tournamentPimpTf = tournamentButton.transform.Find("pimp_tf").GetComponent<UILabel>());
        }
    }
    private TabButton epicButton
    {
        get
        {
            return _epicButton ?? (_epicButton = transform.Find("RightAnchor/EpicButton").GetComponent<TabButton>());
        }
    }
    private UISprite epicPimp
    {
        get
        {
            return _epicPimp ?? (_epicPimp = epicButton.transform.Find("pimp").GetComponent<UISprite>());
        }
    }
    private UILabel epicPimpTf
    {
        get
        {
            return _epicPimpTf ?? (_epicPimpTf = epicButton.transform.Find("pimp_tf").GetComponent<UILabel>());
        }
    }
    #endregion

    private void Start()
    {
        // Closing goes through OnCloseClicked, which calls ChangeStateToQuest. Because the window
        // is shown at that point, that call fades it out.
        ButtonEventListener.AddFunctionToButton(closeButton, OnCloseClicked);

        VoidDelegate onSceneryClicked = () =>
        {
            ShowMetatype(QuestData.QuestMetatype.Scenery);
        };

        VoidDelegate onScriptClicked = () =>
        {
            ShowMetatype(QuestData.QuestMetatype.Script);
        };

        VoidDelegate onTournamentClicked = () =>
        {
            ShowMetatype(QuestData.QuestMetatype.Tournament);
        };
        // A locked Epic tab does not switch containers. It shows flying text over the button
        // instead, with %val% replaced by the unlock rank.
        VoidDelegate onEpicClicked = () =>
        {
            if (UserDataStorage.EpicQuestUnlock)
            {
                ShowMetatype(QuestData.QuestMetatype.Epic);
            }
            else
            {
                string text = Localization.instance.Get("#epic_quest_locked").Replace("%val%", Constants.epic_quest_unlock_rank + string.Empty);

                TextField.MakeFlyingText(epicButton.transform, MapWindow.flyTextShift, text, Color.white, MapWindow.flyTextSize, "Badaboom", 0);
            }
        };

        VoidDelegate onDailyClicked = () =>
        {
            ShowMetatype(QuestData.QuestMetatype.Daily);
        };

        ButtonEventListener.AddFunctionToButton(dailyButton.gameObject, onDailyClicked);
        ButtonEventListener.AddFunctionToButton(scriptButton.gameObject, onScriptClicked);
        ButtonEventListener.AddFunctionToButton(tournamentButton.gameObject, onTournamentClicked);
        ButtonEventListener.AddFunctionToButton(idnetAchievButton.gameObject, onIdNetachiev);
        ButtonEventListener.AddFunctionToButton(epicButton.gameObject, onEpicClicked);
        ButtonEventListener.AddFunctionToButton(sceneryButton.gameObject, onSceneryClicked);
    }

    /// <summary>
    /// Plays a reward pop-up: after delay seconds it fades in over 0.2 s while shrinking from scale
    /// 2 to 1. It holds for 0.4 s, then fades out over 0.2 s while growing back to 2, and is then
    /// deactivated. With the default delay the whole run takes 0.4 + 0.2 + 0.4 + 0.2 = 1.2 s.
    /// </summary>
    public void ShowReward(LevelReward reward, float delay = 0.4f)
    {
        // Kills any tweens still running from an earlier reward, so a second call made during the
        // animation restarts it from the reset state below. Without this the old callbacks could
        // hide the new reward.
        HOTween.Kill(rewardImage);
        HOTween.Kill(rewardMonsterImage);
        HOTween.Kill(rewardName);
        HOTween.Kill(rewardTitle);
        HOTween.Kill(rewardCount);
        HOTween.Kill(rewardContainer.transform);

        rewardImage.alpha = 0f;
        rewardMonsterImage.alpha = 0f;
        rewardName.alpha = 0f;
        rewardTitle.alpha = 0f;
        rewardCount.alpha = 0f;
        rewardContainer.transform.localScale = new Vector3(2f, 2f, 2f);

        // Monster, recipe and warlord recipe rewards show the monster's sprite from its small
        // atlas. For recipes the monster comes from GetRecipedMonsterId. These rewards have no
        // count text.
        if (reward.Type == LevelReward.RewardType.MONSTER || reward.Type == LevelReward.RewardType.RECIPE || reward.Type == LevelReward.RewardType.WARLORD_RECIPE)
        {
            rewardImage.enabled = false;
            rewardMonsterImage.enabled = true;
            MonsterData mon = null;
            if (reward.Type == LevelReward.RewardType.MONSTER)
            {
                mon = MonsterDataHelper.GetMonsterDataById(reward.GetMonsterId(), true);
            }
            else
            {
                mon = MonsterDataHelper.GetMonsterDataById(reward.GetRecipedMonsterId(), true);
            }
            rewardMonsterImage.atlas = AtlasHandler.GetSmallMonsterAtlas(mon.small_atlas_num);
            rewardMonsterImage.spriteName = mon.image;
            rewardMonsterImage.MakePixelPerfect();
            // MakePixelPerfect sets the sprite's native size first, and that size is then doubled.
            rewardMonsterImage.transform.localScale *= 2f;
            rewardCount.text = string.Empty;
            rewardName.text = mon.GetName();
        }
        else
        {
            rewardImage.enabled = true;
            rewardMonsterImage.enabled = false;
            rewardImage.spriteName = reward.GetInterfaceSpriteByType();
            rewardImage.MakePixelPerfect();
            rewardImage.transform.localScale *= 2f;
            // A quantity of 1 or less shows the reward's description instead of a number. A
            // quantity of 5 shows "5".
            rewardCount.text = reward.quantity <= 1 ? reward.Description() : string.Empty + reward.quantity;
            rewardName.text = string.Empty;
        }
        rewardContainer.SetActive(true);

        // Chained from the container's scale tween. The fade-out starts only after the fade-in
        // ends, and deactivation waits for the scale-out to finish.
        TweenCallback onShowComplete = () =>
        {
            TweenCallback onHideComplete = () =>
            {
                rewardContainer.SetActive(false);
            };
            HOTween.To(rewardImage, TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 0).Delay(TWEEN_DELAY));
            HOTween.To(rewardMonsterImage, TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 0).Delay(TWEEN_DELAY));
            HOTween.To(rewardName, TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 0).Delay(TWEEN_DELAY));
            HOTween.To(rewardCount, TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 0).Delay(TWEEN_DELAY));
            HOTween.To(rewardTitle, TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 0).Delay(TWEEN_DELAY));
            HOTween.To(rewardContainer.transform, TWEEN_OUT_TIME, new TweenParms().Prop("localScale", new Vector3(2f, 2f, 2f)).OnComplete(onHideComplete).Delay(TWEEN_DELAY));
        };

        // Both image sprites are tweened whatever their kind, because the one that is disabled is
        // not drawn anyway. The title's text is not set here, only its alpha.
        HOTween.To(rewardImage, TWEEN_IN_TIME, new TweenParms().Prop("alpha", 1).Delay(delay));
        HOTween.To(rewardMonsterImage, TWEEN_IN_TIME, new TweenParms().Prop("alpha", 1).Delay(delay));
        HOTween.To(rewardName, TWEEN_IN_TIME, new TweenParms().Prop("alpha", 1).Delay(delay));
        HOTween.To(rewardCount, TWEEN_IN_TIME, new TweenParms().Prop("alpha", 1).Delay(delay));
        HOTween.To(rewardTitle, TWEEN_IN_TIME, new TweenParms().Prop("alpha", 1).Delay(delay));
        HOTween.To(rewardContainer.transform, TWEEN_IN_TIME, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).OnComplete(onShowComplete).Delay(delay));
    }

    /// <summary>
    /// Clan is used as the "no specific tab" value. ShowQuestWindow then picks Daily if that tab is
    /// available, or else Scenery.
    /// </summary>
    public void ChangeStateToQuest()
    {
        ChangeStateToQuest(QuestData.QuestMetatype.Clan);
    }

    void onIdNetachiev()
    {
    }

    /// <summary>
    /// Toggles the window. If it is shown it fades out, and otherwise it builds and opens with the
    /// given tab. The map's pressed flag is cleared first.
    /// </summary>
    public void ChangeStateToQuest(QuestData.QuestMetatype metatype)
    {
        MapColiderController.isPressed = false;
        if (isShown)
        {
            // Runs once the quest list has faded. The close trigger fires at this point, while the
            // whole panel is still fading. Only after that fade does the window hide and the map
            // window check its tutorials.
            TweenCallback onComplete = () =>
            {
                TweenCallback callback = () =>
                {
                    WindowManager.HideWindow(NAME, true);
                    WindowScriptCore<MapWindow>.instance.CheckTutors();
                };
                HOTween.To(GetComponent<UIPanel>(), TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 0).OnComplete(callback));
                TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.QUEST_WINDOW_CLOSED);
            };

            HOTween.To(dragPanel, TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 0).OnComplete(onComplete));
            HOTween.To(closeButton.GetComponent<UIPanel>(), TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 0));
            HOTween.To(sceneryButton.GetComponent<UIPanel>(), TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 0));
            HOTween.To(scriptButton.GetComponent<UIPanel>(), TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 0));
            HOTween.To(tournamentButton.GetComponent<UIPanel>(), TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 0));
            HOTween.To(epicButton.GetComponent<UIPanel>(), TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 0));
            HOTween.To(dailyButton.GetComponent<UIPanel>(), TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 0));
            foreach (QuestContainer questContainer in questContainers)
            {
                questContainer.TweenAllQuestsAlpha(0f, TWEEN_OUT_TIME);
            }
        }
        else
        {
            ShowQuestWindow(metatype);
        }
    }

    /// <summary>
    /// A null quest is only logged. A quest whose kind has no container goes to the Scenery
    /// container. With replacementRequired false, only the drag collider is refreshed, using the
    /// first active container's count rather than the one that got the quest.
    /// </summary>
    public void AddQuest(QuestData quest, bool tweening = true, bool replacementRequired = true)
    {
        if (quest == null)
        {
            Debug.LogWarning("quest is null");
            return;
        }
        // A Scenery container must exist for the fallback to work, because the result is used
        // without a further null check.
        QuestContainer container = questContainers.Find(x => x.metatype == quest.metatype);
        if (container == null)
        {
            container = questContainers.Find(x => x.metatype == QuestData.QuestMetatype.Scenery);
        }
        container.AddQuest(quest, tweening);

        if (replacementRequired)
        {
            MoveContainers(tweening);
        }
        else
        {
            sliderCollider.enabled = questContainers.Find(x => x.gameObject.activeSelf).questNumber > MIN_COUNT;
        }
        UpdateCounters();
    }

    /// <summary>
    /// Mirrors AddQuest but without the null check. When replacementRequired is false, the drag
    /// collider is left as it is.
    /// </summary>
    public void RemoveQuest(QuestData quest, bool tweening = true, bool replacementRequired = true)
    {
        QuestContainer container = questContainers.Find(x => x.metatype == quest.metatype);
        if (container == null)
        {
            container = questContainers.Find(x => x.metatype == QuestData.QuestMetatype.Scenery);
        }
        container.RemoveQuest(quest, tweening);

        if (replacementRequired)
        {
            MoveContainers(tweening);
        }
        UpdateCounters();
    }
    public override void Resize()
    {
        base.Resize();
        // Widens the fade to the world width plus 20 units and keeps its height and depth.
        fade.localScale = new Vector3(Initializer.instance.GetWorldWidth() + 20f, fade.localScale.y, fade.localScale.z);
    }

    /// <summary>
    /// IDs and points collected while the window is open and sent together in Hide. IDs may repeat,
    /// and the list is created on first use.
    /// </summary>
    private List<int> _tourneyIds;
    private int _tourneyPoints;
    public void AddTourneyPoints(int id, int points)
    {
        if (_tourneyIds == null)
        {
            _tourneyIds = new List<int>();
        }
        _tourneyPoints += points;
        _tourneyIds.Add(id);
    }

    /// <summary>
    /// Runs the commit and the tournament send only if the window was shown, so a second Hide does
    /// not commit again. base.Hide runs in every case.
    /// </summary>
    public override void Hide()
    {
        if (isShown)
        {
            List<FieldsForPartialCommit> fieldsToCommit = UserData.GetAllFieldsForPartialCommit();
            UserDataStorage.CheckForAcceptedRewardsAndCommit(fieldsToCommit);
            JalviRo.CheckUnlockedAndInitGuilds();
            Debug.LogWarning("_tourneyPoints = " + _tourneyPoints);
            // Points are sent only when the total is positive, and the total and ID list are then
            // cleared so the same points are not sent twice.
            if (_tourneyPoints > 0)
            {
                JalviRo.Tournaments.Instance.SendPoints(JalviRo.TournamentType.QUEST, _tourneyPoints, _tourneyIds.ToArray());
                _tourneyPoints = 0;
                _tourneyIds.Clear();
            }
        }
        base.Hide();
    }
    public void RecountContainerPositions(bool tweening = false)
    {
        MoveContainers(tweening);
    }

    public void UpdateQuests()
    {
        foreach (QuestContainer container in questContainers)
        {
            container.UpdateQuests();
        }
    }

    /// <summary>
    /// Highlights one tab and activates only the containers whose kind matches. Any kind other than
    /// the four named ones, Clan included, highlights the Scenery tab. An unknown kind falls back
    /// to the Scenery container.
    /// </summary>
    private void ShowMetatype(QuestData.QuestMetatype metatype)
    {
        dailyButton.SetChosen(metatype == QuestData.QuestMetatype.Daily);
        scriptButton.SetChosen(metatype == QuestData.QuestMetatype.Script);
        tournamentButton.SetChosen(metatype == QuestData.QuestMetatype.Tournament);
        epicButton.SetChosen(metatype == QuestData.QuestMetatype.Epic);
        sceneryButton.SetChosen(metatype != QuestData.QuestMetatype.Daily && metatype != QuestData.QuestMetatype.Script && metatype != QuestData.QuestMetatype.Tournament && metatype != QuestData.QuestMetatype.Epic);

        QuestContainer container = questContainers.Find(x => x.metatype == metatype);
        if (container == null)
        {
            container = questContainers.Find(x => x.metatype == QuestData.QuestMetatype.Scenery);
        }
        foreach (QuestContainer iContainer in questContainers)
        {
            // Compares by kind rather than by reference, so every container of the chosen kind
            // stays active.
            iContainer.gameObject.SetActive(iContainer.metatype == container.metatype);
        }
        // The drag collider is enabled only when the list is long enough to scroll, which means
        // more than MIN_COUNT quests.
        sliderCollider.enabled = container.questNumber > MIN_COUNT;
        // Stops any drag spring, then scrolls the list back to its top position at y = -58 and
        // redraws the scrollbars. Without this a new tab would open at the previous tab's scroll
        // position.
        dragPanel.GetComponent<UIDraggablePanel>().RemoveSpring();
        dragPanel.GetComponent<UIDraggablePanel>().MoveToLocalPosition(new Vector3(dragPanel.transform.localPosition.x, -58f, dragPanel.transform.localPosition.z));
        dragPanel.GetComponent<UIDraggablePanel>().UpdateScrollbars(true);
        UpdateCounters();
    }

    /// <summary>
    /// Needs a container for each of Scenery, Script, Daily, Tournament and Epic, because each
    /// lookup is used without a null check.
    /// </summary>
    public void UpdateCounters()
    {
        int questsCount = questContainers.Find(x => x.metatype == QuestData.QuestMetatype.Scenery).questNumber;
        int completedQuests = questContainers.Find(x => x.metatype == QuestData.QuestMetatype.Scenery).completedQuestNumber;
        int questsCountScr = questContainers.Find(x => x.metatype == QuestData.QuestMetatype.Script).questNumber;
        int completedQuestsScr = questContainers.Find(x => x.metatype == QuestData.QuestMetatype.Script).completedQuestNumber;
        int questsCountDaily = questContainers.Find(x => x.metatype == QuestData.QuestMetatype.Daily).questNumber;
        int completedQuestsDaily = questContainers.Find(x => x.metatype == QuestData.QuestMetatype.Daily).completedQuestNumber;
        int questsCountTournament = questContainers.Find(x => x.metatype == QuestData.QuestMetatype.Tournament).questNumber;
        int completedQuestsTournament = questContainers.Find(x => x.metatype == QuestData.QuestMetatype.Tournament).completedQuestNumber;
        int questsCountEpic = questContainers.Find(x => x.metatype == QuestData.QuestMetatype.Epic).questNumber;
        int completedQuestsEpic = questContainers.Find(x => x.metatype == QuestData.QuestMetatype.Epic).completedQuestNumber;
        // The badge shows only when at least one quest of that kind is completed. With 2 completed
        // daily quests it shows "2". A tab is enabled only if its container has quests.
        dailyPimpTf.enabled = dailyPimp.enabled = completedQuestsDaily > 0;
        dailyPimpTf.text = completedQuestsDaily + string.Empty;
        dailyButton.SetEnabled(questsCountDaily > 0);

        sceneryPimpTf.enabled = sceneryPimp.enabled = completedQuests > 0;
        sceneryPimpTf.text = completedQuests + string.Empty;
        sceneryButton.SetEnabled(questsCount > 0);

        scriptPimpTf.enabled = scriptPimp.enabled = completedQuestsScr > 0;
        scriptPimpTf.text = completedQuestsScr + string.Empty;
        scriptButton.SetEnabled(questsCountScr > 0);

        tournamentPimpTf.enabled = tournamentPimp.enabled = completedQuestsTournament > 0;
        tournamentPimpTf.text = completedQuestsTournament + string.Empty;
        tournamentButton.SetEnabled(questsCountTournament > 0);
        // The Tournament tab is hidden entirely, not just disabled, when it has no quests.
        tournamentButton.gameObject.SetActive(questsCountTournament > 0);

        epicPimpTf.enabled = epicPimp.enabled = completedQuestsEpic > 0;
        epicPimpTf.text = completedQuestsEpic + string.Empty;
        bool isUnlockEpicQuest = UserDataStorage.EpicQuestUnlock;
        // Epic is enabled only when it has quests and is unlocked. Whether it is locked is passed
        // as the second argument.
        epicButton.SetEnabled(questsCountEpic > 0 && isUnlockEpicQuest, !isUnlockEpicQuest);
    }

    /// <summary>
    /// Builds the window's contents, then fades in the whole panel over 0.2 s. After that, the
    /// buttons, the list and the quest rows fade in over 0.2 s and the open trigger fires.
    /// </summary>
    private void ShowQuestWindow(QuestData.QuestMetatype metatype = QuestData.QuestMetatype.Clan)
    {
        QuestHandler.UpdateQuests();
        for (int i = 0; i < questContainers.Count; i++)
        {
            // Each container's kind comes from its GameObject name with "QuestContainer" removed.
            // Its index is its position in the sorted questContainers order.
            questContainers[i].InitContainer(QuestData.GetQuestMetatypeByString(questContainers[i].name.Replace("QuestContainer", string.Empty)), i);
        }
        // Reorders the stored quests so completed ones come first and uncompleted ones follow.
        // FindAll keeps the relative order within each group, so [A open, B done, C open] becomes
        // [B, A, C].
        List<QuestData> uncomletedQuests = UserDataStorage.CurrentQuests.FindAll(x => x.isCompleted == false);
        UserDataStorage.CurrentQuests = UserDataStorage.CurrentQuests.FindAll(x => x.isCompleted == true);
        UserDataStorage.CurrentQuests.AddRange(uncomletedQuests);
        foreach (QuestData quest in UserDataStorage.CurrentQuests)
        {
            // Quests are added without tweening or repositioning. MoveContainers runs once after
            // the loop.
            AddQuest(quest, false, false);
        }
        foreach (QuestContainer questContainer in questContainers)
        {
            // Rows start invisible so that onShowComplete can fade them in with the rest.
            questContainer.TweenAllQuestsAlpha(0f, 0f);
        }

        // Counters are refreshed before the tab is chosen, because that choice reads
        // dailyButton.isAvailable.
        UpdateCounters();
        if (metatype != QuestData.QuestMetatype.Clan)
        {
            ShowMetatype(metatype);
        }
        else if (dailyButton.isAvailable)
        {
            ShowMetatype(QuestData.QuestMetatype.Daily);
        }
        else
        {
            ShowMetatype(QuestData.QuestMetatype.Scenery);
        }

        // Every panel is set to alpha 0 before ShowWindow, so nothing is drawn at full opacity
        // before the fade-in.
        dragPanel.alpha = 0f;
        GetComponent<UIPanel>().alpha = 0f;
        closeButton.GetComponent<UIPanel>().alpha = 0f;
        sceneryButton.GetComponent<UIPanel>().alpha = 0f;
        scriptButton.GetComponent<UIPanel>().alpha = 0f;
        tournamentButton.GetComponent<UIPanel>().alpha = 0f;
        epicButton.GetComponent<UIPanel>().alpha = 0f;
        dailyButton.GetComponent<UIPanel>().alpha = 0f;

        MoveContainers(false);

        rewardContainer.SetActive(false);

        sliderCollider.enabled = questContainers.Find(x => x.gameObject.activeSelf).questNumber > MIN_COUNT;

        WindowManager.ShowWindow(NAME);

        TweenCallback onShowComplete = () =>
        {
            HOTween.To(dragPanel, TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 1));
            HOTween.To(closeButton.GetComponent<UIPanel>(), TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 1));
            HOTween.To(sceneryButton.GetComponent<UIPanel>(), TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 1));
            HOTween.To(scriptButton.GetComponent<UIPanel>(), TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 1));
            HOTween.To(tournamentButton.GetComponent<UIPanel>(), TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 1));
            HOTween.To(epicButton.GetComponent<UIPanel>(), TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 1));
            HOTween.To(dailyButton.GetComponent<UIPanel>(), TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 1));
            foreach (QuestContainer questContainer in questContainers)
            {
                questContainer.TweenAllQuestsAlpha(1f, TWEEN_OUT_TIME);
            }
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.QUEST_WINDOW_OPENED);
        };
        HOTween.To(GetComponent<UIPanel>(), TWEEN_IN_TIME, new TweenParms().Prop("alpha", 1).OnComplete(onShowComplete));
    }

    /// <summary>
    /// Finishes any running tween on each container and places them all at the same local position.
    /// It also sizes the drag collider to the total height of every container, active or not.
    /// </summary>
    private void MoveContainers(bool tweening)
    {
        // Example: containers with 3, 0, 0, 2 and 1 quests give -20 - (5 * 60 + 6 * 145) = -1190.
        float newPosition = -CONTAINER_QUEST_TOP_GAP;

        for (int i = 0; i < questContainers.Count; i++)
        {
            QuestContainer container = questContainers[i];
            // Completing a container's tweens first stops a running move from overwriting the
            // position set on the next line.
            HOTween.Complete(container.transform);
            container.transform.localPosition = new Vector3(0, -74.5f, 0);
            newPosition -= CONTAINER_TOP_GAP + container.questNumber * CONTAINER_QUEST_GAP;
        }

        // The collider's height is the accumulated total turned positive, plus the collider's
        // local x.
        sliderCollider.size = new Vector3(sliderCollider.size.x, -newPosition + sliderCollider.transform.localPosition.x, sliderCollider.size.z);
        // Centers the collider half its height below the top, shifted by 15 units and by the
        // collider's local x, so it covers the list downwards.
        sliderCollider.center = new Vector3(sliderCollider.center.x, -sliderCollider.size.y / 2f - sliderCollider.transform.localPosition.x - 15f, sliderCollider.center.z);
    }

    private void OnCloseClicked()
    {
        // Clears the static reward counter before closing.
        rewardsCount = 0;
        ChangeStateToQuest();
    }
}
