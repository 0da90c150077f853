/*
 * Data holders for a profile-load answer: an envelope with error, ip, status and time, plus a
 * result with counters, revisions, friend and invite lists and, in the JSON form, the saved user
 * data.
 */
using UnityEngine;

 public class LoadResultWrapper {
		public string data_format;

		public int gems;
		public int contribution;
		public int paying;
		public int king_midas;

		public int revision;
		public int new_revision;
		public int version;
		public string[] friends;
		public string[] invites;

		public ProfileLoadInfo profile_load_info;
	}

 public class LoadResultWrapper_Json : LoadResultWrapper {
		public UserSaveData data;
}

 /// <summary>
 /// Fields-only serialization lets Newtonsoft.Json fill these private fields directly.
 /// </summary>
 [Newtonsoft.Json.JsonObject(MemberSerialization = Newtonsoft.Json.MemberSerialization.Fields)]
 public class ErrorWrapper {
		private string title;
		private string msg;
		/// <summary>
		/// When no code arrives, -1 stays, and GetGSErrorDescription returns NoErrorDescription
		/// instead of building one.
		/// </summary>
		private int code = -1;
		private string trace = "no_trace";

		public JalviRo.GSErrorDescription GetGSErrorDescription(){
			if(code == -1) {
				return JalviRo.GSErrorDescription.NoErrorDescription;
			}
			return JalviRo.GSErrorDescription.CreateDescription(code, title, msg, trace);
		}
	}

/// <summary>
/// Same envelope as the JSON and XML answers, but without a result.
/// </summary>
public class LoadProfileAnswerWrapper {
	public ErrorWrapper error;
	public string ip;
	public string status;
	public int time;
}

 public class LoadProfileAnswerWrapper_Json {
	public ErrorWrapper error;
	public LoadResultWrapper_Json result;
	public string ip;
	public string status;
	public int time;
}

 public class LoadProfileAnswerWrapper_Xml {
	public ErrorWrapper error;
	public LoadResultWrapper_Xml result;
	public string ip;
	public string status;
	public int time;
}
