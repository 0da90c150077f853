/*
 * Runs the window shown for a found camp. ShowCampWindow stores the camp, fills the title and
 * description from localization and asks WindowManager to show the window. Show slides the top and
 * bottom fade strips in from 120 units beyond their resting places, fades the center panel in once
 * the strips arrive, and pulses the description at the same time. Hide plays these steps in
 * reverse and calls the base Hide only after the strips are gone. OnCampItemChosen closes the
 * window and destroys the stored camp.
 */
using UnityEngine;
using System.Xml.Serialization;
using Holoville.HOTween;
using Holoville.HOTween.Core.Easing;
using Holoville.HOTween.Core;

public class CampWindow : WindowScriptCore<CampWindow>
{
	/// <summary>
	/// Distance the strips move when hidden: the top strip goes up and the bottom strip down, so a
	/// top strip resting at y 300 is hidden at y 420.
	/// </summary>
	private const float FADE_Y_SHIFT = 120f;
	private const float TWEEN_FADE_TIME = 0.25f;
	private const float CENTER_PANEL_TWEEN_TIME = 0.25f;
	
	private UIPanel _CenterPanel;
	private UIPanel CenterPanel
	{
		get 
		{
			if (_CenterPanel == null)
			{
				_CenterPanel = transform.Find("CenterPanel").GetComponent<UIPanel>();
			}
			return _CenterPanel;
		}
	}	
	private UILabel _Title_TF;
	private UILabel Title_TF
	{
		get 
		{
			if (_Title_TF == null)
			{
				_Title_TF = CenterPanel.transform.Find("Title_TF").GetComponent<UILabel>();
			}
			return _Title_TF;
		}
	}
	
	/// <summary>
	/// Resting scale and position of the description, captured on the first read of Descr_TF;
	/// ShowCampWindow makes that read while setting the text, before TweenDescrString changes the
	/// transform.
	/// </summary>
	private Vector3 descrNormalScale;
	private Vector3 descrNormalPosition;
	private UILabel _Descr_TF;
	private UILabel Descr_TF
	{
		get 
		{
			if (_Descr_TF == null)
			{
				_Descr_TF = CenterPanel.transform.Find("Descr_TF").GetComponent<UILabel>();
				descrNormalScale = _Descr_TF.transform.localScale;
				descrNormalPosition = _Descr_TF.transform.localPosition;
			}
			return _Descr_TF;
		}
	}
			
	private Vector3 FadeTopNormalPos;
	private Transform _Fade_Top;
	private Transform Fade_Top
	{
		get
		{
			if (_Fade_Top == null)
			{
				_Fade_Top = transform.Find("Fade_Top");
				FadeTopNormalPos = _Fade_Top.transform.localPosition;
			}
			return _Fade_Top;
		}
	}
	
	private Vector3 FadeBottomNormalPos;
	private Transform _Fade_Bottom;
	private Transform Fade_Bottom
	{
		get
		{
			if (_Fade_Bottom == null)
			{
				_Fade_Bottom = transform.Find("Fade_Bottom");
				FadeBottomNormalPos = _Fade_Bottom.transform.localPosition;
			}
			return _Fade_Bottom;
		}
	}
		
	private CampItemButton _Button_1;
	private CampItemButton Button_1
	{
		get 
		{
			if (_Button_1 == null)
			{
				_Button_1 = CenterPanel.transform.Find("CampItemButton_1").GetComponent<CampItemButton>();
			}
			return _Button_1;
		}
	}
	
	private CampItemButton _Button_2;
	private CampItemButton Button_2
	{
		get 
		{
			if (_Button_2 == null)
			{
				_Button_2 = CenterPanel.transform.Find("CampItemButton_2").GetComponent<CampItemButton>();
			}
			return _Button_2;
		}
	}
		
	/// <summary>
	/// Camp waiting for the player's choice; it is cleared after use, so a repeated choice does
	/// nothing.
	/// </summary>
	private Camp foundCamp = null;
	
	public override void Show()
	{
		base.Show();
		
		//show center panel
		SetTopAndBottomFadesStartState(true);
		SetCenterPanelStartAlpha(true);
		
		// The panel fade starts only when the top strip finishes sliding, so the whole entrance
		// takes about 0.5 seconds.
		Common.VoidDelegate delegate2 = () => 
		{
			TweenCenterPanelAlpha(true, null);
		};
		TweenTopAndBottomFades(true, delegate2);
		
		TweenDescrString();
	}		
	
	public override void Hide()
	{
		//hide center panel
		SetTopAndBottomFadesStartState(false);
		SetCenterPanelStartAlpha(false);
		
		// The panel fades out first, then the strips slide away, and base.Hide runs last so the
		// window stays visible for the whole animation.
		Common.VoidDelegate delegate3 = ()=>
		{
			TweenTopAndBottomFades(false, base.Hide);
		};
		TweenCenterPanelAlpha(false, delegate3);			
	}	
	
	//init actions	
	public static void ShowCampWindow(Camp camp)
	{
		instance.foundCamp = camp;
	
		instance.Title_TF.text = Localization.instance.Get("#camp_window_title");
		instance.Descr_TF.text = Localization.instance.Get("#camp_window_descr");
		
		WindowManager.ShowWindow(NAME);
	}
	
	/// <summary>
	/// Does nothing when no camp is stored; otherwise it hides the window, destroys the camp and
	/// clears the reference.
	/// </summary>
	public static void OnCampItemChosen()
	{
		if (instance.foundCamp != null)
		{
			WindowManager.HideWindow(NAME);
			FieldCreator.instance.DestroyCamp(instance.foundCamp);
			instance.foundCamp = null;	
		}
	}
	
	//actions
	private void SetTopAndBottomFadesStartState(bool to_show)
	{
		Vector3 topNormalPos = FadeTopNormalPos;
		Vector3 bottomNormalPos = FadeBottomNormalPos;
		
		Vector3 topHiddenPos = FadeTopNormalPos + new Vector3(0f, FADE_Y_SHIFT, 0f);
		Vector3 bottomHiddenPos = FadeBottomNormalPos + new Vector3(0f, -FADE_Y_SHIFT, 0f);
		
		Vector3 topStartPos;
		Vector3 bottomStartPos;
		
		if (to_show)
		{
			topStartPos = topHiddenPos;
			bottomStartPos = bottomHiddenPos;
		}
		else
		{
			topStartPos = topNormalPos;
			bottomStartPos = bottomNormalPos;
		}
		
		Fade_Top.transform.localPosition = topStartPos;
		Fade_Bottom.transform.localPosition = bottomStartPos;
	}
	
	private void TweenDescrString()
	{
		// Stops any unfinished tween on the label so that a repeated Show does not stack a second
		// pulse on the first.
		HOTween.Kill(Descr_TF.transform);
		
		Descr_TF.transform.localScale = new Vector3(1f, 1f, 1f);
		Descr_TF.transform.localPosition = new Vector3(0f, 130f, Descr_TF.transform.position.z);
		
		TweenDelegate.TweenCallback tween_complete = () => 
		{
			Descr_TF.transform.localScale = descrNormalScale;
			Descr_TF.transform.localPosition = descrNormalPosition;
		};
				
		TweenDelegate.TweenCallback show_descr = () => 
		{
			HOTween.To(Descr_TF.transform, TWEEN_FADE_TIME, 
			new TweenParms().
				Prop("localScale", descrNormalScale).
				Prop("localPosition", descrNormalPosition).
				OnComplete(tween_complete).
				Ease(EaseType.EaseInCubic).
				Delay(TWEEN_FADE_TIME/2));
		};
				
		// Starting from scale 1 at (0, 130), the label grows to 1.5 times its resting scale over
		// 0.5 seconds. After a 0.125 second delay it returns to its resting scale and position
		// over 0.25 seconds, and the completion callback snaps both values exactly.
		HOTween.To(Descr_TF.transform, TWEEN_FADE_TIME*2, 
		new TweenParms().
			Prop("localScale", descrNormalScale * 1.5f).
			OnComplete(show_descr).
			Ease(EaseType.EaseOutCubic));
	}	
	
	private void TweenTopAndBottomFades(bool to_show, Common.VoidDelegate OnComplete)
	{
		Vector3 topNormalPos = FadeTopNormalPos;
		Vector3 bottomNormalPos = FadeBottomNormalPos;
		
		Vector3 topHiddenPos = FadeTopNormalPos + new Vector3(0f, FADE_Y_SHIFT, 0f);
		Vector3 bottomHiddenPos = FadeBottomNormalPos + new Vector3(0f, -FADE_Y_SHIFT, 0f);
		
		Vector3 topTweenPos;
		Vector3 bottomTweenPos;
		
		TweenDelegate.TweenCallback delegate1 = ()=>
		{
			if (OnComplete != null)
			{
				OnComplete();
			}
		};
		
		if (to_show)
		{
			topTweenPos = topNormalPos;
			bottomTweenPos = bottomNormalPos;
		}
		else
		{
			topTweenPos = topHiddenPos;
			bottomTweenPos = bottomHiddenPos;
		}
			
		// Only the top tween carries the callback; both tweens have the same duration, so they end
		// together.
		HOTween.To(Fade_Top.transform, TWEEN_FADE_TIME,
		new TweenParms().
			Prop("localPosition", topTweenPos).
			OnComplete(delegate1));
			
		HOTween.To(Fade_Bottom.transform, TWEEN_FADE_TIME,
		new TweenParms().
			Prop("localPosition", bottomTweenPos));
	}
	
	private void SetCenterPanelStartAlpha(bool to_show)
	{
		float alpha = to_show ? 0 : 1;
		CenterPanel.alpha = alpha;
	}
	
	private void TweenCenterPanelAlpha(bool to_show, Common.VoidDelegate OnComplete)
	{
		float alpha = to_show ? 1 : 0;
		
		TweenDelegate.TweenCallback delegate1 = ()=>
		{
			if (OnComplete != null)
			{
				OnComplete();
			}
		};
		
		HOTween.To(CenterPanel, CENTER_PANEL_TWEEN_TIME,
		new TweenParms().
			Prop("alpha", alpha).
			OnComplete(delegate1));		
	}
}
