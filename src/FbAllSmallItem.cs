/// <summary>
/// Exposes a name label and a user picture sprite as public fields.
/// </summary>
public class FbAllSmallItem : MonoBehaviourExt
{
	public UILabel Name;
	public UISprite UserSprite;
}
