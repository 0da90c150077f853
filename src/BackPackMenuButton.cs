/*
 * Switches a backpack menu button between an available look (full-colour icon, caption shown, lock
 * hidden) and a locked look (icon dimmed to grey, caption hidden, lock shown). The parts are found
 * by child name on first use, and isLocked always holds the opposite of the last state applied.
 */
using UnityEngine;


public class BackPackMenuButton : MonoBehaviour {
	UISprite _button_icon;
	UISprite button_icon { get {
			if(_button_icon == null)
			{
				_button_icon = transform.Find("button_icon").GetComponent<UISprite>();
			}
			return _button_icon;
		}
	}


	GameObject _ButtonText_TF;
	GameObject ButtonText_TF { get {
			if(_ButtonText_TF == null)
			{
				_ButtonText_TF = transform.Find("ButtonText_TF").gameObject;
			}
			return _ButtonText_TF;
		}
	}
	
	GameObject _lock_icon;
	GameObject lock_icon { get {
			if(_lock_icon == null)
			{
				_lock_icon = transform.Find("lock_icon").gameObject;
			}
			return _lock_icon;
		}
	}

    public bool isLocked;

	public void setBackPackButtonState(bool isOn) {
		button_icon.color = isOn ? Color.white : new Color(0.5f, 0.5f, 0.5f);
		ButtonText_TF.SetActive(isOn);
		lock_icon.SetActive(!isOn);
        isLocked = !isOn;
	}
}
