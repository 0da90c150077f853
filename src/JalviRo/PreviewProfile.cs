public partial class JalviRo
{
	/// <summary> This holds all the data for a server response to a preview on load of the server game data. </summary>
	public class PreviewProfile
	{	/// <summary> Gets or sets the device id. </summary>
		/// <value>The device id.</value>
		public string   deviceId;

		/// <summary> Gets or sets the social id. </summary>
		/// <value>The social id.</value>
		public string   socialId;

		/// <summary>Gets or sets the user save data. </summary>
		/// <value> The user save data.</value>
		public UserSaveData	userSaveData;
		
		public PreviewProfile()
		{
		}
	}
}
