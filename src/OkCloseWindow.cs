/*
 * Shows a window, counted in UserDataStorage, that its wired close button hides.
 */
using UnityEngine;

public class OkCloseWindow : WindowScriptCore<OkCloseWindow>
{
	public GameObject CloseButton;
	private void Start()
	{
		ButtonEventListener.AddFunctionToButton(CloseButton, new Common.VoidDelegate(OnCloseButton));
	}

	private void OnCloseButton()
	{
		WindowManager.HideWindow(NAME);
	}
	
	public static void showCloseWindow()
	{
		// Counts 0 to 3 pass, so the window shows at most four times.
		if (UserDataStorage.ok_close_shown_times > 3)
			return;
		UserDataStorage.ok_close_shown_times++;
		WindowManager.ShowWindow(NAME);
	}
}
