/*
 * Shared enums, interfaces and callback delegates for an HTTP layer: request methods, protocols,
 * authentication kinds, form encodings, log levels and statistics flags. The progress, redirect
 * and finish callbacks each receive as their first argument the HTTPRequest they report on.
 */
using System;

namespace Extensions_5_0
{
	public enum HTTPMethods : byte
	{
		Get = 0,
		Head = 1,
		Post = 2,
		Put = 3,
		Delete = 4,
		Patch = 5
	}

	public enum SupportedProtocols
	{
		Unknown = 0,
		HTTP = 1
	}

	public interface IProtocol
	{
		bool IsClosed { get; }
		void HandleEvents();
	}

	public delegate bool OnBeforeRedirectionDelegate(HTTPRequest originalRequest, HTTPResponse response, Uri redirectUri);
	/// <summary>
	/// Download progress uses int counts, while upload progress uses long counts.
	/// </summary>
	public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, int downloaded, int downloadLength);
	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
	public delegate void OnUploadProgressDelegate(HTTPRequest originalRequest, long uploaded, long uploadLength);
}

namespace Extensions_5_0.Authentication
{
	public enum AuthenticationTypes
	{
		Unknown = 0,
		Basic = 1,
		Digest = 2
	}
}

namespace Extensions_5_0.Extensions
{
	public interface IHeartbeat
	{
		void OnHeartbeatUpdate(TimeSpan dif);
	}
}

namespace Extensions_5_0.Forms
{
	public enum HTTPFormUsage
	{
		Automatic = 0,
		UrlEncoded = 1,
		Multipart = 2
	}
}

namespace Extensions_5_0.Logger
{
	public enum Loglevels
	{
		All = 0,
		Information = 1,
		Warning = 2,
		Error = 3,
		Exception = 4,
		None = 5
	}
}

namespace Extensions_5_0.Statistics
{
	/// <summary>
	/// All is 255, which sets every bit of the byte, so it includes Connections, Cache and Cookies.
	/// </summary>
	[Flags]
	public enum StatisticsQueryFlags : byte
	{
		Connections = 1,
		Cache = 2,
		Cookies = 4,
		All = 255
	}
}
