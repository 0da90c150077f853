/*
 * Sets a castle button's icon sprite and caption, resizing the icon so it keeps its current
 * height.
 */
using UnityEngine;

public class CastleButtonController : MonoBehaviourExt
{
		private UILabel _ButtonText_TF;
		private UISprite _button_icon;
		
		private UILabel ButtonText_TF
		{
			get
			{
				if (_ButtonText_TF == null)
				{
					_ButtonText_TF = transform.Find("ButtonText_TF").GetComponent<UILabel>();
				}
				return _ButtonText_TF;
			}
		}
		
		private UISprite button_icon
		{
			get
			{
				if (_button_icon == null)
				{
					_button_icon = transform.Find("button_icon").GetComponent<UISprite>();
				}
				return _button_icon;
			}
		}

		public void setButtonState (string spriteName,string ButtonName)
		{
				button_icon.spriteName = spriteName;
				// The height before the sprite change, used to undo the pixel-perfect size change.
				float currentHeight = button_icon.transform.localScale.y;
				button_icon.MakePixelPerfect ();
				float corrispondingHeight = button_icon.transform.localScale.y;
				// Width is scaled by the same ratio as height, so the new sprite keeps its own
				// aspect. If the old height was 80 and pixel-perfect gives 40 by 60, the result is
				// 120 by 80.
				float heightRatio = currentHeight / corrispondingHeight;
				button_icon.transform.localScale = new Vector3 (heightRatio * (button_icon.transform).transform.localScale.x, currentHeight, (button_icon.transform).transform.localScale.z);

				ButtonText_TF.text = ButtonName;
		}
}
