using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// One contract icon in the battle window's corner: shown with the icon of its contract type,
/// hidden for NONE.
/// </summary>
public class ContractIndicator : MonoBehaviour
{
	private UISprite _icon;
	UISprite Icon { get { return _icon ?? (_icon = transform.Find("Icon").GetComponent<UISprite>()); } }

	public ContractHandler.ContractTypes type = ContractHandler.ContractTypes.NONE;

	public void initContract(ContractHandler.ContractTypes contractType)
	{
		type = contractType;
		gameObject.SetActive(contractType != ContractHandler.ContractTypes.NONE);
		if (contractType == ContractHandler.ContractTypes.NONE)
			return;
		Icon.spriteName = "contract_" + contractType.ToString().ToLower();
		Icon.alpha = 0f;
		transform.localScale = Vector3.one * 1.5f;
		HOTween.To(Icon, 0.3f, new TweenParms().Prop("alpha", 1));
		HOTween.To(transform, 0.3f, new TweenParms().Prop("localScale", Vector3.one));
	}

	public void finishTweenActivation()
	{
		HOTween.Complete(Icon);
		HOTween.Complete(transform);
	}

	public void setHided()
	{
		finishTweenActivation();
		gameObject.SetActive(false);
	}
}
