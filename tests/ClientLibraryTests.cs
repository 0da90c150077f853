/*
 * Starts an HttpListener on a loopback port and points the client transport and JalviRo.Ratings at
 * it, so each test sets the canned answer and status, fires one request and runs the engine until
 * the callback gets its result. Answer runs on the listener's thread and records what the client
 * sent: the decompressed body, the secure_string header and a running count. Dispose closes the
 * listener and resets the library's singletons and the engine, so the next test's constructor can
 * Init them again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using UnityEngine;
using Xunit;

// The client library's transport (JalviRo.GSRequest over the engine's WWW, JalviRo.Tools reading
// the envelope) driven by JalviRo.Ratings against a listener the test starts on loopback.
public class ClientLibraryTests : IDisposable
{
	readonly HttpListener listener = new HttpListener();
	readonly string url;
	string answer, requestBody, signature;
	/// <summary>
	/// status defaults to 200, and tests change it before the request; requests counts every
	/// request served, retries included.
	/// </summary>
	int status = 200, requests;

	public ClientLibraryTests()
	{
		int port = TestGame.FreePort();
		url = "http://127.0.0.1:" + port;
		listener.Prefixes.Add(url + "/");
		listener.Start();
		// Only one context is awaited at a time, and Answer awaits the next after replying, so
		// requests are answered one by one.
		listener.BeginGetContext(Answer, null);
		TestGame.InitClient(url + "/", "device-" + port);
		JalviRo.Ratings.Init(url);
	}

	void Answer(IAsyncResult ar)
	{
		HttpListenerContext c;
		// EndGetContext throws once Dispose has closed the listener; the callback then returns
		// without waiting for another request.
		try { c = listener.EndGetContext(ar); } catch (Exception) { return; }
		// The client sends its body gzip-compressed, so the body is decompressed before it is
		// stored; the asserts search the plain JSON.
		using (var gz = new GZipStream(c.Request.InputStream, CompressionMode.Decompress))
		using (var text = new StreamReader(gz))
			requestBody = text.ReadToEnd();
		// Kept for the MD5 signature check in AnswerReachesTheCallbackUnpacked.
		signature = c.Request.Headers["secure_string"];
		requests++;
		c.Response.StatusCode = status;
		byte[] bytes = Encoding.UTF8.GetBytes(answer);
		c.Response.OutputStream.Write(bytes, 0, bytes.Length);
		c.Response.Close();
		listener.BeginGetContext(Answer, null);
	}

	public void Dispose()
	{
		listener.Close();
		JalviRo.Ratings.Reset();
		JalviRo.ActionValidator.Reset();
		EngineHost.Reset();
	}

	/// <summary>
	/// Lambdas cannot capture out parameters, so the handler fills locals that are copied into
	/// players and counts once the run loop sees a result.
	/// </summary>
	JalviRo.GSErrorDescription AskWeeklyRating(out Dictionary<RatingTypeAndDuration, byte[]> players, out Dictionary<RatingTypeAndDuration, int> counts)
	{
		JalviRo.GSErrorDescription result = null;
		Dictionary<RatingTypeAndDuration, byte[]> p = null;
		Dictionary<RatingTypeAndDuration, int> n = null;
		JalviRo.Ratings.Instance.OnGetRating += (e, pl, cn) => { result = e; p = pl; n = cn; };
		JalviRo.Ratings.Instance.GetRatingTable(new List<RatingTypeAndDuration> { Weekly });
		TestGame.RunUntilAnswered(() => result != null);
		players = p;
		counts = n;
		return result;
	}

	static readonly RatingTypeAndDuration Weekly = new RatingTypeAndDuration(JalviRo.RatingType.PvP, JalviRo.RatingDurationType.Weekly);

	[Fact]
	public void AnswerReachesTheCallbackUnpacked()
	{
		// The answer wraps the players in Tools' base64 compressed form under the rating's key, so
		// the callback's bytes prove that the client unpacked them.
		string packed = JalviRo.Tools.DataToBase64CompressedData(Encoding.UTF8.GetBytes("[\"ann\",\"bob\"]"));
		answer = "{\"result\":{\"" + Weekly.GetString() + "\":{\"players\":\"" + packed + "\",\"count\":2}}}";

		JalviRo.GSErrorDescription e = AskWeeklyRating(out var players, out var counts);

		Assert.Equal(JalviRo.ErrorCodes.NoError, e.ErrorCode);
		Assert.Equal("[\"ann\",\"bob\"]", Encoding.UTF8.GetString(players[Weekly]));
		Assert.Equal(2, counts[Weekly]);
		Assert.Contains("\"type\":\"" + Weekly.GetString() + "\"", requestBody);
		// The header must equal the MD5 of the request body, the account id, the account's hidden
		// revision and the fixed literal, in that order.
		Assert.Equal(JalviRo.Tools.GetMD5(requestBody + LoginHelper.accountId + JalviRo.Account.Instance.HiddenRevision + "hache"), signature);
	}

	[Fact]
	public void ErrorAnswerReachesTheCallbackWithItsCode()
	{
		answer = "{\"error\":{\"code\":503,\"title\":\"Maintenance\",\"msg\":\"later\"}}";

		JalviRo.GSErrorDescription e = AskWeeklyRating(out var players, out _);

		Assert.Equal(JalviRo.ErrorCodes.ServerMaintenanceError, e.ErrorCode);
		// On an error the players dictionary comes back empty, not null.
		Assert.Empty(players);
	}

	[Fact]
	public void AnswerOutsideTheEnvelopeIsAnError()
	{
		answer = "<html>busy</html>";

		Assert.NotEqual(JalviRo.ErrorCodes.NoError, AskWeeklyRating(out _, out _).ErrorCode);
	}

	[Fact]
	public void FailedRequestIsTriedThreeTimesThenReachesTheCallback()
	{
		// A 500 with an empty body makes the client try again; the callback's message carries the
		// status, and the listener saw 3 requests.
		status = 500;
		answer = "";

		JalviRo.GSErrorDescription e = AskWeeklyRating(out _, out _);

		Assert.NotEqual(JalviRo.ErrorCodes.NoError, e.ErrorCode);
		Assert.Contains("500", e.Message);
		Assert.Equal(3, requests);
	}

	[Fact]
	public void TwoValidationsOfOneActionEachAnswerTheirOwnCaller()
	{
		answer = "{\"result\":{}}";
		JalviRo.ActionValidator.Init(url + "/gs_api/validate_action/");
		int first = 0, second = 0;
		JalviRo.ActionValidator.Instance.ValidateAction("Fuse", null, new Dictionary<string, object>(), (e, d, a) => first++);
		JalviRo.ActionValidator.Instance.ValidateAction("Fuse", null, new Dictionary<string, object>(), (e, d, a) => second++);
		// Both validations share one action name, yet each callback runs once, so the answers are
		// not crossed between callers.
		TestGame.RunUntilAnswered(() => requests == 2 && first + second == 2);
		Assert.Equal(1, first);
		Assert.Equal(1, second);
	}
}
