/*
 * Holds one process-wide set of client identification values. Init must set them once before
 * GetParams is used, and Reset clears them so Init can run again.
 */
using System;

public partial class JalviRo
{
	public class ClientParams
	{
		public string AppVersion { get; private set; }
		public string Environment { get; private set; }
		public string DeviceUid { get; private set; }
		public string ClientVersion { get; private set; }
		public string GamePlatform { get; private set; }

		private ClientParams() {}

		public static ClientParams GetParams()
		{
			if (instance == null)
			{
				throw new ApplicationException("Not initialized!");
			}

			return instance;
		}

        /// <summary>
        /// Only overwrites the device identifier of an existing instance; before Init or after
        /// Reset the call does nothing.
        /// </summary>
        public static void ReinitAccountId(string id)
		{
			if (instance != null)
				instance.DeviceUid = id;
		}

		public static void Init(string appVersion, string environment, string deviceUid, string clientVersion, string game_platform)
		{
			if (instance != null)
			{
				throw new ApplicationException("Already initialized!");
			}

			instance = new ClientParams
			{
				AppVersion = appVersion,
				Environment = environment,
				DeviceUid = deviceUid,
				ClientVersion = clientVersion,
                GamePlatform = game_platform
			};
		}

		public static void Reset()
		{
			instance = null;
		}

		private static ClientParams instance;
	}
}
