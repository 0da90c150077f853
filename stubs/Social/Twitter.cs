// Stand-in for the social-sharing plug-in's Twitter API (namespace HOSocialHelper): nobody is signed
// in, so uploads and tweets end unsent.
using System;
using UnityEngine;

namespace HOSocialHelper
{
    public class Twitter
    {
        public delegate void UploadMediaCallback(bool success, string mediaId);

        public static readonly Twitter API = new Twitter();

        public void UploadMedia(Texture2D picture, UploadMediaCallback callback)
        {
            if (callback != null) callback(false, null);
        }

        public void PostTweet(string text, Action<bool> callback, string mediaId)
        {
            if (callback != null) callback(false);
        }
    }
}
