/*
 * Requests achievement data for the given account IDs from an endpoint built in Init and hands the
 * unpacked bytes to AchievementReceived listeners. Init must run once before Instance is read, and
 * a second Init throws until Reset is called. GetAchievementData sends the request and reports
 * failures that happen before sending; OnAchievementsReceived parses the reply and reports its
 * result.
 */
using System;
using static PList.PListContainer;

public partial class JalviRo {
	public class Achievements {
	    private static Achievements instance;
	    /// <summary>
	    /// Static, so it keeps its value after Reset until the next Init.
	    /// </summary>
	    private static string getAchievementUrl;
	    
		private Achievements(){
		}	
		
		 /// <summary>
		 /// Raised when server return answer on the achievements request.
		 /// </summary>
		public event AchievementCallback AchievementReceived {
			add {lock(_lock){_AchievementsReceivedInvoker += value;}}
			remove {lock(_lock){_AchievementsReceivedInvoker -= value;}}
		}	
		
		public static void Reset() {
			instance = null;
		}

		/// <summary>
		/// Appends the endpoint path to mainPartUrl as given, so a base ending in "/" produces a
		/// double slash.
		/// </summary>
		public static void Init(string mainPartUrl){
			if(instance!=null){throw new ApplicationException("Already initialized!");}
			if (mainPartUrl == null) { throw new ArgumentNullException("mainPartUrl"); }
			getAchievementUrl = mainPartUrl+"/gs_api/profile/get_achievements";
			instance = new Achievements();
		}
		
		/// <summary>
		/// Achievements - singleton
		/// </summary>
		public static Achievements Instance {
			get {
				if(instance==null){throw new ApplicationException("Not initialized!");}
				return instance;
			}
		}
		
		/// <summary>
		/// A null argument throws inside the try, so it reaches listeners as an error rather than
		/// the caller. All IDs are posted as one string under "account_id".
		/// </summary>
		public void GetAchievementData(String account_ids) {
			GSErrorDescription errDesc = GSErrorDescription.NoErrorDescription;
			try {
				if (account_ids == null) { throw new ArgumentNullException("account_ids"); }
                GSRequest request = GSRequest.CreateGSRequest(getAchievementUrl, String.Empty);
		        request.AddPostData("account_id", account_ids);
		        DataFormat accDataFormat = JalviRo.GetDataFormat();
		        String LoadProfDataFormat = Tools.GSDataFormatName(accDataFormat);
		        GSErrorDescription errorDesc = request.SendRequestAsync(OnAchievementsReceived);
				if(errorDesc.ErrorCode != ErrorCodes.NoError) {
					errDesc = errorDesc;
				}
			} catch(Exception e) {
				errDesc = new GSErrorDescription(e);
			}
			
			// Only failures before the reply are reported here; a successful send is answered
			// through OnAchievementsReceived.
			if(errDesc.ErrorCode != ErrorCodes.NoError) {
				var getAchievementsDelegate = _AchievementsReceivedInvoker;
				if(getAchievementsDelegate != null) {
					getAchievementsDelegate(errDesc, null);
				}
			}	
		}
		
		 /// <summary>
		 /// Hooks the get achievements URL callback.
		 /// </summary>
		 /// <param name='requestUrl'>
		 /// Request URL.
		 /// </param>
		 /// <param name='errorDescription'>
		 /// Error description.
		 /// </param>
		 /// <param name='data'>
		 /// Data.
		 /// </param>
		public void OnAchievementsReceived(String requestUrl, GSErrorDescription errorDescription, Byte[] data){
			Byte[] result = null;
			try {
				PListDict dict;
		        errorDescription = Tools.ReadPListTypeResultFromNetworkBytes<PListDict>(errorDescription, data, out dict);

				if(errorDescription.ErrorCode == ErrorCodes.NoError) {
					String achievementsBase64Zlib = Tools.GetPListString(dict, "achievements");
					result = Tools.UnpackNetworkData(achievementsBase64Zlib);
					if (result == null) { throw new ApplicationException("No xml data found, but it must be present."); }
				}
			} catch(Exception e) {
				errorDescription = new GSErrorDescription(e);
			}
				
			if(_AchievementsReceivedInvoker!=null)
				_AchievementsReceivedInvoker(errorDescription, result);
			
		}
			

		    /// <summary>
		    /// Achievements messages for registrated user
		    /// </summary>
			private AchievementCallback _AchievementsReceivedInvoker;
			
		  	private readonly Object _lock = new Object();

	}
}
