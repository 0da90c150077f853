using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wires a click on a button object to a function: the object gets a ButtonListener that holds the call.
/// </summary>
public class ButtonEventListener
{
	/// <summary>
	/// Sets the function called on a click of the button, replacing any earlier one.
	/// </summary>
	public static void AddFunctionToButton(GameObject button, Common.VoidDelegate function)
	{
		ButtonListener listener = button.GetComponent<ButtonListener>();
		if (listener == null)
		{
			listener = button.AddComponent<ButtonListener>();
		}
		listener.function = function;
	}

	public static void RemoveFunctionFromButton(GameObject button)
	{
		ButtonListener listener = button.GetComponent<ButtonListener>();
		if (listener != null)
		{
			listener.function = null;
		}
	}
}

/// <summary>
/// Turns a click on its object into the registered call. All buttons can be made not interactive at once,
/// except the exception buttons.
/// </summary>
public partial class ButtonListener : MonoBehaviour
{
	public Common.VoidDelegate function;
	public bool playSound;

	private bool clickEnabled = true;

	private static bool allButtonsInteractive = true;
	private static List<GameObject> exceptionButtons = new List<GameObject>();

	public static List<GameObject> ExceptionButtonsForDisable
	{
		get { return exceptionButtons; }
	}

	public static void SetAllButtonsInteractive(bool interactive)
	{
		allButtonsInteractive = interactive;
	}

	public static void AddExceptionButton(GameObject button)
	{
		if (!exceptionButtons.Contains(button))
		{
			exceptionButtons.Add(button);
		}
	}

	public static void AddExceptionButton(List<GameObject> buttons)
	{
		foreach (GameObject button in buttons)
		{
			AddExceptionButton(button);
		}
	}

	public void SetClickEnabled(bool enabled)
	{
		clickEnabled = enabled;
	}

	/// <summary>
	/// The engine calls this when the object is clicked.
	/// </summary>
	public void OnClick()
	{
		if (!enabled || !clickEnabled || (!allButtonsInteractive && !exceptionButtons.Contains(gameObject)))
		{
			return;
		}
		FakeClick();
	}

	/// <summary>
	/// Runs the registered call as a click would, without the interactivity checks.
	/// </summary>
	public void FakeClick()
	{
		if (function == null)
		{
			return;
		}
		if (playSound)
		{
			PlayClickSound();
		}
		function();
	}

	partial void PlayClickSound();
}
