/*
 * Shows a scrollable list of trials. ShowTrialsWindow opens the window, passes the list to
 * TrialsController, scrolls the draggable panel to its start and sizes the drag collider to the
 * list's length. Showing the window also sets the fight state to single-player and keeps the map
 * visible, and Resize sets the header pieces and the fade from the world width.
 */
using System.Collections.Generic;
using Holoville.HOTween.Core;
using UnityEngine;
public class TrialsWindow : WindowScriptCore<TrialsWindow> {

	private BoxCollider _sliderCollider = null;
	private BoxCollider sliderCollider {
		get {
			if(_sliderCollider == null) {
				_sliderCollider = transform.Find("Anchor/Container/DragObject").GetComponent<BoxCollider>();
			}
			return _sliderCollider;
		}
	}

	private GameObject _closeButton = null;
	private GameObject closeButton {
		get {
			if(_closeButton == null) {
				_closeButton = transform.Find("RightAnchor/CloseButton").gameObject;
			}
			return _closeButton;
		}
	}

	private Transform _trialContainer = null;
	private Transform trialContainer {
		get {
			if(_trialContainer == null) {
				_trialContainer =  transform.Find ("Anchor/Container");
			}
			return _trialContainer;
		}
	}
	private Transform _trialContainerLabel = null;
	private Transform trialContainerLabel {
		get {
			if(_trialContainerLabel == null) {
				_trialContainerLabel =  transform.Find ("Anchor/Container/Label");
			}
			return _trialContainerLabel;
		}
	}
	private Transform _trialContainerblood = null;
	private Transform trialContainerblood {
		get {
			if(_trialContainerblood == null) {
				_trialContainerblood =  transform.Find ("Anchor/Container/blood");
			}
			return _trialContainerblood;
		}
	}

	private TrialsController _trialsController = null;
	private TrialsController trialsController {
		get {
			if(_trialsController == null) {
				_trialsController = trialContainer.Find ("Controller").GetComponent<TrialsController>();
			}
			return _trialsController;
		}
	}

	public Transform Fade;

	public void ShowTrialsWindow(List<TrialeData> trials) {
		WindowManager.ShowWindow (TrialsWindow.NAME, null, false, false, false);

		trialsController.InitTrials (trials);

		// Moves the panel to local y -30, then simulates a press and a release; it is typed as a
		// tween callback but called at once.
		TweenDelegate.TweenCallback action  = () => {
			trialContainer.GetComponent<UIDraggablePanel>().MoveToLocalPosition(new Vector3(trialContainer.localPosition.x, -30, trialContainer.localPosition.z));
			trialContainer.GetComponent<UIDraggablePanel>().Press(true);
			trialContainer.GetComponent<UIDraggablePanel>().Press(false);
		};
		action();
		// The collider height grows with the number of trials: the count times the gap, plus the
		// top gap, plus the collider's local x offset.
		sliderCollider.size = new Vector3 (sliderCollider.size.x, trials.Count * TrialsController.CONTAINER_TRIALS_GAP + TrialsController.CONTAINER_TRIALS_TOP_GAP + sliderCollider.transform.localPosition.x, sliderCollider.size.z);

		// Centering at minus half the height, less the same offset and 15 more, makes the collider
		// extend downward from the top of the list.
		sliderCollider.center = new Vector3(sliderCollider.center.x, -sliderCollider.size.y / 2 - sliderCollider.transform.localPosition.x - 15f, sliderCollider.center.z);

	}

	/// <summary>
	/// On Android, releasing Escape while HasShownTutorials is false registers the close handler as
	/// WindowManager's back action.
	/// </summary>
	void Update () {
		if(Application.platform == RuntimePlatform.Android && Input.GetKeyUp(KeyCode.Escape) && !TutorialListener.HasShownTutorials) {
			WindowManager.addDelegateToBackAction(OnCloseButtonClicked);
		}
	}
	
	void Start () {
	
		ButtonEventListener.AddFunctionToButton (closeButton, OnCloseButtonClicked);
	}

	public override void Resize ()
	{
		base.Resize ();
		// The label and the blood sprite are placed 75 and 110 units left of half the world width,
		// and the fade is made 65 units wider than the world, so all three follow the width on
		// each resize.
		trialContainerLabel.localPosition = new Vector3 (Initializer.instance.GetWorldWidth () / 2 - 75, trialContainerLabel.localPosition.y, trialContainerLabel.localPosition.z);

		trialContainerblood.localPosition = new Vector3 (Initializer.instance.GetWorldWidth () / 2 - 110, trialContainerblood.localPosition.y, trialContainerblood.localPosition.z);

		Fade.localScale = new Vector3 ((Initializer.instance.GetWorldWidth () + 65), Fade.localScale.y, Fade.localScale.z);
	}

	public override void Show() {
		// The fight mode flags are set before base.Show; afterwards the map is shown if it is not
		// already, and the team panel is hidden if it is open.
		TeamPanelWindow.instance.currentFightState = TeamPanelWindow.FightState.SINGLEPLAYER;
		FieldController.isMultiplayer = false;
		FieldController.isPvE = false;
		base.Show();
		if (!MapWindow.IsInstantiatedAndShown()) {
			MapWindow.instance.Show();
		}
		if (TeamPanelWindow.IsInstantiatedAndShown()) {
			WindowManager.HideWindow(TeamPanelWindow.NAME);
		}
	}

	private void OnCloseButtonClicked() {
		WindowManager.HideWindow (TrialsWindow.NAME);
	}
}
