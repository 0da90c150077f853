/*
 * Plays a chain of IntroStep objects. StartIntro gives each listed step this script as its parent,
 * hides it, then starts firstStep. A step ends after its time or on a click, flashes the fade
 * sprite, and starts its nextStep or calls FinishIntro. FinishIntro hides the intro window and
 * deactivates this object 0.1 s later.
 */
using UnityEngine;
using System.Collections.Generic;
using static Common;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class IntroScript : MonoBehaviourExt
{
	public UISprite fade;

	public IntroStep firstStep;
	/// <summary>
	/// Every step that will run, including firstStep and each nextStep, must be listed here,
	/// because InitStep is what sets its parentIntro.
	/// </summary>
	public List<IntroStep> steps;

	/// <summary>
	/// Makes repeated StartIntro or FinishIntro calls do nothing.
	/// </summary>
	private bool running = false;

	public void StartIntro()
	{
		if (running)
		{
			return;
		}
		running = true;
		if (fade != null)
		{
			fade.alpha = 0f;
		}

		foreach (IntroStep step in steps)
		{
			step.InitStep(this);
		}
		this.gameObject.SetActive(true);
		firstStep.StartStep();
	}

	public void FinishIntro()
	{
		if (!running)
		{
			return;
		}
		running = false;

		IntroWindow.HideIntro();
		VoidDelegate func = delegate ()
		{
			this.gameObject.SetActive(false);
		};
		Initializer.WaitForProcedure(0.1f, func);
	}

	/// <summary>
	/// Fades to opaque over 0.1 s, then back to clear over 0.1 s.
	/// </summary>
	public void TweenFade()
	{
		if (fade != null)
		{
			TweenDelegate.TweenCallback onComplete = delegate() {
				HOTween.To(fade, 0.1f, new TweenParms().Prop("alpha", 0));
			};
			HOTween.To(fade, 0.1f, new TweenParms().Prop("alpha", 1).OnComplete(onComplete));
		}
	}
}

public class IntroStep : MonoBehaviour
{
	public IntroStep nextStep;
	public float time;
	public bool clickStep;
	public List<IntroTweener> tweeners;

	private IntroScript parentIntro;

	public void StartStep()
	{
		this.gameObject.SetActive(true);
		if (!clickStep)
		{
			Initializer.WaitForProcedure(time, new VoidDelegate(OnFinished));
			// Starts the fade 0.1 s early so it peaks as the step switches: with time 3 the fade
			// starts at 2.9 and the step finishes at 3.0.
			Initializer.WaitForProcedure(time - 0.1f, new VoidDelegate(parentIntro.TweenFade));
		}
		else
		{
			if (GetComponent<BoxCollider>() == null)
			{
				gameObject.AddComponent<BoxCollider>();
				// A 2000 by 1000 collider catches a click anywhere on screen.
				GetComponent<BoxCollider>().size = new Vector3(2000f, 1000f, 1f);
			}
			if (GetComponent<ButtonListener>() == null)
			{
				gameObject.AddComponent<ButtonListener>();
			}

			VoidDelegate handleClick = delegate()
			{
				// Unregisters first, so only one click ends the step.
				ButtonEventListener.RemoveFunctionFromButton(this.gameObject);
				Initializer.WaitForProcedure(0.1f, new VoidDelegate(OnFinished));
				parentIntro.TweenFade();
			};

			ButtonEventListener.AddFunctionToButton(this.gameObject, handleClick);
		}
		foreach (IntroTweener tweener in tweeners)
		{
			tweener.StartTweens();
		}
	}

	public void InitStep(IntroScript parent)
	{
		parentIntro = parent;
		this.gameObject.SetActive(false);
	}

	private void OnFinished()
	{
		this.gameObject.SetActive(false);
		if (nextStep != null)
		{
			nextStep.StartStep();
		}
		else
		{
			parentIntro.FinishIntro();
		}
		
	}
}
