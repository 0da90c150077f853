/*
 * Checks three framework pieces against a running test engine, with each test setting up its own
 * game state first. The first attaches a click handler to a bare object and gates it with the
 * global interactive switch. The second reads a tutorial from an XML table and drives it with
 * built-in and custom triggers. The third saves an offline profile and reloads it from the same
 * data folder.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The game's framework pieces: click wiring, tutorial triggers, the offline profile.
public class FrameworkTests
{
	[Fact]
	public void ClickReachesRegisteredHandlerOnceUntilRemoved()
	{
		TestGame.InitEngine();
		GameObject button = new GameObject("button");
		int clicks = 0;
		// Attaching a handler adds the ButtonListener that the next line fetches.
		ButtonEventListener.AddFunctionToButton(button, () => clicks++);
		ButtonListener listener = button.GetComponent<ButtonListener>();

		listener.OnClick();
		Assert.Equal(1, clicks);

		// With every button switched off, the click is ignored and the count stays at 1.
		ButtonListener.SetAllButtonsInteractive(false);
		listener.OnClick();
		Assert.Equal(1, clicks);
		// An exception button still fires while the others are off, raising the count to 2; the
		// switch is turned back on before the assert.
		ButtonListener.AddExceptionButton(button);
		listener.OnClick();
		ButtonListener.SetAllButtonsInteractive(true);
		Assert.Equal(2, clicks);

		// Once the handler is removed, a click leaves the count at 2.
		ButtonEventListener.RemoveFunctionFromButton(button);
		listener.OnClick();
		Assert.Equal(2, clicks);
	}

	[Fact]
	public void TutorialStartsOnTriggerStepsOnOkAndCustomTriggerThenNeverAgain()
	{
		TestGame.StartOffline();
		// Two rows for tutorial 50: step 1 starts on LEVEL_STARTED and advances on the OK button,
		// and step 2 advances on the custom trigger ITEM_5_USED.
		File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "XML")).FullName, "Tutorial.xml"),
			"<Table><Row><id>50</id><step>1</step><start_triggers>LEVEL_STARTED</start_triggers><step_triggers>OK_TUTORIAL_BUTTON_CLICKED</step_triggers></Row>" +
			"<Row><id>50</id><step>2</step><step_triggers>ITEM_5_USED</step_triggers></Row></Table>");
		new TutorialDataHelper(true);
		WindowScript window = new GameObject("TutorWindow").AddComponent<WindowScript>();
		// The steps hang under a window registered by this name, and each gets the
		// Anchor/Objects/OkButton path that the OK click below looks up.
		WindowManager.instance.windows["TutorWindow"] = window;
		List<TutorialElement> steps = new List<TutorialElement>();
		for (int step = 1; step <= 2; step++)
		{
			GameObject go = new GameObject("Step" + step);
			go.transform.parent = window.transform;
			go.SetActive(false);
			TutorialElement element = go.AddComponent<TutorialElement>();
			element.id = 50;
			element.step = step;
			steps.Add(element);
			Transform anchor = new GameObject("Anchor").transform, objects = new GameObject("Objects").transform;
			anchor.parent = go.transform;
			objects.parent = anchor;
			new GameObject("OkButton").transform.parent = objects;
		}

		TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.LEVEL_STARTED);
		Assert.True(TutorialListener.TutorialShown(50, 1));
		Assert.True(steps[0].gameObject.activeSelf);

		// Showing step 1 gave its OkButton a ButtonListener, and clicking it hides step 1 and
		// shows step 2.
		steps[0].transform.Find("Anchor/Objects/OkButton").GetComponent<ButtonListener>().OnClick();
		Assert.True(TutorialListener.TutorialShown(50, 2));
		Assert.False(steps[0].gameObject.activeSelf);

		Assert.True(TutorialListener.HasCustomTrigger("ITEM_5_USED"));
		// Firing the last step's trigger finishes tutorial 50 and records it as finished.
		TutorialListener.GetTrigger("ITEM_5_USED");
		Assert.False(TutorialListener.HasShownTutorials);
		Assert.True(UserDataStorage.FinishedTutorialsContains(50));
		// The finished tutorial is not shown again when its start trigger fires a second time.
		TutorialListener.GetTrigger(TutorialListener.TutorialTrigger.LEVEL_STARTED);
		Assert.False(TutorialListener.HasShownTutorials);
	}

	[Fact]
	public void OfflineProfileSavedIsLoadedOnNextStart()
	{
		TestGame.StartOffline();
		UserDataStorage.Gems = 321;
		UserDataStorage.AddFinishedTutorial(50);
		UserDataStorage.SaveCurrentUserData();
		// The data folder is kept so that the second start reads the profile just saved.
		string data = Application.persistentDataPath;

		TestGame.StartOffline(data: data);

		Assert.Equal(321, UserDataStorage.Gems);
		Assert.True(UserDataStorage.FinishedTutorialsContains(50));
		// The reloaded profile also holds an army of three.
		Assert.Equal(3, UserDataStorage.GetCurrentArmy().Count);
	}
}
