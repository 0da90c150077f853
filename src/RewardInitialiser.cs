/*
 * Shows one LevelReward as a sprite with its quantity and can toggle a selection sprite. After
 * initListener, a click passes this GameObject to the stored callback.
 */
using UnityEngine;

public class RewardInitialiser : MonoBehaviourExt {
	public UISprite rewardImage;
	public UILabel rewardConuter;
	public UISprite selection;
	public LevelReward reward;
	public Common.GameObjectDelegate callback;


	public void initReward (LevelReward reward){
		this.reward = reward;
		rewardConuter.text = reward.quantity.ToString();
		rewardImage.spriteName = reward.GetSpriteByType ();
	}

	public void setSelected(bool status){
		// The selection sprite is optional; without one, selection changes are ignored.
		if (selection != null) {
			selection.enabled = status;
		}
	}

    public void initListener(Common.GameObjectDelegate onClickedCallback)
    {
        callback = onClickedCallback;
        ButtonEventListener.AddFunctionToButton(this.gameObject, rewardSelected);
    }

    public void rewardSelected()
    {
        callback.Invoke(this.gameObject);
    }
}
