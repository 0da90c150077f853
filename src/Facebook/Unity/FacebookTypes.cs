/*
 * Callback delegates, request and dialog enums, and result interfaces for a Facebook SDK wrapper.
 * Every result type extends IResult, which carries the error text, the cancel flag, the raw text
 * and the parsed dictionary. Each subtype adds the fields of one kind of call. FacebookDelegate<T>
 * is constrained to IResult, so a callback always receives one of these results. The mobile and
 * Android interfaces add app invites, deferred app links and static Java calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result) where T : IResult;
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void InitDelegate();

	public enum HttpMethod
	{
		GET = 0,
		POST = 1,
		DELETE = 2
	}

	public enum OGActionType
	{
		SEND = 0,
		ASKFOR = 1,
		TURN = 2
	}

	public enum ShareDialogMode
	{
		AUTOMATIC = 0,
		NATIVE = 1,
		WEB = 2,
		FEED = 3
	}

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	/// <summary>
	/// Internal results carry a callback id on top of the public result fields.
	/// </summary>
	internal interface IInternalResult : IResult
	{
		string CallbackId { get; }
	}

	public interface IAppLinkResult : IResult
	{
		string Url { get; }
		string TargetUrl { get; }
		string Ref { get; }
		IDictionary<string, object> Extras { get; }
	}

	public interface IAppRequestResult : IResult
	{
		string RequestID { get; }
		IEnumerable<string> To { get; }
	}

	public interface IGraphResult : IResult
	{
		IList<object> ResultList { get; }
		Texture2D Texture { get; }
	}

	public interface IGroupCreateResult : IResult
	{
		string GroupId { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IShareResult : IResult
	{
		string PostId { get; }
	}
}

namespace Facebook.Unity.Mobile
{
	internal interface IMobileFacebook : IFacebook
	{
		ShareDialogMode ShareDialogMode { get; set; }
		void AppInvite(Uri appLinkUrl, Uri previewImageUrl, FacebookDelegate<IAppInviteResult> callback);
		void FetchDeferredAppLink(FacebookDelegate<IAppLinkResult> callback);
	}

	internal interface IMobileFacebookCallbackHandler : IFacebookCallbackHandler
	{
		void OnAppInviteComplete(string message);
		void OnFetchDeferredAppLinkComplete(string message);
	}
}

namespace Facebook.Unity.Mobile.Android
{
	internal interface IAndroidJavaClass
	{
		T CallStatic<T>(string methodName);
		/// <summary>
		/// The generic overload returns a typed value and takes no arguments; this one takes any
		/// arguments and returns nothing.
		/// </summary>
		void CallStatic(string methodName, params object[] args);
	}
}
