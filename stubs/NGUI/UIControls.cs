// Stand-in for NGUI's controls (UIImageButton, UIInput, UISlider, UICheckbox, UILocalize): they keep their sprites, enabled state, text, value and key; UIInput takes typed text and sends its messages; UISlider sends its changes.
using System;
using UnityEngine;

public class UIImageButton : MonoBehaviour
{
	public UISprite target;
	public string normalSprite, hoverSprite, pressedSprite, disabledSprite;
	bool mEnabled = true;

	public bool isEnabled
	{
		get { return mEnabled; }
		set { mEnabled = value; UpdateImage(); }
	}

	void Awake()
	{
		if (target == null)
			target = GetComponentInChildren<UISprite>();
	}

	/// <summary>Shows the normal sprite, or the disabled one when the button is off.</summary>
	public void UpdateImage()
	{
		if (target == null)
			return;
		target.spriteName = mEnabled ? normalSprite : disabledSprite;
		target.MakePixelPerfect();
	}

	public void OnPress(bool pressed)
	{
		if (!mEnabled || target == null)
			return;
		if (pressed)
		{
			target.spriteName = pressedSprite;
			target.MakePixelPerfect();
		}
		else
			UpdateImage();
	}
}

public class UIInput : MonoBehaviour
{
	public delegate char Validator(string currentText, char nextChar);

	public UILabel label;
	public GameObject selectOnTab, eventReceiver;
	public string functionName = "OnSubmit", onInputChangedFunction, defaultText = "", caratChar = "|";
	public bool useLabelTextAtStart;
	public Validator validator;
	public Action<bool> onSelectedFuncton;
	string mText = "";

	/// <summary>The typed text; the label shows it, or defaultText while it is empty.</summary>
	public string text
	{
		get { return mText; }
		set
		{
			mText = value ?? "";
			if (label != null)
				label.text = mText == "" ? defaultText : mText;
		}
	}

	/// <summary>Selected (a tap on it), an input showing its prompt (defaultText) is emptied for typing, as NGUI's is
	/// unless useLabelTextAtStart.</summary>
	public bool selected
	{
		set
		{
			if (value && !useLabelTextAtStart && mText == defaultText)
				text = "";
			onSelectedFuncton?.Invoke(value);
		}
	}

	/// <summary>Typed characters, as NGUI's camera hands them on: each passes the validator ('\b' deletes one) and a
	/// change sends onInputChangedFunction; Enter sends functionName with the text; both go to eventReceiver (or this object).</summary>
	public void OnInput(string input)
	{
		foreach (char c in input)
		{
			if (c == '\n' || c == '\r')
			{
				Send(eventReceiver != null ? eventReceiver : gameObject, functionName, mText);
				return;
			}
			string was = mText;
			char ch = c == '\b' || validator == null ? c : validator(mText, c);
			if (ch == '\b')
				text = mText.Length > 0 ? mText.Substring(0, mText.Length - 1) : mText;
			else if (ch != 0)
				text = mText + ch;
			if (mText != was)
				Send(eventReceiver != null ? eventReceiver : gameObject, onInputChangedFunction, mText);
		}
	}

	// As NGUI's receiver.SendMessage(function, value, DontRequireReceiver) (the slider sends its changes the same way).
	internal static void Send(GameObject receiver, string function, object value)
	{
		if (string.IsNullOrEmpty(function))
			return;
		foreach (MonoBehaviour mb in receiver.GetComponents<MonoBehaviour>())
		{
			System.Reflection.MethodInfo m = EngineHost.FindMethod(mb.GetType(), function, -1);
			if (m != null)
				EngineHost.Send(mb, function, m.GetParameters().Length == 1 ? new object[] { value } : new object[0]);
		}
	}
}

public class UISlider : MonoBehaviour
{
	public Transform foreground;
	public Vector2 fullSize;
	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";
	float mValue = 1f;

	/// <summary>The value, from 0 to 1; a change sends functionName (with the value) to eventReceiver.</summary>
	public float sliderValue
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == mValue)
				return;
			mValue = v;
			if (eventReceiver != null)
				UIInput.Send(eventReceiver, functionName, mValue);
		}
	}
}

public class UICheckbox : MonoBehaviour
{
	public bool isChecked;
}

public class UILocalize : MonoBehaviour
{
	public string key;
}
