/*
 * Shares images to Facebook and Twitter. The Facebook path initialises and logs in only when
 * needed, then captures the screen at the end of a frame and hands the texture to
 * OnFacebookPictureReady. The Twitter path initialises and logs in, loads a bundled picture from
 * Resources, and uploads it. After a successful upload it posts a tweet with the media id, all
 * inside a SocialBlink flash. A helper GameObject created on demand hosts the coroutines.
 */
using UnityEngine;
using System.Collections;
using HOSocialHelper;


public class ShareHelper : MonoBehaviour
{
#region Singleton

    private static ShareHelper _instance;

    /// <summary>
    /// The first access creates a new GameObject carrying this component. It is not marked
    /// DontDestroyOnLoad here, so after a scene change the next access creates another.
    /// </summary>
    private static ShareHelper instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject sh = new GameObject("ShareHelper");
                _instance = sh.AddComponent<ShareHelper>();
            }
            return _instance;
        }
    }

#endregion

#region Comfort methods

    /// <summary>
    /// The steps are nested callbacks: initialise, then log in, then capture. Each step is skipped
    /// when the Facebook SDK already reports it as done.
    /// </summary>
    public static void SendFbScreenshot()
    {
        Common.VoidDelegate onInit = delegate()
        {
            Common.VoidDelegate onLogin = delegate()
            {
                StartUploadCoroutine(OnFacebookPictureReady);
            };

            if (!Facebook.Unity.FB.IsLoggedIn)
                LoginHelper.TryLogin(onLogin);
            else
                onLogin();
        };

        if (!Facebook.Unity.FB.IsInitialized)
            LoginHelper.TryInit(onInit, LoginHelper.LoginUtils.LoginType.Facebook);
        else
            onInit();
    }



    public static void SendTwitterScreenshot()
    {

        LoginHelper.TryInit(null, LoginHelper.LoginUtils.LoginType.Twitter);

        Common.VoidDelegate onLogin = delegate ()
        {
            // The `as` cast yields null if the resource is missing or is not a Texture2D.
            Texture2D picture = Resources.Load("twitter_share_pic") as Texture2D;
            OnTwitterPictureReady(picture);

        };

        LoginHelper.TryLogin(onLogin, null, true, LoginHelper.LoginUtils.LoginType.Twitter);

    }

#endregion

#region Implementation

    private delegate void OnTextureDelegate(Texture2D texture);


    /// <summary>
    /// The wrapper takes a completion callback but is invoked at once with null, so only
    /// textureDelegate runs when the texture is ready.
    /// </summary>
    private static void StartUploadCoroutine(OnTextureDelegate textureDelegate)
    {		
        Common.DelegatedDelegate original = delegate(Common.VoidDelegate del) 
        {
            OnTextureDelegate onReady = delegate(Texture2D texture) 
            {
                textureDelegate(texture);
                if(del != null) del();
            };

            instance.StartCoroutine(UploadImageCoroutine(onReady));
        };
		
        original(null);
    }

    /// <summary>
    /// Waiting for the end of the frame lets rendering finish before ReadPixels copies the whole
    /// screen into an RGB24 texture without mipmaps. Apply uploads the pixels.
    /// </summary>
    private static IEnumerator UploadImageCoroutine(OnTextureDelegate textureDelegate)
	{
		yield return new WaitForEndOfFrame();
		int width = Screen.width;
		int height = Screen.height;
		Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
		tex.ReadPixels( new Rect(0, 0, width, height), 0, 0);
		tex.Apply();

        textureDelegate.Invoke(tex);
	}


    private static void OnFacebookPictureReady(Texture2D picture)
    {

        byte[] imageBytes = picture.EncodeToJPG();
        string message = "Hello, world!";

        WWWForm form = new WWWForm();
        form.AddBinaryData("image", imageBytes, "InteractiveConsole.png");
        form.AddField("message", message);

        Common.VoidDelegate action = delegate() 
        {
        };

        Initializer.WaitForProcedure(0.1f, action);
    }

    private static IEnumerator TakeScreenshot()
    {
        yield return new WaitForEndOfFrame();
        
        int width = Screen.width;
        int height = Screen.height;
        Texture2D picture = new Texture2D(width, height, TextureFormat.RGB24, false);
        picture.ReadPixels( new Rect(0, 0, width, height), 0, 0);
        picture.Apply();
    }

	public static void OnOKPictureReady(Texture2D picture = null)
	{
	}


    private static void OnTwitterPictureReady(Texture2D picture)
    {
        string share_text = Localization.instance.Get("#twitter_share_text");
        // Example: if the text holds "use %code%" and the social id is 123, the result is "use
        // 123". Concatenating with string.Empty turns the id into a string.
        share_text = share_text.Replace("%code%", string.Empty +
            JalviRo.GetSocialIdFromPlayerPrefs());

        Common.VoidDelegate actions = delegate () 
        {
            // The tweet is posted only after the upload succeeds, and it carries the returned
            // media id.
            Twitter.UploadMediaCallback uploadCallback = delegate(bool success, string id)
            {
                if (success)
                {
					Twitter.API.PostTweet(share_text, 
                        delegate(bool twitted) 
                        {
                            if (twitted)
                            {
                            }                                 
                        }, id);
                }
			};
			Twitter.API.UploadMedia(picture, uploadCallback);
        };

        // Upload and posting start from the blink's completion callback, after the flash has
        // faded.
        SocialBlink.instance.ShowBlinkWithDelegate(actions);
    }
#endregion
}
