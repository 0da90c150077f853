/*
 * Shows a small timed offer row for either an action or a bundle. InitAction or InitBundle stores
 * the data and attaches the matching click handler, Update rewrites the time label every frame,
 * and RescaleToWidth stretches the row to a given width. Children are found either directly under
 * the root or under "Right", so the same script serves both layouts.
 */
using UnityEngine;

public class SmallActionElement : MonoBehaviourExt {
	private UISprite __frame;
	private UISprite __background;
	private GameObject __button;
	private UILabel __timeString;
	private Transform __right;
	private Transform __center;
	private Transform __backContainer;
	
	#region Properties
	/// <summary>
	/// Looks for Frame at the root first, then under Right; the background, button and time label
	/// use the same fallback.
	/// </summary>
	private UISprite _frame {
		get {
			if( __frame == null ) {
				Transform f = transform.Find( "Frame" );
				if( f == null ) {
					f = transform.Find( "Right/Frame" );
				}
				__frame = f.GetComponent<UISprite>();
			}
			return __frame;
		}
	}
	
	private UISprite _background {
		get {
			if( __background == null ) {
				Transform b = transform.Find( "Background" );
				if( b == null ) {
					b = transform.Find( "Right/Background" );
				}
				__background = b.GetComponent<UISprite>();
			}
			return __background;
		}
	}
	
	private GameObject _button {
		get {
			if( __button == null ) {
				Transform b = transform.Find( "Button" );
				if( b == null ) {
					b = transform.Find( "Right/Button" );
				}
				__button = b.gameObject;
			}
			return __button;
		}
	}
	
	private UILabel _timeString {
		get {
			if( __timeString == null ) {
				Transform t = transform.Find( "Time_TF" );
				if( t == null ) {
					t = transform.Find( "Right/Time_TF" );
				}
				__timeString = t.GetComponent<UILabel>();
			}
			return __timeString;
		}
	}
	
	private Transform _right {
		get {
			if( __right == null ) {
				__right = transform.Find( "Right" );
			}
			return __right;
		}
	}
	
	/// <summary>
	/// Center and BackContainer are optional; while they are missing, Find runs again on every
	/// access and returns null.
	/// </summary>
	private Transform _center {
		get {
			if( __center == null ) {
				__center = transform.Find( "Center" );
			}
			return __center;
		}
	}

	private Transform _backContainer {
		get {
			if( __backContainer == null ) {
				__backContainer = transform.Find( "BackContainer" );
			}
			return __backContainer;
		}
	}
	#endregion
	
	private ActionData _curAction;
	private BundleData _curBundle;
	
	#region Methods
	public void InitAction( ActionData action ) {
		_curAction = action;
		ButtonEventListener.AddFunctionToButton( _button, OnButtonClick );
		_button.SetActive( _curAction.HasButton );
		_timeString.text = _curAction.GetTimeString();
	}

	public void InitBundle( BundleData bundle ) {
		_curBundle = bundle;
		ButtonEventListener.AddFunctionToButton( _button, OnBundleButtonClick );
		_button.SetActive( true );
		_timeString.text = bundle.GetFormattedTimeString();
	}
	
	/// <summary>
	/// s is the old frame width over the new one, and BackContainer's x scale is divided by it. A
	/// frame going from 200 to 300 gives s of 2/3 and turns a BackContainer scale of 1 into 1.5.
	/// </summary>
	public void RescaleToWidth( float width ) {
		float s = _frame.transform.localScale.x / width;

		_frame.transform.localScale = new Vector3( width, _frame.transform.localScale.y, _frame.transform.localScale.z );
		// The background is 25 narrower than the frame, and Right sits 15 inside its right edge.
		_background.transform.localScale = new Vector3( width - 25, _background.transform.localScale.y, _background.transform.localScale.z );

		_right.localPosition = new Vector3( width - 15, _right.localPosition.y, _right.localPosition.z );
		if( _center != null ) {
			_center.localPosition = new Vector3( width / 2, _center.localPosition.y, _center.localPosition.z );
		}
		if( _backContainer != null ) {
			_backContainer.localScale = new Vector3( _backContainer.localScale.x / s, _backContainer.localScale.y, _backContainer.localScale.z );
		}
	}
	
	/// <summary>
	/// An action takes priority over a bundle when both have been set.
	/// </summary>
	private void Update() {
		if( _timeString != null ) {
			if( _curAction != null ) {
				_timeString.text = _curAction.GetTimeString();
			} else if( _curBundle != null ) {
				_timeString.text = _curBundle.GetFormattedTimeString();
			}
		}
	}
	
	private void OnButtonClick() {
		ChangeWindowHandler.SwitchToWindow( _curAction.MoveToWindow );
	}

	/// <summary>
	/// Switches windows under a fade: the action window is set depthed and the bundle window shows
	/// this bundle.
	/// </summary>
	private void OnBundleButtonClick() {
		Common.VoidDelegate action = () => {
			WindowScriptCore<ActionWindow>.instance.SetDepthed( true );
			WindowScriptCore<BundleWindow>.instance.ShowBundle( _curBundle);
		};
		WindowManager.instance.TweenWindowChangeFadeWithDelegate( action );
	}

	#endregion
}
