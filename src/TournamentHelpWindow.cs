/*
 * Shows a help window for one tournament. ShowTournamentHelpWindow opens the window and then fills
 * it: it sets the title and dates, shows the quest or PvP description block by tournament type,
 * and loads a per-tournament prefab into TournamentContainer. The close button destroys every
 * child of that container before hiding, so the next opening does not stack onto the earlier
 * element. Scene children are looked up by path on first use and cached.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class TournamentHelpWindow : WindowScriptCore<TournamentHelpWindow>
{
    private const string PREFABS_RESOURCES_FLODER = "Prefabs/TournamentHelpElements/";
    private const string PREFAB_PREFIX = "Tournament_Help_";

    private TabButton _CloseButton;
    private TabButton CloseButton
    {
        get
        {
            if (_CloseButton == null)
            {
                _CloseButton = transform.Find("CloseButton").GetComponent<TabButton>();
            }
            return _CloseButton;
        }
    }

    private Transform _TopContainer;
    private Transform TopContainer
    {
        get
        {
            if (_TopContainer == null)
            {
                _TopContainer = transform.Find("TopContainer");
            }
            return _TopContainer;
        }
    }

    private UISprite _Top_BG;
    private UISprite Top_BG
    {
        get
        {
            if (_Top_BG == null)
            {
                _Top_BG = TopContainer.Find("Top_BG").GetComponent<UISprite>();
            }
            return _Top_BG;
        }
    }

    private UILabel _Title_TF;
    private UILabel Title_TF
    {
        get
        {
            if (_Title_TF == null)
            {
                _Title_TF = TopContainer.Find("Title_TF").GetComponent<UILabel>();
            }
            return _Title_TF;
        }
    }

    private UILabel _Descr_TF;
    private UILabel Descr_TF
    {
        get
        {
            if (_Descr_TF == null)
            {
                _Descr_TF = TopContainer.Find("Descr_TF").GetComponent<UILabel>();
            }
            return _Descr_TF;
        }
    }

    private GameObject _pvpDescrContainer;
    private GameObject pvpDescrContainer
    {
        get
        {
            return _pvpDescrContainer ?? (_pvpDescrContainer = transform.Find("PvPContainer").gameObject);
        }
    }

    private GameObject _questDescrContainer;
    private GameObject questDescrContainer
    {
        get
        {
            return _questDescrContainer ?? (_questDescrContainer = transform.Find("QuestContainer").gameObject);
        }
    }

    private Transform _TournamentContainer;
    private Transform TournamentContainer
    {
        get
        {
            if (_TournamentContainer == null)
            {
                _TournamentContainer = transform.Find("TournamentContainer");
            }
            return _TournamentContainer;
        }
    }

    private UILabel _BottomDescr_TF;
    private UILabel BottomDescr_TF
    {
        get
        {
            if (_BottomDescr_TF == null)
            {
                _BottomDescr_TF = transform.Find("BottomDescr_TF").GetComponent<UILabel>();
            }
            return _BottomDescr_TF;
        }
    }

    private void Start()
    {
        ButtonEventListener.AddFunctionToButton(CloseButton.gameObject, OnCloseButtonClick);
    }

    public static void ShowTournamentHelpWindow(TournamentData tournament)
    {
        // Init runs after the window is shown, on the shared instance.
        WindowManager.ShowWindow(TournamentHelpWindow.NAME);
        instance.Init(tournament);
    }

    private void Init(TournamentData tournament)
    {
        Title_TF.text = tournament.GetName();
        Descr_TF.text = tournament.GetDates();

        // Exactly one description block is active: the quest type shows the quest block, and every
        // other type shows the PvP one.
        questDescrContainer.SetActive(tournament.tournament_type == JalviRo.TournamentType.QUEST);
        pvpDescrContainer.SetActive(!(tournament.tournament_type == JalviRo.TournamentType.QUEST));
        BottomDescr_TF.text = Localization.instance.Get("#tournament_help_bottom_descr");

        CreateTournamentElement(tournament.id);
    }

    private void OnCloseButtonClick() {
        RemoveTournamentElement();
        WindowManager.HideWindow(TournamentHelpWindow.NAME, animation: true);
    }

    private void CreateTournamentElement(int tournament_id)
    {
        // The prefab path is built from the id, so tournament 7 loads
        // Prefabs/TournamentHelpElements/Tournament_Help_7 from Resources.
        string prefabPath = PREFABS_RESOURCES_FLODER + PREFAB_PREFIX + tournament_id;

        UnityEngine.Object prefab = Resources.Load(prefabPath);
        GameObject elementObj = (GameObject)(UnityEngine.Object.Instantiate(prefab));
        // Setting parent keeps the world position, so the local position is zeroed explicitly to
        // put the element at the container's origin.
        elementObj.transform.parent = TournamentContainer;
        elementObj.transform.localPosition = Vector3.zero;
    }

    private void RemoveTournamentElement()
    {
        // Iterates from the last child down. Destroy takes effect at the end of the frame, so the
        // children stay in place while the loop runs.
        for (int i = TournamentContainer.childCount - 1; i > -1; --i)
        {
            Destroy(TournamentContainer.GetChild(i).gameObject);
        }
    }
}
