/*
 * One rival slot in the PvP window: a button that selects the rival, a highlight, and either a
 * portrait with a level label or a question mark. InitRivalInfo stores the rival id and binds the
 * button, so it must run before clicks do anything useful. SetMonsterState switches between the
 * known and unknown look, and initEnemie fills the portrait and label.
 */
using UnityEngine;

public class RivalInfo : MonoBehaviourExt
{
	private int rivalId;
	
	#region components
    private GameObject _rivalButton;
    private GameObject rivalButton
    {
        get {
            if (_rivalButton == null){
				_rivalButton = transform.Find("Button").gameObject;
			}
            return _rivalButton;
        }
    }

    private UILabel _rivralsaFen;
    private UILabel rivralsaFen
    {
        get {
            if (_rivralsaFen == null){
				_rivralsaFen = transform.Find("XPContainer/Level_TF").GetComponent<UILabel>();
			}
            return _rivralsaFen;
        }
    }

    private UISprite _rivalHighlight;
    private UISprite rivalHighlight
    {
        get {
            if (_rivalHighlight == null){
				_rivalHighlight = transform.Find("Highlight").GetComponent<UISprite>();
			}
            return _rivalHighlight;
        }
    }

    private UISprite _rivalImage;
    private UISprite rivalImage
    {
        get {
            if (_rivalImage == null){
				_rivalImage = transform.Find("PlayerIcon").GetComponent<UISprite>();
			}
            return _rivalImage;
        }
    }

    private UILabel _rivalQuestionMark;
    private UILabel rivalQuestionMark
    {
        get {
            if (_rivalQuestionMark == null){
				_rivalQuestionMark = transform.Find("Question_Label").GetComponent<UILabel>();
			}
            return _rivalQuestionMark;
        }
    }

    private GameObject _rivralsaFensContainer;
    private GameObject rivralsaFensContainer
    {
        get {
            if (_rivralsaFensContainer == null){
				_rivralsaFensContainer = transform.Find("XPContainer").gameObject;
			}
            return _rivralsaFensContainer;
        }
    }

	#endregion
	
	public void InitRivalInfo(int rivalNumber)
	{
		rivalId = rivalNumber;
		
		ButtonEventListener.AddFunctionToButton(rivalButton, new Common.VoidDelegate(OnBittonClick));
	}
	
	/// <summary>
	/// True shows the portrait and level container and hides the question mark; false does the
	/// opposite.
	/// </summary>
	public void SetMonsterState(bool monsterState){
		rivalQuestionMark.enabled = !monsterState;
		rivralsaFensContainer.SetActive(monsterState);
		rivalImage.enabled = monsterState;
	}
	
	/// <summary>
	/// Inits the enemie.
	/// </summary>
	/// <param name='imageSpriteName'>
	/// Image sprite name.
	/// </param>
	/// <param name='enemyLevelName'>
	/// Enemy level name.
	/// </param>
	public void initEnemie(string imageSpriteName, string enemyLevelName, int atlasNum){
		rivralsaFen.text = enemyLevelName;
		// The colour is reset to white and the atlas is set before the sprite name, so the name is
		// looked up in the right atlas before MakePixelPerfect sizes the sprite.
		rivalImage.color = Color.white;
		rivalImage.atlas = AtlasHandler.GetSmallMonsterAtlas( atlasNum );
		rivalImage.spriteName = imageSpriteName;
		rivalImage.MakePixelPerfect();
	}
	
	
	/// <summary>
	/// Hands the stored rival id to the PvP window so it becomes the current enemy.
	/// </summary>
	private void OnBittonClick(){
		WindowScriptCore<PvPWindow>.instance.SetCurrentEnemy(rivalId);
	}
	
	/// <summary>
	/// Switchs the state of the highlight showing.
	/// </summary>
	/// <param name='enableState'>
	/// Enable state.
	/// </param>
	public void switchHighlightState(bool enableState){
		rivalHighlight.enabled = enableState;
	}
}
