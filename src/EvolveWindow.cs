/*
 * Runs the evolve screen. The player picks a backpack monster as either a result target or an
 * ingredient, and the window fills five ingredient slots and a result slot from the recipe tables.
 * It then keeps labels, buttons, price and the inborn bonus preview in step with the slots. Picks
 * go through SetMonsterOrMaterial into SetEvolveMonster, SetEvolveMaterial or AddIngredient, then
 * ShowEvolveMonsterVariants and UpdateEvolveInfo. Evolve plays the animation, and the storage
 * change is committed only when the result panel closes or megaEvolveFastExit runs. A static stack
 * saves selections with AddCurToStack and restores them with ResolveStack.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class EvolveWindow : WindowScriptCore<EvolveWindow>
{
    /// <summary>
    /// Seconds after Evolve starts before the evolve particle effect is created. It is also the
    /// first part of the wait before the result panel appears.
    /// </summary>
    private static float ShowEffectsDelay
    {
        get
        {
            return 1.3f;
        }
    }

    /// <summary>
    /// Fade-in time of the result panel. Half of it (0.6 s) is both the overlay fade and the wait
    /// before the labels animate. For a mega evolve, 11/30 of it (0.44 s) is taken off the wait in
    /// Evolve so the panel opens sooner.
    /// </summary>
    const float MEGA_EVOLVE_TWEEN_IN_TIME = 1.2f;
    /// <summary>
    /// Duration of each fade-out tween after the player taps the panel's fade overlay.
    /// </summary>
    const float MEGA_EVOLVE_TWEEN_OUT_TIME = 0.35f;
    /// <summary>
    /// Added to ShowEffectsDelay in Evolve: 1.3 + 1.94 = 3.24 s before the result panel, or 3.24 -
    /// 0.44 = 2.8 s for a mega evolve.
    /// </summary>
    const float SHOW_MONSTER_INFO_DELAY = 1.94f;

    /// <summary>
    /// Set at the start of Evolve and cleared by its completion delegate. While it is set, another
    /// evolve button press only raises the time scale. EvolveInProgress exposes it as a static
    /// query.
    /// </summary>
    private static bool _evolveInProgress = false;
    /// <summary>
    /// Real id read by the completion in Evolve. When it is not -1 and an ingredient came from the
    /// backpack army, the monster with this id is put back at evolveMonsterPlace and both values
    /// are reset.
    /// </summary>
    public static int evolvedMonsterId = -1;
    /// <summary>
    /// Army position of the last ingredient found in the backpack army during Evolve. Vector2.zero
    /// means there is no position to restore.
    /// </summary>
    public static Vector2 evolveMonsterPlace = Vector2.zero;

    /// <summary>
    /// Each UI reference below is found by path under this window's transform on first use and then
    /// cached. A wrong path surfaces as a null reference on first access, because Transform.Find
    /// returns null.
    /// </summary>
    private UIImageButton _evolveButton = null;
    private UIImageButton evolveButton
    {
        get
        {
            return _evolveButton ?? (_evolveButton = transform.Find("EvolveButton").GetComponent<UIImageButton>());
        }
    }
    private UILabel _evolveButtonLabel = null;
    private UILabel evolveButtonLabel
    {
        get
        {
            return _evolveButtonLabel ?? (_evolveButtonLabel = transform.Find("EvolveButton/Label").GetComponent<UILabel>());
        }
    }

    private GameObject _backButton = null;
    private GameObject backButton
    {
        get
        {
            return _backButton ?? (_backButton = transform.Find("BackButton").gameObject);
        }
    }

    private GameObject _clearButton = null;
    private GameObject clearButton
    {
        get
        {
            return _clearButton ?? (_clearButton = transform.Find("ClearButton").gameObject);
        }
    }

    private UILabel _evolveInfoTf = null;
    private UILabel evolveInfoTf
    {
        get
        {
            return _evolveInfoTf ?? (_evolveInfoTf = transform.Find("EvolveInfo_TF").GetComponent<UILabel>());
        }
    }

    private UILabel _centerInfoTf = null;
    private UILabel centerInfoTf
    {
        get
        {
            return _centerInfoTf ?? (_centerInfoTf = transform.Find("CenterInfo_TF").GetComponent<UILabel>());
        }
    }

    private DescriptionShower _inbornResultDescr = null;
    private DescriptionShower inbornResultDescr
    {
        get
        {
            return _inbornResultDescr ?? (_inbornResultDescr = transform.Find("EvolveContainer/InbornDescr").GetComponent<DescriptionShower>());
        }
    }

    private UILabel _inbornResultLabel = null;
    private UILabel inbornResultLabel
    {
        get
        {
            return _inbornResultLabel ?? (_inbornResultLabel = transform.Find("EvolveContainer/InbornDescr/Label").GetComponent<UILabel>());
        }
    }

    private UISprite _inbornResult = null;
    private UISprite inbornResult
    {
        get
        {
            return _inbornResult ?? (_inbornResult = transform.Find("EvolveContainer/InbornDescr/Background").GetComponent<UISprite>());
        }
    }




    private UIPanel _rebornInfoContainer = null;
    private UIPanel rebornInfoContainer
    {
        get
        {
            return _rebornInfoContainer ?? (_rebornInfoContainer = transform.Find("RebornInfo_Container").GetComponent<UIPanel>());
        }
    }

    private UIPanel _MegaEvolveInfo_Container = null;
    private UIPanel MegaEvolveInfo_Container
    {
        get
        {
            return _MegaEvolveInfo_Container ?? (_MegaEvolveInfo_Container = transform.Find("MegaEvolveInfo_Container").GetComponent<UIPanel>());
        }
    }

    private UILabel _MegaEvolveInfo_CurrentDisc = null;
    private UILabel MegaEvolveInfo_CurrentDisc
    {
        get
        {
            return _MegaEvolveInfo_CurrentDisc ?? (_MegaEvolveInfo_CurrentDisc = transform.Find("MegaEvolveInfo_Container/Center/icon_3_TF").GetComponent<UILabel>());
        }
    }

    private UIPanel _NoRecipeInfoContainer = null;
    private UIPanel NoRecipeInfoContainer
    {
        get
        {
            return _NoRecipeInfoContainer ?? (_NoRecipeInfoContainer = transform.Find("NoRecipeInfo_Container").GetComponent<UIPanel>());
        }
    }

    private GameObject _NoRecipeInfoButton = null;
    private GameObject NoRecipeInfoButton
    {
        get
        {
            // Looked up under NoRecipeInfoContainer, so reading this button also resolves and
            // caches that panel.
            return _NoRecipeInfoButton ?? (_NoRecipeInfoButton = NoRecipeInfoContainer.transform.Find("FindButton").gameObject);
        }
    }

    private UIPanel _NoIngredientInfoContainer = null;
    private UIPanel NoIngredientInfoContainer
    {
        get 
        {
            if (_NoIngredientInfoContainer == null)
            {
                _NoIngredientInfoContainer = transform.Find("NoIngredientInfo_Container").GetComponent<UIPanel>();
            }
            return _NoIngredientInfoContainer;
        }
    }

    private GameObject _NoIngredientInfoButton = null;
    private GameObject NoIngredientInfoButton
    {
        get 
        {
            if (_NoIngredientInfoButton == null)
            {
                _NoIngredientInfoButton = NoIngredientInfoContainer.transform.Find("FindButton").gameObject;
            }
            return _NoIngredientInfoButton;
        }
    }

    private UILabel _NoIngredientInfoButtonLabel = null;
    private UILabel NoIngredientInfoButtonLabel
    {
        get 
        {
            if (_NoIngredientInfoButtonLabel == null)
            {
                _NoIngredientInfoButtonLabel = NoIngredientInfoContainer.transform.Find("FindButton/Label").GetComponent<UILabel>();
            }
            return _NoIngredientInfoButtonLabel;
        }
    }

    private UILabel _NoIngredientInfoMoster1_Name = null;
    private UILabel NoIngredientInfoMoster1_Name
    {
        get 
        {
            if (_NoIngredientInfoMoster1_Name == null)
            {
                _NoIngredientInfoMoster1_Name = NoIngredientInfoContainer.transform.Find("Center/Monster1Name_TF").GetComponent<UILabel>();
            }
            return _NoIngredientInfoMoster1_Name;
        }
    }

    private UILabel _NoIngredientInfoMoster2_Name = null;
    private UILabel NoIngredientInfoMoster2_Name
    {
        get 
        {
            if (_NoIngredientInfoMoster2_Name == null)
            {
                _NoIngredientInfoMoster2_Name = NoIngredientInfoContainer.transform.Find("Center/Monster2Name_TF").GetComponent<UILabel>();
            }
            return _NoIngredientInfoMoster2_Name;
        }
    }

    /// <summary>
    /// The picture is marked InfoBlocked on first lookup, so the flag is set once for the cached
    /// instance; the same holds for the second picture and the material picture.
    /// </summary>
    private Monster _NoIngredientInfoMoster1 = null;
    private Monster NoIngredientInfoMoster1
    {
        get 
        {
            if (_NoIngredientInfoMoster1 == null)
            {
                _NoIngredientInfoMoster1 = NoIngredientInfoContainer.transform.Find("Center/Monster1Picture").GetComponent<Monster>();
                _NoIngredientInfoMoster1.InfoBlocked = true;
            }
            return _NoIngredientInfoMoster1;
        }
    }

    private Monster _NoIngredientInfoMoster2 = null;
    private Monster NoIngredientInfoMoster2
    {
        get 
        {
            if (_NoIngredientInfoMoster2 == null)
            {
                _NoIngredientInfoMoster2 = NoIngredientInfoContainer.transform.Find("Center/Monster2Picture").GetComponent<Monster>();
                _NoIngredientInfoMoster2.InfoBlocked = true;
            }
            return _NoIngredientInfoMoster2;
        }
    }

    private UIPanel _NoEvoMatInfoContainer = null;
    private UIPanel NoEvoMatInfoContainer
    {
        get
        {
            if (_NoEvoMatInfoContainer == null)
            {
                _NoEvoMatInfoContainer = transform.Find("NoEvoMatInfo_Container").GetComponent<UIPanel>();
            }
            return _NoEvoMatInfoContainer;
        }
    }

    private GameObject _NoEvoMatInfoButton = null;
    private GameObject NoEvoMatInfoButton
    {
        get
        {
            if (_NoEvoMatInfoButton == null)
            {
                _NoEvoMatInfoButton = NoEvoMatInfoContainer.transform.Find("FindButton").gameObject;
            }
            return _NoEvoMatInfoButton;
        }
    }

    private UILabel _NoEvoMatInfoButtonLabel = null;
    private UILabel NoEvoMatInfoButtonLabel
    {
        get
        {
            if (_NoEvoMatInfoButtonLabel == null)
            {
                _NoEvoMatInfoButtonLabel = NoEvoMatInfoContainer.transform.Find("FindButton/Label").GetComponent<UILabel>();
            }
            return _NoEvoMatInfoButtonLabel;
        }
    }

    private UILabel _NoEvoMatInfoMonsterName_TF = null;
    private UILabel NoEvoMatInfoMonsterName_TF
    {
        get
        {
            if (_NoEvoMatInfoMonsterName_TF == null)
            {
                _NoEvoMatInfoMonsterName_TF = NoEvoMatInfoContainer.transform.Find("Center/MonsterName_TF").GetComponent<UILabel>();
            }
            return _NoEvoMatInfoMonsterName_TF;
        }
    }

    private Monster _NoEvoMatInfoMonster = null;
    private Monster NoEvoMatInfoMonster
    {
        get
        {
            if (_NoEvoMatInfoMonster == null)
            {
                _NoEvoMatInfoMonster = NoEvoMatInfoContainer.transform.Find("Center/MonsterPicture").GetComponent<Monster>();
                _NoEvoMatInfoMonster.InfoBlocked = true;
            }
            return _NoEvoMatInfoMonster;
        }
    }

    private UIPanel _MegaEvolve_Panel = null;
    private UIPanel MegaEvolve_Panel
    {
        get
        {
            if (_MegaEvolve_Panel == null)
            {
                _MegaEvolve_Panel = transform.Find("MegaEvolve").GetComponent<UIPanel>();
            }
            return _MegaEvolve_Panel;
        }
    }

    /// <summary>
    /// Rest scale of MegaEvolve_Label, captured only when the label getter first runs.
    /// ShowMegaEvolve sets the label text before it reads this value, so the scale is already
    /// stored when the label is scaled to three times this size.
    /// </summary>
    private Vector3 MELabelScale;
    private UILabel _MegaEvolve_Label = null;
    private UILabel MegaEvolve_Label
    {
        get
        {
            if (_MegaEvolve_Label == null)
            {
                _MegaEvolve_Label = transform.Find("MegaEvolve/MegaEvolve_Label").GetComponent<UILabel>();
                MELabelScale = _MegaEvolve_Label.transform.localScale;
            }
            return _MegaEvolve_Label;
        }
    }

    private UILabel _EvolveDescr_Label = null;
    private UILabel EvolveDescr_Label
    {
        get
        {
            if (_EvolveDescr_Label == null)
            {
                _EvolveDescr_Label = transform.Find("MegaEvolve/buttonAncher/EvolveDescr_Label").GetComponent<UILabel>();
            }
            return _EvolveDescr_Label;
        }
    }

    private GameObject _megaEvolveEffect = null;
    private GameObject megaEvolveEffect
    {
        get
        {
            if (_megaEvolveEffect == null)
            {
                _megaEvolveEffect = transform.Find("MegaEvolve/MegaEvolveEffect").gameObject;
            }
            return _megaEvolveEffect;
        }
    }

    /// <summary>
    /// Rest scale of MegaEvolve_TF, captured the same way on first access of its getter.
    /// ShowMegaEvolve reads the getter before using this value.
    /// </summary>
    private Vector3 METFScale;
    private UILabel _MegaEvolve_TF = null;
    private UILabel MegaEvolve_TF
    {
        get
        {
            if (_MegaEvolve_TF == null)
            {
                _MegaEvolve_TF = transform.Find("MegaEvolve/MegaEvolve_TF").GetComponent<UILabel>();
                METFScale = _MegaEvolve_TF.transform.localScale;
            }
            return _MegaEvolve_TF;
        }
    }

    private UILabel _MegaEvolveLevels_TF = null;
    private UILabel MegaEvolveLevels_TF
    {
        get
        {
            if (_MegaEvolveLevels_TF == null)
            {
                _MegaEvolveLevels_TF = transform.Find("MegaEvolve/MegaEvolveLevels_TF").GetComponent<UILabel>();
            }
            return _MegaEvolveLevels_TF;
        }
    }

    private UILabel _MegaEvolveSkill_TF = null;
    private UILabel MegaEvolveSkill_TF
    {
        get
        {
            if (_MegaEvolveSkill_TF == null)
            {
                _MegaEvolveSkill_TF = transform.Find("MegaEvolve/MegaEvolveSkill_TF").GetComponent<UILabel>();
            }
            return _MegaEvolveSkill_TF;
        }
    }

    private UILabel _MegaEvolveStats_TF = null;
    private UILabel MegaEvolveStats_TF
    {
        get
        {
            if (_MegaEvolveStats_TF == null)
            {
                _MegaEvolveStats_TF = transform.Find("MegaEvolve/MegaEvolveStats_TF").GetComponent<UILabel>();
            }
            return _MegaEvolveStats_TF;
        }
    }

    private UISprite _MegaEvolve_fade = null;
    private UISprite MegaEvolve_fade
    {
        get
        {
            if (_MegaEvolve_fade == null)
            {
                _MegaEvolve_fade = transform.Find("MegaEvolve/Fade").GetComponent<UISprite>();
            }
            return _MegaEvolve_fade;
        }
    }

    private UILabel _price_TF = null;
    private UILabel price_TF
    {
        get
        {
            if (_price_TF == null)
            {
                _price_TF = transform.Find("Price_TF").GetComponent<UILabel>();
            }
            return _price_TF;
        }
    }

    private GameObject _TopDescr = null;
    private GameObject TopDescr
    {
        get
        {
            if (_TopDescr == null)
            {
                _TopDescr = transform.Find("TopDescr").gameObject;
            }
            return _TopDescr;
        }
    }

    private UILabel _Rank_TF = null;
    private UILabel Rank_TF
    {
        get 
        {
            if (_Rank_TF == null)
                _Rank_TF = TopDescr.transform.Find("Rank_TF").GetComponent<UILabel>();
            return _Rank_TF;
        }
    }

    private Slider _EvolveSlider = null;
    private Slider EvolveSlider
    {
        get
        {
            if (_EvolveSlider == null)
            {
                _EvolveSlider = transform.Find("EvolveContainer").GetComponent<Slider>();
            }
            return _EvolveSlider;
        }
    }

    private GameObject _EvolvePlacesGO = null;
    private GameObject EvolvePlacesGO
    {
        get
        {
            if (_EvolvePlacesGO == null)
            {
                _EvolvePlacesGO = transform.Find("EvolvePlaces").gameObject;
            }
            return _EvolvePlacesGO;
        }
    }

    private GameObject _ArrowLeft = null;
    private GameObject ArrowLeft
    {
        get
        {
            if (_ArrowLeft == null)
            {
                _ArrowLeft = transform.Find("EvolveContainer/ArrowLeft").gameObject;
            }
            return _ArrowLeft;
        }
    }

    private GameObject _ArrowRight = null;
    private GameObject ArrowRight
    {
        get
        {
            if (_ArrowRight == null)
            {
                _ArrowRight = transform.Find("EvolveContainer/ArrowRight").gameObject;
            }
            return _ArrowRight;
        }
    }

    private EvolvePlace _evolveResultPlace = null;
    private EvolvePlace evolveResultPlace
    {
        get
        {
            if (_evolveResultPlace == null)
            {
                _evolveResultPlace = transform.Find("EvolveContainer/EvolveMonster").GetComponent<EvolvePlace>();
            }
            return _evolveResultPlace;
        }
    }

    private RarityContainer _resultRarityContainer = null;
    private RarityContainer resultRarityContainer
    {
        get
        {
            if (_resultRarityContainer == null)
            {
                _resultRarityContainer = transform.Find("EvolveContainer/EvolveMonster/Monster/RarityContainer").GetComponent<RarityContainer>();
            }
            return _resultRarityContainer;
        }
    }

    /// <summary>
    /// Built from the children named EvolvePlace_1 to EvolvePlace_N, N being the child count, so
    /// list index i is child EvolvePlace_(i+1). An empty cached list is rebuilt on the next access.
    /// The recipe code writes to indexes 0 to 4, so at least five children are required.
    /// </summary>
    private List<EvolvePlace> _EvolvePlaces = null;
    private List<EvolvePlace> EvolvePlaces
    {
        get
        {
            if (_EvolvePlaces == null || _EvolvePlaces.Count == 0)
            {
                _EvolvePlaces = new List<EvolvePlace>();
                Transform evolvePlaces = transform.Find("EvolvePlaces");
                for (int i = 0; i < evolvePlaces.childCount; i++)
                {
                    EvolvePlace place = evolvePlaces.Find("EvolvePlace_" + (i + 1).ToString()).GetComponent<EvolvePlace>();
                    _EvolvePlaces.Add(place);
                }
            }
            return _EvolvePlaces;
        }
    }

    private UISprite _megaevolvePlus = null;
    private UISprite megaevolvePlus
    {
        get
        {
            return _megaevolvePlus ?? (_megaevolvePlus = transform.Find("MegaEvolve/Plus").GetComponent<UISprite>());
        }
    }

    private UIPanel _starsContainer = null;
    private UIPanel starsContainer
    {
        get
        {
            return _starsContainer ?? (_starsContainer = transform.Find("MegaEvolve/Stars").GetComponent<UIPanel>());
        }
    }

    private List<UISprite> _rebornStars = null;
    /// <summary>
    /// Built from children Star1 to StarN of the stars panel, in that order. It is rebuilt if the
    /// cached list is empty.
    /// </summary>
    private List<UISprite> rebornStars
    {
        get
        {            
            if (_rebornStars != null && _rebornStars.Count != 0)
                return _rebornStars;
            _rebornStars = new List<UISprite>();
            for (int i = 0; i < starsContainer.transform.childCount; i++)
            {
                _rebornStars.Add(starsContainer.transform.Find("Star" + (i + 1)).GetComponent<UISprite>());
            }
            return _rebornStars;
        }
    }

    /// <summary>
    /// Index into _evolveVariants of the variant on screen. It is saved on the evolve stack and
    /// clamped by ShowEvolveMonsterVariants.
    /// </summary>
    private int curEvolveIndex;
    /// <summary>
    /// Coin cost of the shown recipe column. ShowEvolveMonsterVariants or ShowEvolveMaterials set
    /// it, and OnEvolveClick compares it with UserDataStorage.Gold.
    /// </summary>
    private float evolve_price;
    /// <summary>
    /// Target result: a clone of the chosen variant with the player skin applied. Null when nothing
    /// is selected.
    /// </summary>
    private MonsterData _evolveMonster;
    /// <summary>
    /// Monster the selection started from when an ingredient was picked. Null when a recipe target
    /// was picked directly.
    /// </summary>
    private MonsterData _evolveMaterial;
    /// <summary>
    /// Candidate results for _evolveMaterial, sorted by SortEvolveVariants with the material's next
    /// evolve step moved to the front.
    /// </summary>
    private List<MonsterData> _evolveVariants;
    /// <summary>
    /// Recipe column of _evolveMonster that matched the material. Evolve passes it to
    /// GetPrevRarityMonster.
    /// </summary>
    private int _evolveInd;
    /// <summary>
    /// Placed monsters that are owned and in the CAN_EVOLVE or NO_EVOLVE_LEVEL state, in slot
    /// order. Placeholders for missing monsters are left out.
    /// </summary>
    public List<MonsterData> MonstersInEvolve
    {
        get
        {
            List<MonsterData> result = new List<MonsterData>();

            for (int i = 0; i < EvolvePlaces.Count; i++)
            {
                if (EvolvePlaces[i].HasMonster && EvolvePlaces[i].HasInBackpack)
                {
                    if (EvolvePlaces[i].state == EvolvePlace.MonsterState.CAN_EVOLVE ||
                        EvolvePlaces[i].state == EvolvePlace.MonsterState.NO_EVOLVE_LEVEL)
                    {
                        result.Add(EvolvePlaces[i].Monster_Pic.Data);
                    }
                }
            }

            return result;
        }
    }
    /// <summary>
    /// True only when a result with a positive monster id is selected and KnownForRecipeMonster
    /// accepts it. Most action checks start from this.
    /// </summary>
    public bool HasEvolveTarget
    {
        get
        {
            return _evolveMonster != null && _evolveMonster.monster_id > 0 && _evolveMonster.KnownForRecipeMonster();
        }
    }

    /// <summary>
    /// True when there is a target and at least one placed monster names the target as its
    /// next_evolve_step, so the result continues that monster's own line. It chooses between the
    /// evolve and reborn button labels and blocks the reborn hint.
    /// </summary>
    public bool HasEvolveLine
    {
        get
        {
            bool hasEvolveLine = false;
            for (int i = 0; i < EvolvePlaces.Count; i++)
            {
                EvolvePlace place = EvolvePlaces[i];
                if (place.HasMonster)
                    hasEvolveLine = hasEvolveLine || place.Monster_Pic.Data.next_evolve_step == _evolveMonster.monster_id;
            }
            return HasEvolveTarget && hasEvolveLine;
        }
    }

    /// <summary>
    /// True when every slot holding a monster has it at max_level. Empty slots are skipped, so the
    /// value is also true when nothing is placed.
    /// </summary>
    private bool IsMegaEvolve
    {
        get
        {
            bool res = true;
            for (int i = 0; i < EvolvePlaces.Count; i++)
            {
                EvolvePlace place = EvolvePlaces[i];
                if (place.HasMonster)
                    res = res && (place.Monster_Pic.Data.level == place.Monster_Pic.Data.max_level);
            }
            return res;
        }
    }

    /// <summary>
    /// Whether the level in MapLevelDataObscured.ShowMegaEvolveInfoLevel is completed. It gates the
    /// mega evolve hint panel.
    /// </summary>
    private bool CompletedLevelForMegaEvolveInfo
    {
        get
        {
            return UserDataStorage.LevelCompleted(MapLevelDataObscured.ShowMegaEvolveInfoLevel);
        }
    }

    /// <summary>
    /// True when every slot is CAN_EVOLVE or NO_MONSTER, so no slot holds an unlevelled, unknown or
    /// unowned monster. OnEvolveClick requires this.
    /// </summary>
    private bool hasLeveledEvolveMaterials()
    {
        bool hasLeveledEvolveMaterials = EvolvePlaces.FindAll(e_place => e_place.state == EvolvePlace.MonsterState.CAN_EVOLVE ||
                        e_place.state == EvolvePlace.MonsterState.NO_MONSTER).Count == EvolvePlaces.Count;

        return hasLeveledEvolveMaterials;
    }

    /// <summary>
    /// Same test, except that NO_EVOLVE_LEVEL slots also pass, so a recipe with every monster
    /// placed but not yet levelled counts. CanEvolveRecipe uses it.
    /// </summary>
    public bool hasEvolveMaterials()
    {
        bool hasEvolveMaterials = EvolvePlaces.FindAll(e_place => e_place.state == EvolvePlace.MonsterState.CAN_EVOLVE ||
                       e_place.state == EvolvePlace.MonsterState.NO_EVOLVE_LEVEL || 
                       e_place.state == EvolvePlace.MonsterState.NO_MONSTER).Count == EvolvePlaces.Count;
        return hasEvolveMaterials;
    }

    /// <summary>
    /// Shows or hides the slot slider and the slot row together. Show turns them on each time the
    /// window opens.
    /// </summary>
    public void setMonstersState(bool state)
    {
        EvolveSlider.gameObject.SetActive(state);
        EvolvePlacesGO.SetActive(state);
    }

    public bool CanEvolveRecipe
    {
        get
        {
            bool can_evolve = HasEvolveTarget && hasEvolveMaterials();
            return can_evolve;
        }
    }

    /// <summary>
    /// Monsters in slots whose HasMonsterInBackpack is true. UpdateEvolveInfo passes them to
    /// CanEvolveFromNow and CanEvolveToNow when it picks the visible button.
    /// </summary>
    public List<MonsterData> wasInBackpack
    {
        get
        {
            List<MonsterData> result = EvolvePlaces.FindAll(e_place => e_place.HasMonsterInBackpack).ConvertAll(place => place.Monster_Pic.Data);
            return result;
        }
    }

    /// <summary>
    /// Material id used to choose the recipe column when no _evolveMaterial is set; -1 means none.
    /// ShowEvolveMonsterVariants sets it, EmptyAll resets it, and it is saved on the stack.
    /// </summary>
    private int curFromId = -1;

    /// <summary>
    /// Swipes are allowed only while this window is active, no window is open over it, and the
    /// pointer is over the slider.
    /// </summary>
    public bool CanSlide()
    {
        if (!gameObject.activeSelf || HasWindowsOverThis())
            return false;
        return HitEvolveSlider();
    }

    /// <summary>
    /// Casts a physics ray from the UI camera through the mouse position and checks all hits, not
    /// just the nearest, for a transform with the slider's name. A collider in front of the slider
    /// therefore does not block a swipe.
    /// </summary>
    private bool HitEvolveSlider()
    {
        Camera camera = Initializer.UI_camera;
        Vector2 mousePosition = Input.mousePosition;

        Ray ray = camera.ScreenPointToRay(mousePosition);
        List<RaycastHit> hits = new List<RaycastHit>(Physics.RaycastAll(ray));
        foreach (RaycastHit hit in hits) 
        {
            if (hit.transform.name == EvolveSlider.name)
                return true;
        }

        return false;
    }


    /// <summary>
    /// Wires each button to its handler once, including both variant arrows and the find buttons on
    /// the three missing-item hint panels.
    /// </summary>
    void Start()
    {
        ButtonEventListener.AddFunctionToButton(evolveButton.gameObject, OnEvolveClick);
        ButtonEventListener.AddFunctionToButton(backButton, OnBackClick);
        ButtonEventListener.AddFunctionToButton(clearButton, onClearClick);
        ButtonEventListener.AddFunctionToButton(ArrowLeft, ShowPrevEvolve);
        ButtonEventListener.AddFunctionToButton(ArrowRight, ShowNextEvolve);
        ButtonEventListener.AddFunctionToButton(NoEvoMatInfoButton, OnNoEvoMaterialClicked);
        ButtonEventListener.AddFunctionToButton(NoIngredientInfoButton, OnNoIngredientClicked);
        ButtonEventListener.AddFunctionToButton(NoRecipeInfoButton, OnNoRecipeClicked);
    }

    /// <summary>
    /// Pins the window 152 units right of the left screen edge and centres the five hint panels in
    /// the remaining span. It stretches their backgrounds from sky to past the right edge and moves
    /// the result panel to the right edge.
    /// </summary>
    public override void Resize()
    {
        base.Resize();

        transform.position = new Vector3(Initializer.instance.LeftScreenPos() + 152f, transform.position.y, transform.position.z);
        // Midpoint between the window's two offsets; with left -500 and right 500 it is (500 - 500
        // + 151 + 152) / 2 = 151.5.
        float mid = (Initializer.instance.RightScreenPos() + Initializer.instance.LeftScreenPos() + 151f + 152f) / 2;
        MegaEvolveInfo_Container.transform.position = new Vector3(mid, MegaEvolveInfo_Container.transform.position.y, MegaEvolveInfo_Container.transform.position.z);
        rebornInfoContainer.transform.position = new Vector3(mid, rebornInfoContainer.transform.position.y, rebornInfoContainer.transform.position.z);
        NoRecipeInfoContainer.transform.position = new Vector3(mid, NoRecipeInfoContainer.transform.position.y, NoRecipeInfoContainer.transform.position.z);
        NoIngredientInfoContainer.transform.position = new Vector3(mid, NoIngredientInfoContainer.transform.position.y, NoIngredientInfoContainer.transform.position.z);
        NoEvoMatInfoContainer.transform.position = new Vector3(mid, NoEvoMatInfoContainer.transform.position.y, NoEvoMatInfoContainer.transform.position.z);

        // The backgrounds run from 10 units left of sky to 60 units past the right edge. With
        // right 500 and sky.x 200, the width is 500 - 200 + 60 = 360 and the centre is 200 - 10 +
        // 180 = 370.
        float rightExceptionScale = Initializer.instance.RightScreenPos() - sky.position.x + 60;
        float rightExceptionPos = sky.position.x - 10 + rightExceptionScale / 2;
        MEIBack.localScale = new Vector3(rightExceptionScale, MEIBack.localScale.y, MEIBack.localScale.z);
        MEIBack.position = new Vector3(rightExceptionPos, MEIBack.position.y, MEIBack.position.z);
        RIBack.localScale = new Vector3(rightExceptionScale, RIBack.localScale.y, RIBack.localScale.z);
        RIBack.position = new Vector3(rightExceptionPos, RIBack.position.y, RIBack.position.z);
        NRIBack.localScale = new Vector3(rightExceptionScale, NRIBack.localScale.y, NRIBack.localScale.z);
        NRIBack.position = new Vector3(rightExceptionPos, NRIBack.position.y, NRIBack.position.z);
        NIIBack.localScale = new Vector3(rightExceptionScale, NIIBack.localScale.y, NIIBack.localScale.z);
        NIIBack.position = new Vector3(rightExceptionPos, NIIBack.position.y, NIIBack.position.z);
        NEMIBack.localScale = new Vector3(rightExceptionScale, NEMIBack.localScale.y, NEMIBack.localScale.z);
        NEMIBack.position = new Vector3(rightExceptionPos, NEMIBack.position.y, NEMIBack.position.z);


        MegaEvolve_Panel.transform.position = new Vector3(Initializer.instance.RightScreenPos(), MegaEvolve_Panel.transform.position.y, MegaEvolve_Panel.transform.position.z);
        
    }

    /// <summary>
    /// Rebuilds the current selection from scratch. The material and variant index are copied first
    /// because EmptyAll clears the fields. A material selection is picked again and returned to the
    /// same variant; a target-only selection is picked again as a recipe.
    /// </summary>
    public void UpdateEvolve()
    {
        if (_evolveMaterial != null)
        {
            MonsterData material = _evolveMaterial;
            int evolveInd = curEvolveIndex;

            EmptyAll();
            SetMonsterOrMaterial(material, TargetMonsterState.Ingredient);
            ShowEvolveMonsterVariants(evolveInd, curFromId);
        }
        else if (_evolveMonster != null)
        {
            MonsterData evolve = _evolveMonster;
            EmptyAll();
            SetMonsterOrMaterial(evolve, TargetMonsterState.Recipe);
        }
    }

    /// <summary>
    /// Opens the window and can preselect _monster. The old selection and the result panel are
    /// cleared and the army moves into the backpack before the window shows. The preselection runs
    /// in onComplete, after WindowManager finishes showing the window. Without a monster, the
    /// backpack shows its current filter with no ingredient restriction. isBackPackBeast picks the
    /// EVOLVE or EVOLVE_FIELD backpack button state.
    /// </summary>
    public void ShowEvolve(MonsterData _monster = null, bool isBackPackBeast = false, TargetMonsterState state = TargetMonsterState.Ingredient, int fromId = -1)
    {   
        EmptyAll();
        SetMegaEvolveEnabled(false);
        BackpackUnitsController.instance.PlaceArmyToBackpack();
        WindowScriptCore<BackPackWindow>.instance.SetButonsPanels(isBackPackBeast ? BackPackWindow.State.EVOLVE : BackPackWindow.State.EVOLVE_FIELD);
        EvolveSlider.InitSlider(ShowNextEvolve, ShowPrevEvolve);
        EvolveSlider.SetActive();

        Common.VoidDelegate onComplete = () =>
        {            
            if (_monster != null)
            {
                SetMonsterOrMaterial(_monster, state, fromId);                
            }
            else
            {
                List<BackPackFilterController.FilterType> filter = BackpackUnitsController.instance.curFilters;
                WindowScriptCore<BackPackWindow>.instance.ShowByFilter(filter, null, false, true, true, true);
                isIngredientsShown = false;
                UpdateEvolveInfo();
            }
            MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.FUSE_EVOLVE_SELL_MODE);
        };
        WindowManager.HideWindow(WindowScriptCore<TeamPanelWindow>.NAME);

        // Players above level 3 get a different tutorial trigger from newer players.
        if ((float)UserDataStorage.Level > 3)
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.EVOLVE_HIGH_LEVEL_OPENED);
        else
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.EVOLVE_WINDOW_OPENED);
        WindowManager.ShowWindow(WindowScriptCore<EvolveWindow>.NAME, onComplete);
        // Reapplies the backpack's curButtonState after the show request, replacing the state set
        // near the top of the method.
        WindowScriptCore<BackPackWindow>.instance.SetButonsPanels(WindowScriptCore<BackPackWindow>.instance.curButtonState);
    }

    /// <summary>
    /// Closes the window and returns the army from the backpack. A running result animation is cut
    /// short first through megaEvolveFastExit, which commits the pending evolve before EmptyAll
    /// clears the selection. Passing clearStack false keeps saved selections for a later
    /// ResolveStack.
    /// </summary>
    public void HideEvolve(bool showTeampanel = true, bool clearStack = true)
    {
        if (megaEvolveShowing && megaEvolveFastExit != null)
        {
            megaEvolveFastExit();
        }

        EmptyAll();
        if (clearStack)
        {
            ClearStack();
        }            
        BackpackUnitsController.instance.RestoreArmyFromBackpack();
        WindowScriptCore<BackPackWindow>.instance.SetButonsPanels(BackPackWindow.State.BACKPACK);

        if (showTeampanel)
            WindowManager.ShowWindow(WindowScriptCore<TeamPanelWindow>.NAME);
        WindowManager.HideWindow(WindowScriptCore<EvolveWindow>.NAME);
        MoveMonstersController.SetMoveMode(MoveMonstersController.MoveMode.CAN_MOVE);
    }

    /// <summary>
    /// How a picked monster is used: Recipe makes it the result target, Ingredient makes it a
    /// material.
    /// </summary>
    public enum TargetMonsterState
    {
        Recipe,
        Ingredient,
    }
    /// <summary>
    /// Recipe picks need CanEvolveTo and ingredient picks need CanEvolveFrom; a pick that fails its
    /// check changes nothing. An ingredient starts a new selection, unless a target exists and the
    /// backpack is narrowed to its ingredients, in which case it fills a slot.
    /// </summary>
    public void SetMonsterOrMaterial(MonsterData _monster, TargetMonsterState state, int fromId = -1)
    {
        if (state == TargetMonsterState.Recipe && _monster.CanEvolveTo())
            SetEvolveMonster(_monster, fromId);
        else if (state == TargetMonsterState.Ingredient && _monster.CanEvolveFrom())
        {
            if (_evolveMonster == null || !isIngredientsShown)
                SetEvolveMaterial(_monster);
            else
                AddIngredient(_monster);
        }
    }

    /// <summary>
    /// Starts a selection from an ingredient. It fires the matching tutorial trigger and loads
    /// every result this monster evolves into. Warlord results the player's warlord cannot reach
    /// are dropped, the rest are sorted, and the first one is shown.
    /// </summary>
    private void SetEvolveMaterial(MonsterData _monster)
    {
        // Saves the backpack scroll position; RemoveIngredient returns to it if the selection
        // ends.
        BackpackUnitsController.instance.RememberPreviousPosition();
        // Monster id 40 and the warlord have dedicated triggers. Other monsters fire
        // EVOLVE_<id>_CHOSEN only when such a custom trigger exists.
        if (_monster.monster_id == 40)
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.EVOLVE_WOLF_CHOSEN);
        else if (_monster.real_id == UserDataStorage.WarlordRealId)
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.EVOLVE_WARLORD_CHOSEN);
        else if (TutorialListener.HasCustomTrigger("EVOLVE_" + _monster.monster_id + "_CHOSEN"))
            TutorialListener.GetTrigger("EVOLVE_" + _monster.monster_id + "_CHOSEN");

        _evolveMaterial = _monster;
        _evolveVariants = MonsterDataHelper.EvolveVariants[_evolveMaterial.monster_id];

        // The warlord's monster id comes from storage, else from a slot holding the warlord's real
        // id, else it stays 0. Warlord variants are kept only if CanEvolveFromMonster accepts that
        // id.
        int warlordMonsterId = 0;
        if (UserDataStorage.GetMonsterByRealId(UserDataStorage.WarlordRealId) != null)
            warlordMonsterId = UserDataStorage.GetMonsterByRealId(UserDataStorage.WarlordRealId).monster_id;
        else if (EvolvePlaces.Find(x => x.Monster_Pic.Data != null && x.Monster_Pic.Data.real_id == UserDataStorage.WarlordRealId) != null)
            warlordMonsterId = EvolvePlaces.Find(x => x.Monster_Pic.Data != null && x.Monster_Pic.Data.real_id == UserDataStorage.WarlordRealId).Monster_Pic.Data.monster_id;
        _evolveVariants = _evolveVariants.FindAll(x => !x.IsWarlord || x.CanEvolveFromMonster(warlordMonsterId));

        // Sorted for recipe column 0. The variant equal to the material's next_evolve_step is then
        // moved to the front, so [B, C, A] with next step A becomes [A, B, C].
        SortEvolveVariants(0);
        MonsterData evolveTarget = _evolveVariants.Find(x => x.monster_id == _monster.next_evolve_step);
        if (evolveTarget != null)
        {
            _evolveVariants.Remove(evolveTarget);
            _evolveVariants = new List<MonsterData>() { evolveTarget }.Concat(_evolveVariants).ToList();
        }

        SoundManager.Play("int_monster_select");
        ShowEvolveMonsterVariants(0);
    }

    /// <summary>
    /// Shows variant index of _evolveVariants. It finds the recipe column and fills the result slot
    /// and the five ingredient slots. It then sets the price and arrows, narrows the backpack to
    /// the monsters still needed, and refreshes everything through UpdateEvolveInfo.
    /// </summary>
    private void ShowEvolveMonsterVariants(int index, int fromId = -1)
    {
        curEvolveIndex = index;
        curFromId = fromId;

        // An index past the end shows the last variant, so index 3 with 2 variants shows index 1.
        if (curEvolveIndex >= _evolveVariants.Count)
            curEvolveIndex = _evolveVariants.Count - 1;

        MonsterData monster = _evolveVariants[curEvolveIndex].Clone();
        monster.ApplyPlayerSkin();
        _evolveMonster = monster;

        // Recipe column lookup: each of the five slot arrays is searched for the material id (the
        // current material, else fromId). A match in a later array replaces an earlier one, so the
        // column comes from the highest-numbered array containing it, and stays 0 if none does. If
        // evolve_id_1[2] and evolve_id_4[1] both match, the column is 1.
        int evolve_ind = 0;
        if (_evolveMaterial != null || fromId != -1)
        {
            int material_id = _evolveMaterial != null ? _evolveMaterial.monster_id : fromId;
            for (int i = 0; i < monster.evolve_id_1.Length; i++)
            {
                if (monster.evolve_id_1[i] == material_id)
                {
                    evolve_ind = i;
                    break;
                }
            }
            for (int i = 0; i < monster.evolve_id_2.Length; i++)
            {
                if (monster.evolve_id_2[i] == material_id)
                {
                    evolve_ind = i;
                    break;
                }
            }
            for (int i = 0; i < monster.evolve_id_3.Length; i++)
            {
                if (monster.evolve_id_3[i] == material_id)
                {
                    evolve_ind = i;
                    break;
                }
            }
            for (int i = 0; i < monster.evolve_id_4.Length; i++)
            {
                if (monster.evolve_id_4[i] == material_id)
                {
                    evolve_ind = i;
                    break;
                }
            }
            for (int i = 0; i < monster.evolve_id_5.Length; i++)
            {
                if (monster.evolve_id_5[i] == material_id)
                {
                    evolve_ind = i;
                    break;
                }
            }
        }
        else
            evolve_ind = 0;
        _evolveInd = evolve_ind;

        evolveResultPlace.InitEvolveTarget(monster.monster_id, evolve_ind);
        resultRarityContainer.gameObject.SetActive(true);
        resultRarityContainer.SetMonsterData(evolveResultPlace.Monster_Pic.Data);

        // The column gives one ingredient id and one required level per slot, which map onto
        // EvolvePlaces[0] to EvolvePlaces[4].
        int[] evolveRecParts = 
        {
            monster.evolve_id_1[evolve_ind],
            monster.evolve_id_2[evolve_ind],
            monster.evolve_id_3[evolve_ind],
            monster.evolve_id_4[evolve_ind],
            monster.evolve_id_5[evolve_ind]
        };

        evolve_price = monster.getEvolveCurrentPrice(evolve_ind);

        int[] evolveRecPartsLevel =
        {
            monster.evolve_level_1[evolve_ind],
            monster.evolve_level_2[evolve_ind],
            monster.evolve_level_3[evolve_ind],
            monster.evolve_level_4[evolve_ind],
            monster.evolve_level_5[evolve_ind]
        };

        for (int i = 0; i < evolveRecParts.Length; i++)
        {
            EvolvePlaces[i].ResetEvolvePlace();
        }

        // Real ids already used are collected here and passed to GetAvailableMonsterById for every
        // later slot, starting with the material itself.
        List<int> already_placed = new List<int>();
        if (_evolveMaterial != null)
            already_placed.Add(_evolveMaterial.real_id);

        // The first slot whose id equals the material's id gets the material itself. Other slots
        // get an owned monster from storage if one is available, or a placeholder marked as
        // missing.
        int fixedIndex = _evolveMaterial != null ? new List<int>(evolveRecParts).IndexOf(_evolveMaterial.monster_id) : -1;
        for (int i = 0; i < evolveRecParts.Length; i++)
        {
            if (i == fixedIndex)
            {
                EvolvePlaces[i].InitEvolvePlace(_evolveMaterial, evolveRecPartsLevel[i]);
            }
            else
            {
                int monster_id = evolveRecParts[i];
                MonsterData mon_data = UserDataStorage.GetAvailableMonsterById(monster_id, already_placed);
                if (mon_data != null)
                {
                    already_placed.Add(mon_data.real_id);
                }
                EvolvePlaces[i].InitEvolvePlace(evolveRecParts[i], evolveRecPartsLevel[i], mon_data == null);
            }
        }



        // Prices above 100000 are shown in thousands, truncated: 123456 shows as 123k, while
        // 100000 stays 100000.
        string price_tf_text = evolve_price.ToString();
        if (evolve_price > 100000)
            price_tf_text = ((int)(evolve_price / 1000)) + "k";
        price_TF.text = price_tf_text + "[coin]";

        // An arrow shows only if the arrow unlock level is completed and a variant exists on that
        // side.
        ArrowLeft.SetActive(curEvolveIndex > 0 && UserDataStorage.LevelCompleted(MapLevelDataObscured.EvolveArrowUnlockLevel));
        ArrowRight.SetActive(curEvolveIndex < _evolveVariants.Count - 1 && UserDataStorage.LevelCompleted(MapLevelDataObscured.EvolveArrowUnlockLevel));

        // When owned monsters can still fill slots, the backpack is narrowed to them and scrolled
        // to the start. isIngredientsShown then makes later picks fill slots. Otherwise the plain
        // filter is shown.
        List<MonsterData> ingredients = CanBeIngredient();
        List<MonsterData> filteredMonsters = null;
        List<BackPackFilterController.FilterType> filter = BackpackUnitsController.instance.curFilters;
        if (ingredients.Count > 0)
        {
            isIngredientsShown = true;
            filteredMonsters = ingredients;
        }
        else
        {
            isIngredientsShown = false;
            filteredMonsters = null;
        }

        WindowScriptCore<BackPackWindow>.instance.ShowByFilter(filter, filteredMonsters, true, false, true, true);
        if (ingredients.Count > 0)
            BackpackUnitsController.instance.SlideToBeginning();
        UpdateEvolveInfo();
    }


    /// <summary>
    /// Fills the first KNOWN slot (needed but empty) whose id matches the picked monster, keeping
    /// that slot's required level. It then refreshes the labels and narrows the backpack to what is
    /// still needed. With no matching slot, only the sound, labels and filter update.
    /// </summary>
    private void AddIngredient(MonsterData ingredient)
    {
        if (ingredient.monster_id == 40)
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.EVOLVE_WOLF_CHOSEN);
        else if (ingredient.real_id == UserDataStorage.WarlordRealId)
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.EVOLVE_WARLORD_CHOSEN);
        else if (TutorialListener.HasCustomTrigger("EVOLVE_" + ingredient.monster_id + "_CHOSEN"))
            TutorialListener.GetTrigger("EVOLVE_" + ingredient.monster_id + "_CHOSEN");

        foreach (EvolvePlace place in EvolvePlaces)
        {
            if (place.HasMonster && place.Monster_Pic.Data.monster_id == ingredient.monster_id && place.state == EvolvePlace.MonsterState.KNOWN)
            {
                place.InitEvolvePlace(ingredient, place.level_for_evolve);
                break;
            }
        }
        SoundManager.Play("int_monster_select");

        UpdateEvolveInfo();

        List<BackPackFilterController.FilterType> filter = BackpackUnitsController.instance.curFilters;
        WindowScriptCore<BackPackWindow>.instance.ShowByFilter(filter, CanBeIngredient(), true, false, true, true);
    }

    /// <summary>
    /// Takes a monster back out of its slot and leaves a placeholder for the same id and level. If
    /// it was the main material, a selection fallback follows. Afterwards the backpack filter is
    /// refreshed, and without a target it returns to the scroll position saved by
    /// SetEvolveMaterial.
    /// </summary>
    public void RemoveIngredient(MonsterData ingredient)
    {
        bool return_to_prev = false;
        foreach (EvolvePlace place in EvolvePlaces)
        {
            // Reference comparison, so only the slot holding this exact object is reset.
            if (place.Monster_Pic.Data == ingredient)
            {
                place.ResetEvolvePlace();
                place.InitEvolvePlace(ingredient.monster_id, place.level_for_evolve, false);
                break;
            }
        }

        // Fallback when the main material is removed: first another owned monster of the same id
        // already in a slot. Failing that, any slot with an owned monster restarts the selection
        // through SetEvolveMaterial. With neither, the window is emptied.
        if (_evolveMaterial == ingredient)
        {
            bool _found = false;
            foreach (EvolvePlace place in EvolvePlaces)
            {
                if (place.HasMonsterInBackpack && place.Monster_Pic.Data.monster_id == ingredient.monster_id)
                {
                    _evolveMaterial = place.Monster_Pic.Data;
                    _found = true;
                    break;
                }
            }
            if (!_found)
            {
                EvolvePlace foundPlace = EvolvePlaces.Find(t => t.HasMonsterInBackpack);
                if (foundPlace != null)
                {
                    MonsterData _data = foundPlace.Monster_Pic.Data;
                    SetEvolveMaterial(_data);
                }
                else
                {
                    EmptyAll();
                }
            }
        }

        List<MonsterData> ingredients = null;
        if (HasEvolveTarget)
            ingredients = CanBeIngredient();
        else
            return_to_prev = true;
        List<BackPackFilterController.FilterType> filter = BackpackUnitsController.instance.curFilters;
        WindowScriptCore<BackPackWindow>.instance.ShowByFilter(filter, ingredients, false, true, true, true);
        if (return_to_prev)
            BackpackUnitsController.instance.BackToPreviousPosition();
        UpdateEvolveInfo();
    }

    /// <summary>
    /// Direct pick of a result: there is no material and one variant, shown at index 0, with fromId
    /// choosing the recipe column.
    /// </summary>
    private void SetEvolveMonster(MonsterData _monster, int fromId = -1)
    {
        _evolveMaterial = null;
        _evolveVariants = new List<MonsterData>() { _monster };
        ShowEvolveMonsterVariants(0, fromId);
        SoundManager.Play("int_monster_select");
    }

    /// <summary>
    /// Fills slots for the current target at a given recipe column. Every slot takes an available
    /// owned monster or a placeholder, no slot is reserved for a material, and the backpack is not
    /// narrowed. The arrows step over the target's recipes instead of over variants, with no
    /// unlock-level check.
    /// </summary>
    private void ShowEvolveMaterials(int index)
    {
        curEvolveIndex = index;

        int[] evolveRecParts =
        {
            _evolveMonster.evolve_id_1[index],
            _evolveMonster.evolve_id_2[index],
            _evolveMonster.evolve_id_3[index],
            _evolveMonster.evolve_id_4[index],
            _evolveMonster.evolve_id_5[index]
        };

        evolve_price = _evolveMonster.getEvolveCurrentPrice(index);

        int[] evolveRecPartsLevel =
        {
            _evolveMonster.evolve_level_1[index],
            _evolveMonster.evolve_level_2[index],
            _evolveMonster.evolve_level_3[index],
            _evolveMonster.evolve_level_4[index],
            _evolveMonster.evolve_level_5[index]
        };

        List<int> already_placed = new List<int>();
        for (int i = 0; i < evolveRecParts.Length; i++)
        {
            EvolvePlaces[i].ResetEvolvePlace();
            int monster_id = evolveRecParts[i];
            MonsterData mon_data = UserDataStorage.GetAvailableMonsterById(monster_id, already_placed);
            if (mon_data != null)
            {
                already_placed.Add(mon_data.real_id);
                EvolvePlaces[i].InitEvolvePlace(mon_data, evolveRecPartsLevel[i]);
            }
            else
                EvolvePlaces[i].InitEvolvePlace(evolveRecParts[i], evolveRecPartsLevel[i], false);
        }

        string price_tf_text = evolve_price.ToString();
        if (evolve_price > 100000)
            price_tf_text = ((int)(evolve_price / 1000)) + "k";
        price_TF.text = price_tf_text + "[coin]";

        ArrowLeft.SetActive(curEvolveIndex > 0);
        ArrowRight.SetActive(curEvolveIndex < _evolveMonster.EvolveRecipes() - 1);

        UpdateEvolveInfo();
    }

    /// <summary>
    /// Recomputes every label, button, hint panel and the inborn bonus preview from the slot
    /// states. It runs after each change and from EmptyAll, so it has to cope with nothing
    /// selected.
    /// </summary>
    public void UpdateEvolveInfo()
    {
        bool has_known_place = false;
        bool has_unlevelled_place = false;
        bool has_unknown_place = false;
        bool grade_tower_locked = false;

        // A result at or above Constants.evolve_first_lock_grade is locked unless a booster has
        // unlocked that grade.
        if (evolveResultPlace.HasMonster)
        {
            int lastLevelInGrade = (int)evolveResultPlace.Monster_Pic.Data.grade;
            grade_tower_locked = (lastLevelInGrade >= Constants.evolve_first_lock_grade) && !UserDataStorage.boosterBonuses.existEvolveUnlockedGrads(lastLevelInGrade);
        }

        bool resultUnknown = evolveResultPlace.state == EvolvePlace.MonsterState.UNKNOWN;
        bool resultNo = evolveResultPlace.state == EvolvePlace.MonsterState.NO;
        bool noIngredient = false;
        // The result slot's data is used as scratch space. Its inborn modifier is replaced with an
        // empty green one and rebuilt from the placed monsters. It is cleared again once the
        // preview is stored, and set back only in the branches that show the preview.
        MonsterData resultData = evolveResultPlace.Monster_Pic.Data;
        resultData.inbornModificator = new InbornModifierObscured();
        resultData.inbornModificator.modifierType = ModifierType.GREEN;

        bool megaFlag = true;
        bool goldFlag = true;
        string InbornDescr = string.Empty;
        float prevModif = 0;
        // UNKNOWN, KNOWN and NO_IN_BACKPACK slots are still unfilled, and NO_IN_BACKPACK also
        // means the player owns none. Placed monsters, levelled or not, add their modifier to the
        // preview.
        foreach (EvolvePlace place in EvolvePlaces)
        {
            switch (place.state)
            {
                case EvolvePlace.MonsterState.UNKNOWN:
                    has_unknown_place = true;
                    break;
                case EvolvePlace.MonsterState.KNOWN:
                case EvolvePlace.MonsterState.NO_IN_BACKPACK:
                    has_known_place = true;
                    if (place.state == EvolvePlace.MonsterState.NO_IN_BACKPACK)
                        noIngredient = true;
                    break;
                case EvolvePlace.MonsterState.NO_EVOLVE_LEVEL:
                case EvolvePlace.MonsterState.CAN_EVOLVE:
                    if (place.state == EvolvePlace.MonsterState.NO_EVOLVE_LEVEL)
                        has_unlevelled_place = true;
                    // goldFlag survives only if every placed monster has a gold or rainbow
                    // modifier or is of class EVO. megaFlag survives only if every placed monster
                    // is at max level. Both start true, so they stay true when nothing is placed.
                    goldFlag = goldFlag && 
                        ((place.Monster_Pic.Data.HasInbornModifier && 
                        (place.Monster_Pic.Data.inbornModificator.modifierType == ModifierType.GOLD || 
                        place.Monster_Pic.Data.inbornModificator.modifierType == ModifierType.RAINBOW)) 
                        || place.Monster_Pic.Data.monster_class == MonsterData.Class.EVO);
                    megaFlag = megaFlag && (place.Monster_Pic.Data.level == place.Monster_Pic.Data.max_level);
                    // The last argument is true for monsters whose next_evolve_step is not the
                    // result, so side-line ingredients are applied differently from main-line
                    // ones.
                    resultData.ApplyInbornModifiers(place.Monster_Pic.Data.inbornModificator, true, true, !(place.Monster_Pic.Data.next_evolve_step == resultData.monster_id));
                    string lineOrMain = place.Monster_Pic.Data.next_evolve_step != resultData.monster_id ? "#evolve_inborn_origin_side_line" : "#evolve_inborn_origin_main_line";
                    // A description line is added only when the running total changes, and it
                    // shows the step: totals of 0.05 then 0.08 add lines for 5% and 3%.
                    if (resultData.inbornModificator.modifier != prevModif)
                        InbornDescr += Localization.instance.Get(lineOrMain).Replace("%val%", Mathf.RoundToInt((resultData.inbornModificator.modifier - prevModif) * 100) + string.Empty) + "\n";
                    prevModif = resultData.inbornModificator.modifier;
                    break;
            }
        }
        // When every placed monster is at max level, the mega evolve modifier is added along with
        // its own line.
        if (megaFlag)
        {
            InbornModifierObscured modifier = resultData.CreateMegaInbornMod(); 
            resultData.ApplyInbornModifiers(modifier, true, false, false);
            InbornDescr += Localization.instance.Get("#evolve_inborn_origin_megaevolve").Replace("%val%", Mathf.RoundToInt(modifier.modifier * 100) + string.Empty) + "\n";
        }

        bool isFirstEvolution = resultData.isFirstEvolution;
        // A first evolution discards the rebuilt modifier. All-gold materials give a gold modifier
        // of Constants.INBORN_MAX_STATS_DIFF with only the reborn line; otherwise there is no
        // bonus and no text. Other results that have a modifier get it tiered by ApplyInbornTier.
        if (isFirstEvolution)
        {
            if (goldFlag)
            {
                resultData.inbornModificator = new InbornModifierObscured();
                resultData.inbornModificator.modifier = Constants.INBORN_MAX_STATS_DIFF;
                resultData.inbornModificator.modifierType = ModifierType.GOLD;
                InbornDescr = Localization.instance.Get("#evolve_inborn_origin_reborn").Replace("%val%", Mathf.RoundToInt(resultData.inbornModificator.modifier * 100) + string.Empty);
            }
            else
            {
                resultData.inbornModificator = new InbornModifierObscured();
                resultData.inbornModificator.modifier = 0f;
                InbornDescr = string.Empty;
            }
        }

        else if (resultData.monster_id != 0 && resultData.HasInbornModifier)
        {
            resultData.ApplyInbornTier();
        }

        // EVO and Orb class results carry no inborn bonus or text.
        if (resultData.monster_class == MonsterData.Class.EVO || resultData.monster_class == MonsterData.Class.Orb)
        {
            resultData.inbornModificator.modifier = 0f;
            resultData.inbornModificator.modifierType = ModifierType.NONE;
            InbornDescr = string.Empty;
        }

        // The preview is kept in descrInborn, and the slot data gets a fresh empty modifier until
        // a branch below shows the preview.
        InbornModifier descrInborn = (InbornModifier)resultData.inbornModificator.Clone();
        resultData.inbornModificator = new InbornModifierObscured();

        string centerInfoText = "#info_evolve";
        string topInfoTextNotion = "#top_info_evolve";
        // has_evolve_material is true while some slot is still unfilled. can_evolve needs a known
        // result that is not NO and no unfilled or unlevelled slot.
        bool has_evolve_material = has_known_place || has_unknown_place;
        bool can_evolve = !resultUnknown && !has_unlevelled_place && !resultNo && !has_evolve_material;

        // Centre text priority: grade lock, then a needed monster the player does not own, then
        // unfilled slots, then unlevelled slots; otherwise the generic text.
        if (grade_tower_locked)
            centerInfoText = "#grade_tower_lock_for_evolve";
        else if (noIngredient)
            centerInfoText = "#no_monsters_for_evolve";
        else if (has_evolve_material && !resultUnknown)
            centerInfoText = "#evolve_info_no_ingr";
        else if (has_unlevelled_place && !resultUnknown)
            centerInfoText = "#evolve_info_level";

        // Any of these switches the top hint to the remove hint unless the result is NO.
        // IsMegaEvolve is among them, and it also holds when nothing is placed.
        if (resultUnknown || has_evolve_material || has_unlevelled_place || IsMegaEvolve || can_evolve)
        {
            if (!resultNo)
                topInfoTextNotion = "#tap_to_remove";
        }

        // TopDescr shows for an unknown result, or for a placed result whose unlock level is above
        // the player's level. The rank text is filled only in the second case, since && binds
        // tighter than ||.
        TopDescr.SetActive(resultUnknown || evolveResultPlace.level_unlock_evolve > UserDataStorage.Level && evolveResultPlace.HasMonster);
        if (evolveResultPlace.level_unlock_evolve > UserDataStorage.Level && evolveResultPlace.HasMonster)
        {
            Rank_TF.text = Localization.instance.Get("#evolve_lock_rank").Replace("%val%", evolveResultPlace.level_unlock_evolve.ToString());
        }
        evolveInfoTf.text = Localization.instance.Get(topInfoTextNotion);
        evolveInfoTf.enabled = topInfoTextNotion != string.Empty;

        if (centerInfoText != string.Empty)
        {
            centerInfoTf.text = Localization.instance.Get(centerInfoText).Replace("%rank%", evolveResultPlace.level_unlock_evolve + string.Empty);
        }        

        // Reborn hint: the recipe can evolve, no tutorial is visible, and no placed monster is on
        // the result's own line. Mega hint: only when the reborn hint is off, the recipe can
        // evolve, not every monster is at max level, and the info level is completed.
        bool possibleToShowReborn = can_evolve && !TutorialListener.HasVisibleTutorials && !HasEvolveLine;
        bool possibleToShowMegaEvolve = !possibleToShowReborn && can_evolve && !IsMegaEvolve && CompletedLevelForMegaEvolveInfo && !TutorialListener.HasVisibleTutorials;

        float bonus = 0;
        if (_evolveMonster != null)
            bonus = UserDataStorage.boosterBonuses.getEvolveCurrentClassMegaEvolveBonus(_evolveMonster.monster_class)
                + UserDataStorage.boosterBonuses.getEvolveCurrentRaceMegaEvolveBonus(_evolveMonster.race)
                + UserDataStorage.boosterBonuses.evolveMegaEvolveBonusForAll;

        // Shown as 100 × (Constants.MEGA_EVOLVE_INBORN + the class, race and global booster
        // bonuses), followed by a percent sign.
        string bonusStr = (100 * (Constants.MEGA_EVOLVE_INBORN + bonus)) + "%";

        MegaEvolveInfo_Container.gameObject.SetActive(possibleToShowMegaEvolve);
        rebornInfoContainer.gameObject.SetActive(possibleToShowReborn);
        if (possibleToShowMegaEvolve)
        {
            MegaEvolveInfo_CurrentDisc.text = Localization.instance.Get("#mega_evolve_tutorial_descr_5").Replace("%val%", bonusStr);
        }
        someInfoShown = possibleToShowMegaEvolve;

        // The inborn badge starts hidden and not clickable on every pass.
        inbornResultDescr.tipString = string.Empty;
        inbornResultLabel.text = string.Empty;
        inbornResultDescr.GetComponent<BoxCollider>().enabled = false;
        inbornResult.enabled = false;

        // Button priority: a grade lock shows clear, and a NO result shows back. A material or
        // target that cannot evolve now with the owned monsters shows clear. A recipe that cannot
        // evolve shows clear, plus the badge when there is a bonus and some slot is unlevelled.
        // Otherwise the evolve button shows, with the badge when the bonus is non-zero.
        string visible_button_name;
        if (grade_tower_locked)
            visible_button_name = clearButton.name;
        else if (resultNo)
            visible_button_name = backButton.name;
        else if (_evolveMaterial != null && !_evolveMaterial.CanEvolveFromNow(wasInBackpack))
            visible_button_name = clearButton.name;
        else if (_evolveMonster != null && HasEvolveTarget && !_evolveMonster.CanEvolveToNow(wasInBackpack))
            visible_button_name = clearButton.name;
        else if (!can_evolve)
        {
            visible_button_name = clearButton.name;
            if (descrInborn.modifier != 0 && has_unlevelled_place)
            {
                resultData.inbornModificator = (InbornModifierObscured)descrInborn;
                inbornResultDescr.tipString = InbornDescr;
                inbornResultLabel.text = "+" + Mathf.RoundToInt(descrInborn.modifier * 100) + "%";
                inbornResultDescr.GetComponent<BoxCollider>().enabled = true;
                inbornResult.spriteName = InbornModifierObscured.GetSpriteByType(descrInborn.modifierType);
                inbornResult.enabled = true;
            }
        }
        else
        {
            visible_button_name = evolveButton.name;
            resultData.inbornModificator = (InbornModifierObscured)descrInborn;
            if (resultData.inbornModificator.modifier != 0)
            {
                inbornResultDescr.tipString = InbornDescr;
                inbornResultLabel.text = "+" + Mathf.RoundToInt(resultData.inbornModificator.modifier * 100) + "%";
                inbornResultDescr.GetComponent<BoxCollider>().enabled = true;
                inbornResult.spriteName = InbornModifierObscured.GetSpriteByType(resultData.inbornModificator.modifierType);
                inbornResult.enabled = true;
            }
        }

        // The result data is written back only when its real id or monster id differs from
        // resultData.
        bool resultChanged = (evolveResultPlace.Monster_Pic.Data.real_id != resultData.real_id) || (evolveResultPlace.Monster_Pic.Data.monster_id != resultData.monster_id);
        if (resultChanged)
            evolveResultPlace.Monster_Pic.Data = resultData;

        // The centre text shows only when it is non-empty and both the top description and the
        // evolve button are hidden.
        centerInfoTf.enabled = centerInfoText != string.Empty && !TopDescr.activeSelf && visible_button_name != evolveButton.name;
        SetButtonsVisible(visible_button_name);

        // A NO result hides both arrows whatever was set earlier.
        if (resultNo)
        {
            ArrowLeft.SetActive(false);
            ArrowRight.SetActive(false);
        }

        UpdatePlaceBgColors();
        // Same test as can_evolve; the result slot switches its display on it.
        bool result_shows_evolve = !resultUnknown && !has_unlevelled_place && !resultNo && !has_evolve_material;
        evolveResultPlace.UpdateEvolveResult(result_shows_evolve);
        resultRarityContainer.gameObject.SetActive(HasEvolveTarget);
        if (HasEvolveTarget)
            resultRarityContainer.SetMonsterData(evolveResultPlace.Monster_Pic.Data);
    }

    /// <summary>
    /// Slot 0 is always highlighted. Slots 1 and 2 are highlighted only when a material is chosen,
    /// the result is known and the slot holds an owned monster; later slots are not highlighted.
    /// The result slot uses the material-and-known test. At least three slots are required.
    /// </summary>
    private void UpdatePlaceBgColors()
    {
        bool evolveTargetSelected = false;

        bool[] monstersUnderlightened = new bool[EvolvePlaces.Count];

        evolveTargetSelected = _evolveMaterial != null && !(evolveResultPlace.state == EvolvePlace.MonsterState.UNKNOWN);
        monstersUnderlightened[0] = true;

        monstersUnderlightened[1] = evolveTargetSelected && EvolvePlaces[1].HasInBackpack;

        monstersUnderlightened[2] = evolveTargetSelected && EvolvePlaces[2].HasInBackpack;

        evolveResultPlace.SetHighlighted(evolveTargetSelected);
        for (int i = 0; i < EvolvePlaces.Count; i++)
        {
            EvolvePlace place = EvolvePlaces[i];
            place.SetHighlighted(monstersUnderlightened[i]);
        }

    }

    /// <summary>
    /// Steps to the next variant only when the unlock level is completed, a material is set and
    /// that variant exists. Saved selections are dropped because the player navigated.
    /// </summary>
    private void ShowNextEvolve()
    {
        if (!UserDataStorage.LevelCompleted(MapLevelDataObscured.EvolveArrowUnlockLevel))
            return;
        int _ind = curEvolveIndex + 1;
        if (_evolveMaterial != null && _evolveVariants.Count > _ind)
        {
            ClearStack();
            ShowEvolveMonsterVariants(_ind);
        }
    }

    /// <summary>
    /// Mirror of ShowNextEvolve, stopping at index 0.
    /// </summary>
    private void ShowPrevEvolve()
    {
        if (!UserDataStorage.LevelCompleted(MapLevelDataObscured.EvolveArrowUnlockLevel))
            return;
        int _ind = curEvolveIndex - 1;
        if (_evolveMaterial != null && _ind >= 0)
        {
            ClearStack();
            ShowEvolveMonsterVariants(_ind);
        }
    }

    /// <summary>
    /// Clears the result slot, the selection fields, the price and the top text, and leaves
    /// ingredient mode. The ingredient slots and buttons are left to the caller.
    /// </summary>
    private void RemoveEvolveMonster()
    {
        isIngredientsShown = false;
        evolveResultPlace.ResetEvolvePlace(false);
        resultRarityContainer.gameObject.SetActive(false);
        _evolveMonster = null;
        _evolveMaterial = null;
        _evolveVariants = null;
        price_TF.text = string.Empty;
        evolveInfoTf.text = string.Empty;
    }

    /// <summary>
    /// Full reset of the result, every slot and both arrows, followed by a label refresh with
    /// nothing selected. The material and target are set to null again after that refresh.
    /// </summary>
    public void EmptyAll()
    {
        curFromId = -1;
        RemoveEvolveMonster();
        for (int i = 0; i < EvolvePlaces.Count; i++)
        {
            EvolvePlaces[i].ResetEvolvePlace();
        }
        ArrowLeft.SetActive(false);
        ArrowRight.SetActive(false);
        UpdateEvolveInfo();
        _evolveMaterial = null;
        _evolveMonster = null;
    }

    /// <summary>
    /// Each time the window opens, the new-monster list and both fast-forward flags are reset.
    /// </summary>
    public override void Show()
    {
        UserDataStorage.newMonsterID = new List<int>();
        setMonstersState(true);
        Is_Evolve_Tweening = false;
        isFastScale = false;
        base.Show();
    }

    /// <summary>
    /// The close trigger fires only if the window was actually shown.
    /// </summary>
    public override void Hide()
    {
        if (isShown)
            TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.EVOLVE_WINDOW_CLOSED);
        base.Hide();
    }

    /// <summary>
    /// Exactly one of back, evolve and clear is shown, matched by GameObject name. The price shows
    /// with the evolve button. Its label reads evolve when the result continues a placed monster's
    /// line, and reborn otherwise.
    /// </summary>
    private void SetButtonsVisible(string visible_bitton_name)
    {
        backButton.SetActive(visible_bitton_name == backButton.name);
        evolveButton.gameObject.SetActive(visible_bitton_name == evolveButton.name);
        if (visible_bitton_name == evolveButton.name)
            evolveButtonLabel.text = HasEvolveLine ? Localization.instance.Get("#evolve_label") : Localization.instance.Get("#evolve_reborn_label");
        price_TF.gameObject.SetActive(visible_bitton_name == evolveButton.name);
        clearButton.SetActive(visible_bitton_name == clearButton.name);
    }

    /// <summary>
    /// A press during a running evolve only sets the time scale to 4.9. Otherwise it needs a target
    /// and every slot CAN_EVOLVE or empty. With enough gold it fires the triggers, including the
    /// warlord one if the warlord is an ingredient, and runs Evolve. Short of gold, it opens the
    /// no-money window with this method as the retry. Failing the slot check only logs.
    /// </summary>
    private void OnEvolveClick()
    {
        if (_evolveInProgress)
        {
            FieldUtils.SetTimeScale(4.9f);
            return;
        }

        bool materials_max_level = hasLeveledEvolveMaterials();
        bool enough_gold = UserDataStorage.Gold >= evolve_price;
        if (HasEvolveTarget && materials_max_level)
        {
            if (enough_gold)
            {
                TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.EVOLVE_MONSTERS);
                foreach (EvolvePlace ep in EvolvePlaces)
                {
                    if (ep.Monster_Pic.Data.real_id == UserDataStorage.WarlordRealId)
                    {
                        TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.EVOLVE_WARLORD);
                        break;
                    }
                }
                Evolve();
                SoundManager.Play("int_evolve");
            }
            else
            {
                // The shortfall is truncated to int: a price of 1500.0 with 1200 gold asks for 300
                // coins.
                NoMoneyWindow.ShowNoMoneyWindow(ResourceType.COINS, (int)(evolve_price - UserDataStorage.Gold), OnEvolveClick);
            }
        }
        else
        {
            Debug.Log(" Evolve. hasLeveledEvolveMaterials: " + materials_max_level + ", HasEvolveTarget: " + HasEvolveTarget + ", enough_gold: " + enough_gold);
        }
    }

    private void OnBackClick()
    {
        ClearStack();
        WindowScriptCore<BackPackWindow>.instance.OnCloseClick();
    }

    /// <summary>
    /// Drops saved selections, empties the window and shows the backpack with its plain filter.
    /// </summary>
    private void onClearClick()
    {
        ClearStack();
        EmptyAll();
        List<BackPackFilterController.FilterType> filter = BackpackUnitsController.instance.curFilters;
        WindowScriptCore<BackPackWindow>.instance.ShowByFilter(filter, null, false, true, true, true);
    }

    /// <summary>
    /// Static flag that lets a tap in Update fast-forward the evolve. Evolve sets it; Show and
    /// OnEvolveTweensFinished clear it.
    /// </summary>
    static bool Is_Evolve_Tweening = false;
    /// <summary>
    /// Runs one evolve. It counts achievements, blocks input except the evolve button, takes every
    /// placed monster out of its slot and temp army, and computes the result's modifier and elite
    /// status. It then schedules the effect at 1.3 s, starts the monster change window, and opens
    /// the result panel after 3.24 s, or 2.8 s for a mega evolve. Storage changes only in
    /// OnMegaEvolveShown.
    /// </summary>
    private void Evolve()
    {
        Is_Evolve_Tweening = true;
        ++UserDataStorage.achievements.UnitsEvolved;
        if (IsMegaEvolve)
            ++UserDataStorage.achievements.MegaEvolvedCount;
        _evolveInProgress = true;
        BackpackUnitsController.instance.SetBuySlotRowBlocked(true);
        List<MonsterData> ingredients = new List<MonsterData>();

        // Read before the slots are reset below; after the reset no slot holds a monster, so
        // IsMegaEvolve would be true.
        bool mega_evolve = IsMegaEvolve;
        bool backPackEvolved = false;
        bool warlordEvolved = false;
        MonsterData prevRarityMonster = _evolveMonster.GetPrevRarityMonster(_evolveInd);
        prevRarityMonster.ApplyPlayerSkin();
        // Atlases for both pictures are loaded before the change window shows them.
        NewAtlasHandler.CheckForPictureAndLoadAtlas(prevRarityMonster.image);
        NewAtlasHandler.CheckForPictureAndLoadAtlas(_evolveMonster.image);
        ButtonListener.SetAllButtonsInteractive(false);
        ButtonListener.AddExceptionButton(evolveButton.gameObject);
        TopPanel.bankBlocked = true;       
        WindowScriptCore<BackPackWindow>.instance.HelpColider.enabled = false;

        MoveMonstersController.SetMoveEnabled(false);
        for (int i = 0; i < EvolvePlaces.Count; i++)
        {
            EvolvePlace place = EvolvePlaces[i];
            if (place.HasMonster)
            {
                warlordEvolved = warlordEvolved || place.Monster_Pic.Data.real_id == UserDataStorage.WarlordRealId;
                // If an ingredient sits in the backpack army, its army position is remembered so
                // the completion can place the result there.
                if (BackpackUnitsController.instance.ContainsMonsterInBackPack(place.Monster_Pic.Data))
                {
                    backPackEvolved = true;
                    evolveMonsterPlace = place.Monster_Pic.Data.ArmyPlace;
                }
                MonsterData _data = place.Monster_Pic.Data;
                ingredients.Add(_data);
                if (prevRarityMonster == null)
                    prevRarityMonster = _data;
                BackpackUnitsController.instance.DeleteMonsterFromTempArmyInBackpack(_data);
                place.ResetEvolvePlace();
                place.ShowEvolveEffect(EvolveSlider.transform.position);
            }
        }

        MonsterData result = _evolveMonster.Clone();
        bool isElite = false;

        // Same modifier steps as the preview in UpdateEvolveInfo, applied to a clone of the
        // target.
        for (int i = 0; i < ingredients.Count; i++)
        {
            result.ApplyInbornModifiers(ingredients[i].inbornModificator, true, true, !(ingredients[i].next_evolve_step == result.monster_id));
        }
        if (mega_evolve)
        {
            InbornModifierObscured inborn = result.CreateMegaInbornMod();
            result.ApplyInbornModifiers(inborn, true, false, false);
        }
        if (result.HasInbornModifier)
        {
            if (result.monster_class == MonsterData.Class.EVO || result.monster_class == MonsterData.Class.Orb)
            {
                result.inbornModificator.modifier = 0f;
                result.inbornModificator.modifierType = ModifierType.NONE;
                mega_evolve = false;
            }
            // Elite when the modifier, rounded to whole percent, reaches the full mega evolve
            // modifier: 0.304 and 0.30 both round to 30, so it counts. EVO and Orb results are
            // zeroed first and lose the mega evolve flag.
            isElite = Mathf.RoundToInt((result.inbornModificator.modifier) * 100) >= Mathf.RoundToInt((result.CreateFullMegaEvolveInbornModifier(false, true, true).modifier) * 100);
        }
        // Any result that has a modifier object is typed gold if elite and green otherwise.
        if (result.inbornModificator != null)
            result.inbornModificator.modifierType = isElite ? ModifierType.GOLD : ModifierType.GREEN;

        bool isReborn = _evolveMonster.isFirstEvolution;
        float totalInborn = 0;
        if (result.inbornModificator != null)
            totalInborn = result.inbornModificator.modifier;

        Common.VoidDelegate Effect = () => 
        {
            SkillEffect.CreateEffect(EvolveSlider.transform, Vector3.zero, SkillEffect.EffectType.EVOLVE, true, true);
        };
        Initializer.WaitForProcedure(ShowEffectsDelay, Effect);

        // Completion: restores input and time scale and commits through UserDataStorage.Evolve
        // while _evolveMonster is still set. It then removes effects, clears the result, refreshes
        // the backpack and applies a remembered army position to the monster with
        // evolvedMonsterId. Finally it restores the newest saved selection, or resets the backpack
        // filter and buttons.
        Common.VoidDelegate OnMegaEvolveShown = () =>
        {
            _evolveInProgress = false;
            ButtonListener.ExceptionButtonsForDisable.Remove(evolveButton.gameObject);
            FieldUtils.SetTimeScale(1f);
            ButtonListener.SetAllButtonsInteractive(true);
            TopPanel.bankBlocked = false;
            WindowScriptCore<BackPackWindow>.instance.HelpColider.enabled = true;
            MoveMonstersController.SetMoveEnabled(true);

            // Must run before RemoveEvolveMonster below, which sets _evolveMonster to null.
            UserDataStorage.Evolve(_evolveMonster, ingredients, evolve_price, warlordEvolved, backPackEvolved);
            SkillEffect.DestroyEffect(EvolveSlider.transform, SkillEffect.EffectType.EVOLVE);

            for (int i = 0; i < EvolvePlaces.Count; i++)
            {
                EvolvePlace place = EvolvePlaces[i];
                place.DestroyEvolveEffect();
            }

            RemoveEvolveMonster();
            WindowScriptCore<BackPackWindow>.instance.ShowCurFilter();
            BackPackWindow.RecieveMonstersChanged();
            UpdateEvolveInfo();
            
            if (backPackEvolved && evolvedMonsterId != -1 && evolveMonsterPlace != Vector2.zero)
            {
                MonsterData foundMonster = UserDataStorage.GetMonsterByRealId(evolvedMonsterId);
                foundMonster.ArmyPlace = evolveMonsterPlace;
                BackpackUnitsController.instance.AddMonsterToArmyInBackPack(foundMonster);
                evolvedMonsterId = -1;
                evolveMonsterPlace = Vector2.zero;
            }

            if (hasStack)
            {
                ResolveStack();
            }
            else
            {
                BackpackUnitsController.instance.SetBuySlotRowBlocked(false);

                List<BackPackFilterController.FilterType> filter = BackpackUnitsController.instance.curFilters;
                WindowScriptCore<BackPackWindow>.instance.ShowByFilter(filter, null, false, true, true, true);
                isIngredientsShown = false;
                UpdateEvolveInfo();
                WindowScriptCore<BackPackWindow>.instance.SetButonsPanels(WindowScriptCore<BackPackWindow>.instance.curButtonState);
            }
        };
        // Set by the fast exit, so a MegaEvolveShown that fires after the commit does nothing.
        bool fastExited = false;
        Common.VoidDelegate MegaEvolveShown = () =>
        {
            if (fastExited)
                return;
            ShowMegaEvolve(_evolveMonster.GetMainAttribute(), OnMegaEvolveShown, prevRarityMonster.max_level, _evolveMonster.max_level, mega_evolve,
                isReborn, isElite, totalInborn, (int)result.rarity, (int)result.max_rarity);
        };

        MonsterChangeWindow.ShowMonsterChanging(prevRarityMonster, _evolveMonster, null, false);
        SetMegaEvolveEnabled(false);
        MegaEvolveInfo_Container.gameObject.SetActive(false);
        rebornInfoContainer.gameObject.SetActive(false);

        float anticipation = 0;
        // For a mega evolve the panel opens 1.2 × 11 / 30 = 0.44 s earlier.
        if (mega_evolve)
            anticipation = MEGA_EVOLVE_TWEEN_IN_TIME * 11f / 30f;

        megaEvolveShowing = true;
        // Until ShowMegaEvolve replaces it, a fast exit hides the second monster and runs the
        // completion directly.
        megaEvolveFastExit = () =>
        {
            fastExited = true;
            megaEvolveShowing = false;
            MonsterChangeWindow.TweenHideSecondMonster();
            OnMegaEvolveShown();
        };
        Initializer.WaitForProcedure(ShowEffectsDelay + SHOW_MONSTER_INFO_DELAY - anticipation, MegaEvolveShown);
    }


    /// <summary>
    /// Paints the result picture black, or restores its data colour and turns off the additive
    /// shader.
    /// </summary>
    public void BlackoutMainMonster(bool black = false)
    {
        evolveResultPlace.Monster_Pic.Image.color = black ? Color.black : evolveResultPlace.Monster_Pic.Data.color;
        if (!black)
            evolveResultPlace.Monster_Pic.SwitchShaderToAdditive(false);
    }

    /// <summary>
    /// Collects the distinct ids of KNOWN slots (needed, not yet filled) and returns every backpack
    /// monster with one of those ids. The list is empty when nothing is missing.
    /// </summary>
    private List<MonsterData> CanBeIngredient()
    {
        List<int> needed_ingredients = new List<int>();
        for (int i = 0; i < EvolvePlaces.Count; i++)
        {
            EvolvePlace place = EvolvePlaces[i];
            if (place.state == EvolvePlace.MonsterState.KNOWN && !needed_ingredients.Contains(place.Monster_Pic.Data.monster_id))
                needed_ingredients.Add(place.Monster_Pic.Data.monster_id);
        }

        List<MonsterData> ingredients = UserDataStorage.BackPack_Monsters.FindAll(mon => needed_ingredients.Contains(mon.monster_id));
        return ingredients;
    }

    /// <summary>
    /// Orders results for one recipe column. Fewest ingredients missing from the backpack come
    /// first, then fewest unknown ingredients, then higher rarity, then lower monster id. With A
    /// missing 1 and B missing 0, B comes first; with equal counts and rarities 3 and 2, the rarity
    /// 3 result comes first.
    /// </summary>
    private void SortEvolveVariants(int evolve_ind)
    {
        Common.MonsterComparator monsterComparator = new Common.MonsterComparator((m_1, m_2) =>
        {
            int max_in_m_1 = m_1.GetIngredientsCount(evolve_ind);
            int max_in_m_2 = m_2.GetIngredientsCount(evolve_ind);

            int m_1_diff = max_in_m_1 - m_1.GetIngredientsInBackpack(evolve_ind);
            int m_2_diff = max_in_m_2 - m_2.GetIngredientsInBackpack(evolve_ind);
            int m_1_known_diff = max_in_m_1 - m_1.GetKnownIngredients(evolve_ind);
            int m_2_known_diff = max_in_m_2 - m_2.GetKnownIngredients(evolve_ind);

            if (m_1_diff > m_2_diff)
                return 1;
            else if (m_1_diff < m_2_diff)
                return -1;

            if (m_1_known_diff > m_2_known_diff)
                return 1;
            else if (m_1_known_diff < m_2_known_diff)
                return -1;

            if (m_1.rarity > m_2.rarity)
                return -1;
            else if (m_1.rarity < m_2.rarity)
                return 1;

            if (m_1.monster_id > m_2.monster_id)
                return 1;
            else if (m_1.monster_id < m_2.monster_id)
                return -1;

            return 0;
        });
        // List.Sort is not stable, so the final monster id tie-break is what fixes the order of
        // otherwise equal results.
        Comparison<MonsterData> comparison = new Comparison<MonsterData>(monsterComparator.Invoke);
        _evolveVariants.Sort(comparison);
    }



    /// <summary>
    /// Used by Resize: sky anchors the left end of the hint backgrounds, and the other five
    /// transforms are those backgrounds.
    /// </summary>
    public Transform sky;
    /// <summary>
    /// Mirrors whether the mega evolve hint panel is up after the last UpdateEvolveInfo.
    /// </summary>
    public bool someInfoShown;
    public Transform MEIBack;
    public Transform RIBack;
    public Transform NRIBack;
    public Transform NIIBack;
    public Transform NEMIBack;

    /// <summary>
    /// Plays the result panel. Texts are chosen per case (reborn, elite mega evolve, mega evolve,
    /// plain), and the overlay fades in over 0.6 s. The labels then scale and fade in on staggered
    /// delays. After the last one, a tap on the overlay fades everything out over 0.35 s and calls
    /// onComplete. megaEvolveFastExit is replaced with nextStep, which finishes at once.
    /// </summary>
    private void ShowMegaEvolve(MonsterData.InbornType _inborn, Common.VoidDelegate onComplete, int max_level_prev = 15, int max_level_new = 40,
        bool isMegaEvolve = true, bool isReborn = false, bool isElite = false, float totalInborn = 0, int rarity = 1, int maxRarity = 2)
    {
        megaEvolveShowing = true;
        SetMegaEvolveEnabled(true);

        float bonus = 0;
        if (_evolveMonster != null)
            bonus = UserDataStorage.boosterBonuses.getEvolveCurrentClassMegaEvolveBonus(_evolveMonster.monster_class)
                + UserDataStorage.boosterBonuses.getEvolveCurrentRaceMegaEvolveBonus(_evolveMonster.race)
                + UserDataStorage.boosterBonuses.evolveMegaEvolveBonusForAll;
        string labelConst = Localization.instance.Get("#normal_evolve");
        string TF_text = string.Empty;
        string EvolveDescrText = string.Empty;
        // Rarity stars appear only for a reborn.
        starsContainer.gameObject.SetActive(isReborn);


        if (isReborn)
        {
            EvolveDescrText = Localization.instance.Get("#evolve_reborn_help");
            labelConst = Localization.instance.Get("#mega_evolve_reborn");
            TF_text = Localization.instance.Get("#mega_evolve_reborn_descr");
        }
        else if (isMegaEvolve && isElite)
        {
            EvolveDescrText = Localization.instance.Get("#evolve_elit_help");
            labelConst = Localization.instance.Get("#mega_evolve");
            TF_text = Localization.instance.Get("#mega_evolve_elite_descr");
        }
        else if (isMegaEvolve)
        {
            EvolveDescrText = Localization.instance.Get("#evolve_megaevol_help");
            labelConst = Localization.instance.Get("#mega_evolve");
            TF_text = Localization.instance.Get("#mega_evolve_descr");
        }

        // A reborn uses a larger effect: scale 1.5 and particle size 75, against 1 and 55.
        megaEvolveEffect.transform.localScale = isReborn ? new Vector3(1.5f, 1.5f, 1f) : new Vector3(1f, 1f, 1f);
        megaEvolveEffect.transform.Find("MegaEvolveEffect").GetComponent<ParticleSystem>().startSize = isReborn ? 75 : 55;

        InitStars(rarity, maxRarity);

        string inborn = MonsterData.GetStringByInborn(_inborn);
        string persentage = (100 * (Constants.MEGA_EVOLVE_INBORN + bonus)).ToString() + "%";
        string levels = Localization.instance.Get("#mega_evolve_levels");
        string evolveSkillDescr = Localization.instance.Get("#mega_evolve_skill_descr");
        string statsStatDescr = Localization.instance.Get("#mega_evolve_stats_descr");


        // %stat% is the inborn name and %val% the boosted mega evolve percentage. %totalVal% is
        // the result's whole modifier rounded, so 0.3 gives 30%.
        TF_text = TF_text.Replace("%stat%", inborn);
        TF_text = TF_text.Replace("%val%", persentage);
        TF_text = TF_text.Replace("%totalVal%", Mathf.RoundToInt(100 * totalInborn) + "%");


        levels = levels.Replace("%prevLevel%", max_level_prev.ToString());
        levels = levels.Replace("%newLevel%", max_level_new.ToString());

        EvolveDescr_Label.text = EvolveDescrText;
        MegaEvolve_Label.text = labelConst;

        MegaEvolve_TF.text = TF_text;
        MegaEvolveLevels_TF.text = levels;
        MegaEvolveSkill_TF.text = evolveSkillDescr;
        MegaEvolveStats_TF.text = statsStatDescr;

        // The level, skill and stats lines are hidden for a reborn.
        MegaEvolveStats_TF.enabled = !isReborn;
        MegaEvolveLevels_TF.enabled = !isReborn;
        MegaEvolveSkill_TF.enabled = !isReborn;

        megaEvolveEffect.SetActive(isMegaEvolve || isReborn);
        if (isReborn)
        {
            megaevolvePlus.enabled = false;
            SetEvolveEffectColor(new Color(0, 1, 1));
        }
        else if (isElite)
        {
            megaevolvePlus.spriteName = "plus_gold";
            megaevolvePlus.enabled = isMegaEvolve;
            SetEvolveEffectColor(Color.yellow);
        }
        else
        {
            megaevolvePlus.spriteName = "plus_evolve";
            megaevolvePlus.enabled = isMegaEvolve;
            SetEvolveEffectColor(Color.green);
        }

        // Final step for both the tap path and the fast exit. It runs onComplete, kills the
        // remaining panel tweens, removes a sparks child if one exists, hides the panel and clears
        // megaEvolveShowing.
        TweenDelegate.TweenCallback OnBounceCompleted = () =>
        {
            onComplete();
            HOTween.Kill(MegaEvolve_Panel);
            Transform goldChest_mec_throw_sparks_effect = MegaEvolve_Panel.transform.Find("GOLD_CHEST_SPARKS_Effect");
            if (goldChest_mec_throw_sparks_effect != null)
                GameObject.Destroy(goldChest_mec_throw_sparks_effect.gameObject);
            SetMegaEvolveEnabled(false);
            megaEvolveShowing = false;
        };

        // Every part starts transparent, and the two main labels start at three times their rest
        // scale so they shrink into place.
        EvolveDescr_Label.alpha = 0;
        MegaEvolve_Label.alpha = 0;
        MegaEvolve_Label.transform.localScale = MELabelScale * 3;
        MegaEvolve_TF.alpha = 0;
        MegaEvolve_TF.transform.localScale = METFScale * 3;
        MegaEvolveLevels_TF.alpha = 0;
        MegaEvolveSkill_TF.alpha = 0;
        MegaEvolveStats_TF.alpha = 0;
        MegaEvolve_fade.alpha = 0;
        megaevolvePlus.alpha = 0;
        starsContainer.alpha = 0;

        // Runs on a tap of the overlay. Every part fades out over 0.35 s, with OnBounceCompleted
        // attached to the MegaEvolve_TF tween, and the tap is unhooked so it fires only once.
        Common.VoidDelegate onLabelsFinished = () =>
        {
            MonsterChangeWindow.TweenHideSecondMonster(MEGA_EVOLVE_TWEEN_OUT_TIME);
            HOTween.To(MegaEvolve_TF, MEGA_EVOLVE_TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 0f).Ease(EaseType.EaseOutCubic).OnComplete(OnBounceCompleted));
            HOTween.To(MegaEvolve_Label, MEGA_EVOLVE_TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 0f).Ease(EaseType.EaseOutCubic));
            HOTween.To(MegaEvolveLevels_TF, MEGA_EVOLVE_TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 0f).Ease(EaseType.EaseOutCubic));
            HOTween.To(MegaEvolveSkill_TF, MEGA_EVOLVE_TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 0f).Ease(EaseType.EaseOutCubic));
            HOTween.To(MegaEvolveStats_TF, MEGA_EVOLVE_TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 0f).Ease(EaseType.EaseOutCubic));
            HOTween.To(megaevolvePlus, MEGA_EVOLVE_TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 0f).Ease(EaseType.EaseOutCubic));
            HOTween.To(starsContainer, MEGA_EVOLVE_TWEEN_OUT_TIME, new TweenParms().Prop("alpha", 0f).Ease(EaseType.EaseOutCubic));
            ButtonEventListener.RemoveFunctionFromButton(MegaEvolve_fade.gameObject);
            megaEvolveEffect.SetActive(false);
        };

        // Runs when the last label has faded in. It fades in the help text, then makes the overlay
        // tappable and exempts it from the global button lock.
        TweenDelegate.TweenCallback callback = () =>
        {
            HOTween.To(EvolveDescr_Label, 0.27f * 1.25f, new TweenParms().Prop("alpha", 1f).Ease(EaseType.EaseInCubic));
            ButtonListener.AddExceptionButton(MegaEvolve_fade.gameObject);
            ButtonEventListener.AddFunctionToButton(MegaEvolve_fade.gameObject, onLabelsFinished);
        };

        // Staggered fade-in, with all timings scaled by 1.25. The title starts at once; the main
        // text, plus sign and stars after 0.45 s; levels after about 0.64 s; skill after about
        // 0.83 s; stats after about 1.01 s, ending about 1.28 s in.
        Common.VoidDelegate OnLabelShown = () =>
        {
            HOTween.To(MegaEvolve_Label.transform, 0.27f * 1.25f, new TweenParms().Prop("localScale", MELabelScale).Ease(EaseType.EaseInCubic));
            HOTween.To(MegaEvolve_Label, 0.27f * 1.25f, new TweenParms().Prop("alpha", 1f).Ease(EaseType.EaseInCubic));
            if (isMegaEvolve) SoundManager.Play("phrase_mega_evolve");
            HOTween.To(MegaEvolve_TF.transform, 0.27f * 1.25f, new TweenParms().Prop("localScale", METFScale).Ease(EaseType.EaseInCubic).Delay(0.36f * 1.25f));
            HOTween.To(MegaEvolve_TF, 0.27f * 1.25f, new TweenParms().Prop("alpha", 1f).Ease(EaseType.EaseInCubic).Delay(0.36f * 1.25f));
            HOTween.To(megaevolvePlus, 0.27f * 1.25f, new TweenParms().Prop("alpha", 1f).Ease(EaseType.EaseInCubic).Delay(0.36f * 1.25f));
            HOTween.To(starsContainer, 0.27f * 1.25f, new TweenParms().Prop("alpha", 1f).Ease(EaseType.EaseInCubic).Delay(0.36f * 1.25f));
            HOTween.To(MegaEvolveLevels_TF, 0.27f * 1.25f, new TweenParms().Prop("alpha", 1f).Ease(EaseType.EaseInCubic).Delay(0.51f * 1.25f));
            HOTween.To(MegaEvolveSkill_TF, 0.21f * 1.25f, new TweenParms().Prop("alpha", 1f).Ease(EaseType.EaseInCubic).Delay(0.66f * 1.25f));
            HOTween.To(MegaEvolveStats_TF, 0.21f * 1.25f, new TweenParms().Prop("alpha", 1f).Ease(EaseType.EaseInCubic).Delay(0.81f * 1.25f).OnComplete(callback));
        };

        // Fast exit: forces the label tweens to their end, hides the texts and the second monster,
        // unhooks the tap and finishes through OnBounceCompleted.
        Common.VoidDelegate nextStep = () =>
        {
            HOTween.Complete(MegaEvolve_TF);
            HOTween.Complete(MegaEvolve_TF.transform);
            HOTween.Complete(MegaEvolveLevels_TF);
            HOTween.Complete(MegaEvolveSkill_TF);
            HOTween.Complete(MegaEvolveStats_TF);
            MonsterChangeWindow.TweenHideSecondMonster();
            MegaEvolve_TF.alpha = 0;
            MegaEvolve_Label.alpha = 0;
            MegaEvolveLevels_TF.alpha = 0;
            MegaEvolveSkill_TF.alpha = 0;
            MegaEvolveStats_TF.alpha = 0;
            ButtonEventListener.RemoveFunctionFromButton(MegaEvolve_fade.gameObject);
            megaEvolveEffect.SetActive(false);
            OnBounceCompleted();
        };
        megaEvolveFastExit = nextStep;

        Initializer.WaitForProcedure(MEGA_EVOLVE_TWEEN_IN_TIME / 2, OnLabelShown);
        
        // The overlay fades to alpha 0.785 over 0.6 s, the same wait used before OnLabelShown.
        HOTween.To(MegaEvolve_fade, MEGA_EVOLVE_TWEEN_IN_TIME / 2, new TweenParms().Prop("alpha", 0.785f).Ease(EaseType.EaseInCubic));
    }

    /// <summary>
    /// Tints the particles and the main background with c, and shifts the other two backgrounds
    /// toward white. Green becomes (0.8, 1, 0.8) on bg_3 and (0.4, 1, 0.4) on bg_2.
    /// </summary>
    private void SetEvolveEffectColor(Color c)
    {
        ParticleSystem evolveEffect = megaEvolveEffect.transform.Find("MegaEvolveEffect").GetComponent<ParticleSystem>();
        UISprite megaEvolveSprite = megaEvolveEffect.transform.Find("bg").GetComponent<UISprite>();
        UISprite megaEvolveSprite_2 = megaEvolveEffect.transform.Find("bg_2").GetComponent<UISprite>();
        UISprite megaEvolveSprite_3 = megaEvolveEffect.transform.Find("bg_3").GetComponent<UISprite>();
        evolveEffect.startColor = c;
        megaEvolveSprite.color = c;
        megaEvolveSprite_3.color = Color.Lerp(c, Color.white, 0.8f);
        megaEvolveSprite_2.color = Color.Lerp(c, Color.white, 0.4f);
    }

    /// <summary>
    /// Stars below both rarity and maxRarity are white gold; the rest up to maxRarity are grey
    /// gold. Rarity above maxRarity turns stars from index 0 into uber stars, and stars from
    /// maxRarity on are hidden. With rarity 4 and maxRarity 3, stars 0 to 2 are white and star 0
    /// becomes uber.
    /// </summary>
    private void InitStars(int rarity, int maxRarity)
    {
        for (int i = 0; i < rarity && i < maxRarity; i++)
        {
            rebornStars[i].spriteName = "star_gold";
            rebornStars[i].enabled = true;
            rebornStars[i].color = Color.white;
        }
        for (int i = rarity; i < maxRarity; i++)
        {
            rebornStars[i].spriteName = "star_gold";
            rebornStars[i].enabled = true;
            rebornStars[i].color = Color.gray;
        }
        for (int i = maxRarity; i < rarity; i++)
        {
            rebornStars[i - maxRarity].spriteName = "star_uber";
        }
        for (int i = maxRarity; i < rebornStars.Count; i++)
        {
            rebornStars[i].enabled = false;
        }
        // Shifts the row left by half its spread, using integer division: maxRarity 3 gives -(2) *
        // 35 / 2 - 220 = -255, and maxRarity 2 gives -17 - 220 = -237.
        starsContainer.transform.localPosition = new Vector3(-(maxRarity - 1) * 35 / 2 - 220, starsContainer.transform.localPosition.y, starsContainer.transform.localPosition.z);
    }

    private void SetMegaEvolveEnabled(bool _enabled)
    {
        MegaEvolve_Panel.gameObject.SetActive(_enabled);
    }

    /// <summary>
    /// When set, the next Update clears it and runs ShowMegaEvolve once with default arguments and
    /// an empty completion.
    /// </summary>
    bool showMegaEvolve = false;
    void Update()
    {
        if (showMegaEvolve)
        {
            showMegaEvolve = false;
            ShowMegaEvolve(MonsterData.InbornType.ATTACK, () => { });
        }

        // A click while the evolve tweens run sets the time scale to 20 until
        // OnEvolveTweensFinished. isFastScale prevents it from being set again.
        if (!isFastScale && Is_Evolve_Tweening && Input.GetMouseButtonDown(0))
        {
            SetFastTimeScale();
        }
    }

    void SetFastTimeScale()
    {
        Time.timeScale = 20;
        isFastScale = true;
    }

    void SetNormalTimeScale()
    {
        Time.timeScale = 1;
        isFastScale = false;
    }

    /// <summary>
    /// Static entry point that ends the fast-forward on the current instance.
    /// </summary>
    public static void OnEvolveTweensFinished()
    {
        Is_Evolve_Tweening = false;
        WindowScriptCore<EvolveWindow>.instance.SetNormalTimeScale();
    }

    /// <summary>
    /// Saved selection: how the monster was picked, the target monster, the material's real id (-1
    /// for a recipe), the variant index and the from id.
    /// </summary>
    private class EvolveStackElement
    {
        public TargetMonsterState state; 
        public MonsterData data;
        public int realId;
        public int curEvolveNum;
        public int curFromId;
    }
    /// <summary>
    /// True while the backpack is narrowed to needed ingredients. It makes SetMonsterOrMaterial
    /// fill slots instead of starting a new selection.
    /// </summary>
    public bool isIngredientsShown = false;
    /// <summary>
    /// Set for the whole result animation. Together with megaEvolveFastExit, it lets HideEvolve end
    /// the animation and commit the evolve.
    /// </summary>
    private bool megaEvolveShowing = false;
    private Common.VoidDelegate megaEvolveFastExit;
    private bool isFastScale = false;

    /// <summary>
    /// Find button of the missing EVO material hint. It takes the last KNOWN slot holding an EVO
    /// class monster, drops saved selections, and shows the first map level with that monster, or
    /// the no-level notice.
    /// </summary>
    private void OnNoEvoMaterialClicked()
    {            
        MonsterData data = null;
        foreach (EvolvePlace p in EvolvePlaces)
        {
            if (p.Monster_Pic.Data.monster_class == MonsterData.Class.EVO && p.state == EvolvePlace.MonsterState.KNOWN)
            {
                data = p.Monster_Pic.Data;
            }
        }
        if (data == null)
            return;
        ClearStack();
        MapLevelDataObscured level = NewLevelDataHelper.FindFirstMonsterInstance(data, true);
        if (level != null)
        {
            MapManager.ShowLevelOnMap(level);
        }
        else
        {
            MapManager.ShowNoLevel();
        }
    }

    /// <summary>
    /// False unless the window exists and is shown and some slot holds an owned backpack monster.
    /// </summary>
    public static bool HasUnitsInPlaces()
    {
        if (!IsInstantiated())
            return false;
        bool res = false;
        if (IsInstantiatedAndShown())
            foreach (EvolvePlace place in instance.EvolvePlaces)
                if (place.HasMonsterInBackpack)
                {
                    res = true;
                    break;
                }
        return res;
    }

    /// <summary>
    /// During a fade transition, opens the summon shop for the monster in the first picture of the
    /// missing ingredient hint; processEnd refreshes the labels when that shop closes. If the
    /// monster has a summon lot not paid in essence, or the player has some essence, saved
    /// selections are dropped. The shop then reopens on that lot's window and scrolls to it.
    /// </summary>
    private void OnNoIngredientClicked()
    {
        Common.VoidDelegate onComplete = () => 
        {
            Common.VoidDelegate processEnd = () => { UpdateEvolveInfo(); };
            if (NoIngredientInfoMoster1.Data != null)
            {
                int lotID = SummonDataHelper.GetMonsterLotID(NoIngredientInfoMoster1.Data);

                ShopWindow.ShowShop(ShopWindow.State.SUMMON, processEnd, 1);
                if (lotID != -1)
                {
                    SummonData foundSummonItem = SummonDataHelper.GetActualSummonItems().Find(obj => obj.lot_id == lotID);
                    if (foundSummonItem.resource_type != ResourceType.ESSENCE || UserDataStorage.Essence > 0)
                    {
                        ClearStack();
                        ShopWindow.ShowShop(ShopWindow.State.SUMMON, null, foundSummonItem.summon_window_type);
                        ShopWindow.instance.summonWindow.ItemsController.MoveToSummonItem(foundSummonItem.lot_id);
                    }
                }
            }
        };
        WindowManager.instance.TweenWindowChangeFadeWithDelegate(onComplete);
    }

    /// <summary>
    /// Shows the first map level with the result monster, but only if its sector is at most the
    /// last unlocked sector; otherwise it shows the no-level notice.
    /// </summary>
    private void OnNoRecipeClicked()
    {        
        MonsterData data = evolveResultPlace.Monster_Pic.Data;
        if (data == null)
            return;
        ClearStack();
        MapLevelDataObscured level = NewLevelDataHelper.FindFirstMonsterInstance(data);
        if (level != null && level.sector_id <= UserDataStorage.lastSectorId)
        {
            MapManager.ShowLevelOnMap(level);
        }
        else
        {
            MapManager.ShowNoLevel();
        }
    }

    public static bool EvolveInProgress()
    {
        return _evolveInProgress;
    }
        
    /// <summary>
    /// Most navigation calls this so that a finished evolve does not jump back to an outdated
    /// selection.
    /// </summary>
    public static void ClearStack()
    {
        evolveStack.Clear();
    }

    /// <summary>
    /// Pops the newest saved selection. For an ingredient, the material is fetched again by real
    /// id; if it no longer exists, the saved target is restored as a recipe instead. The window
    /// opens if hidden, or is emptied and refilled, and a non-zero variant index is shown again.
    /// </summary>
    public static void ResolveStack()
    {
        if (evolveStack.Count == 0)
            return;
        EvolveStackElement stack = evolveStack[evolveStack.Count - 1];
        evolveStack.Remove(stack);

        MonsterData data = stack.data;
        if (stack.state == TargetMonsterState.Ingredient)
        {
            MonsterData ingredient = UserDataStorage.GetMonsterByRealId(stack.realId);
            if (ingredient != null)
                data = ingredient;
            else
                stack.state = TargetMonsterState.Recipe;
        }
        
        if (!IsInstantiatedAndShown())
            instance.ShowEvolve(data, false, stack.state);
        else
        {
            instance.EmptyAll();
            instance.SetMonsterOrMaterial(data, stack.state);
        }
        if (stack.curEvolveNum != 0)
            instance.ShowEvolveMonsterVariants(stack.curEvolveNum, stack.curFromId);
    }

    public static bool hasStack { get { return evolveStack.Count != 0; } }

    /// <summary>
    /// Static, so saved selections outlive the window's own state. Entries are added at the end and
    /// taken from the end.
    /// </summary>
    private static List<EvolveStackElement> evolveStack = new List<EvolveStackElement>();

    /// <summary>
    /// Saves the current selection. Without a material it is saved as a recipe, and the data saved
    /// is always the target, not the material.
    /// </summary>
    public static void AddCurToStack()
    {
        EvolveStackElement state = new EvolveStackElement()
        {
            state = instance._evolveMaterial == null ? TargetMonsterState.Recipe : TargetMonsterState.Ingredient,
            curEvolveNum = instance.curEvolveIndex,
            curFromId = instance.curFromId,
            data = instance._evolveMonster,
            realId = instance._evolveMaterial == null ? -1 : instance._evolveMaterial.real_id
        };
        evolveStack.Add(state);
    }
}
