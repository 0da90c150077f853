using UnityEngine;

public class WebPlatformSpriteChecker : MonoBehaviour {

	public WebBuildTypes showIn;
	public WebBuildTypes showIn2;
	public WebBuildTypes notShowIn;

	public bool NotShowInMobilePlatforms;
	public bool NotShowInWebPlatforms;
	public bool ShowInStandalone;

	/// <summary>
	/// Every time it is enabled, it turns the object off on a mobile platform when NotShowInMobilePlatforms is set. The
	/// other fields are not read here.
	/// </summary>
	void OnEnable()
	{
		gameObject.SetActive(!(NotShowInMobilePlatforms && Application.isMobilePlatform));
	}

}
