using UnityEngine;

public enum NLoadingState
{
    LOADING_DATA_FROM_SERVER = 5
}

/// <summary>
/// The loading screen under Initializer.LoadingRoot ("Loading", with its progress label and its
/// sign-in buttons). The start moves it through the loading states 0 to 5.
/// </summary>
public static class LoadingScreen
{
    const int STATES_COUNT = 6;

    public static bool isLoadingShown { get; private set; }

    static Transform Loading
    {
        get { return Initializer.LoadingRoot.transform.Find("Loading"); }
    }

    public static void ShowLoading(bool fromStart)
    {
        isLoadingShown = true;
        Loading.gameObject.SetActive(true);
        Loading.Find("Buttons").gameObject.SetActive(false);
        if (fromStart)
            SetLoadingState(0);
    }

    public static void ShowButtons()
    {
        Loading.Find("Buttons").gameObject.SetActive(true);
    }

    public static void StopShowLoading()
    {
        isLoadingShown = false;
        Loading.gameObject.SetActive(false);
    }

    public static void SetLoadingState(NLoadingState state)
    {
        SetLoadingState((int)state);
    }

    public static void SetLoadingState(int state)
    {
        Debug.Log("Loading state " + state);
        Loading.Find("Progress_TF").GetComponent<UILabel>().text = (100 * (state + 1) / STATES_COUNT) + "%";
    }
}
