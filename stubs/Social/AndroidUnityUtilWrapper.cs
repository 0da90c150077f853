// Stand-in for the Android install-source helper: the app is not installed from a store here, so
// the answer is false and the game's own check decides.

public static class AndroidUnityUtilWrapper
{
    public static bool InstalledFromRightLocation() { return false; }
}
