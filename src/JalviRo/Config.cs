/*
 * Tracks named configuration entries by their MD5 hashes and fetches changed ones from a server,
 * and also sends a version check and a single-value profile request. Init builds three endpoint
 * URLs from a base URL and creates the single instance that Instance returns. A full cycle starts
 * in CheckForUpdatesAndReceiveData, which posts every known name with its stored hash.
 * OnConfigsDownloaded collects the entries whose hash differs into a pending list, and
 * ApplyUpdates stores their hashes and hands the list to ConfigsUpdated subscribers. While a reply
 * is awaited, the _fullUpdateCycle flag blocks SetConfigs, ApplyUpdates and new cycles, and most
 * shared state is guarded by locking the _configs dictionary.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using PList;
using static PList.PListContainer;
using PList.PListPrimitives;
using Ionic.Zlib;
using UnityEngine;

public partial class JalviRo
{
    /// <summary>
    /// One downloaded entry: its name, the MD5 of its uncompressed content, and its bytes, which
    /// are compressed or not depending on the flag passed to CheckForUpdatesAndReceiveData.
    /// </summary>
    public class ConfigData
    {
        public string Name;
        public string MD5;
        public byte[] Data;
    }

    public class Config
    {
        private static Config instance;

        /// <summary>
        /// Maps each config name to the MD5 last stored for it; this instance also serves as the
        /// lock object for update state and for two of the events.
        /// </summary>
        private readonly Dictionary<string, string> _configs;
        /// <summary>
        /// Pending entries found by the latest download; OnConfigsDownloaded fills it and
        /// ApplyUpdates drains it.
        /// </summary>
        private readonly List<ConfigData> _updatedConfigs;
        private static string configUpdatesUrl;
        private static string requestCstUrl;
        private static string checkVersionUrl;
        private static DataFormat cfgFormat;
        /// <summary>
        /// When true, ConfigData.Data holds the decompressed bytes instead of the gzip data
        /// received.
        /// </summary>
        private bool _sendUncompressed;
        /// <summary>
        /// Set while a full cycle awaits its reply; it is cleared before ApplyUpdates runs, because
        /// ApplyUpdates throws while it is set.
        /// </summary>
        private bool _fullUpdateCycle;

        private NetworkOperationCallback _configsDownloadedInvoker;
        private OnConfigsUpdated _configsUpdatedInvoker;
        private CheckVersionCallback _checkVersionInvoker;
        private NetworkOperationWithDataCallback _requestCstInvoker;
        /// <summary>
        /// Guards only the version-check and profile-value events.
        /// </summary>
        private readonly object _lock = new object();

        public event NetworkOperationCallback ConfigsDownloaded
        {
            add { lock (_configs) _configsDownloadedInvoker += value; }
            remove { lock (_configs) _configsDownloadedInvoker -= value; }
        }

        public event OnConfigsUpdated ConfigsUpdated
        {
            add { lock (_configs) _configsUpdatedInvoker += value; }
            remove { lock (_configs) _configsUpdatedInvoker -= value; }
        }

        public event CheckVersionCallback OnCheckVersion
        {
            add { lock (_lock) _checkVersionInvoker += value; }
            remove { lock (_lock) _checkVersionInvoker -= value; }
        }

        public event NetworkOperationWithDataCallback OnRequestCst
        {
            add { lock (_lock) _requestCstInvoker += value; }
            remove { lock (_lock) _requestCstInvoker -= value; }
        }
        
        private Config()
        {
            _configs = new Dictionary<string, string>();
            _updatedConfigs = new List<ConfigData>();
        }

        /// <summary>
        /// Must be called once before Instance. Paths are appended by plain concatenation, so a
        /// base of "host/" yields "host/gs_api/configs/ping".
        /// </summary>
        public static void Init(string mainPartUrl, DataFormat dataFormat)
        {
            if (instance != null)
            {
                throw new ApplicationException("Already initialized!");
            }

            if (mainPartUrl == null)
                throw new ArgumentNullException("getUpdatesUrl");
            configUpdatesUrl = mainPartUrl + "gs_api/configs/check_updates";
            checkVersionUrl = mainPartUrl + "gs_api/configs/ping";
            requestCstUrl = mainPartUrl + "gs_api/profile/cst";
            cfgFormat = dataFormat;
            instance = new Config();
        }

        /// <summary>
        /// Drops the instance so Init can run again; the static URLs and format stay until the next
        /// Init overwrites them.
        /// </summary>
        public static void Reset()
        {
            instance = null;
        }

        public static Config Instance
        {
            get
            {
                if (instance == null)
                {
                    throw new ApplicationException("Config Not initialized!");
                }

                return instance;
            }
        }

        /// <summary>
        /// Copies each pending hash into _configs, overwriting older ones, then passes that same
        /// list to ConfigsUpdated subscribers before clearing it, so handlers must copy anything
        /// they want to keep after returning.
        /// </summary>
        public void ApplyUpdates()
        {
            lock(_configs)
            {
                if (_fullUpdateCycle)
                    throw new ApplicationException("Receiving configs n progress");
                foreach (var config in _updatedConfigs)
                {
                    _configs[config.Name] = config.MD5;
                }
                // The delegate is copied to a local so a concurrent unsubscribe cannot null it
                // between the check and the call.
                OnConfigsUpdated handler = _configsUpdatedInvoker;
                if (handler != null) handler(_updatedConfigs);
                _updatedConfigs.Clear();
            }
        }

        /// <summary>
        /// Merges caller-known hashes into the table without removing existing names. Null keys are
        /// skipped, and a null hash is replaced by Tools.GetMD5 of an empty string, so that name is
        /// still sent on the next check.
        /// </summary>
        public void SetConfigs(IEnumerable<KeyValuePair<string, string>> configs)
        {
            if (configs == null) throw new ArgumentNullException("configs");
            lock (_configs)
            {
                if (_fullUpdateCycle)
                    throw new ApplicationException("Receiving configs n progress");
                foreach (var config in configs)
                {
                    if (config.Key == null)
                        continue;
                    _configs[config.Key] = config.Value ?? Tools.GetMD5(string.Empty);
                }
            }
        }

        public void CheckForUpdatesAndReceiveData(
            bool getUncompressed, 
            IEnumerable<KeyValuePair<string, string>> currentConfigs)
        {
            lock (_configs)
            {
                if (_fullUpdateCycle)
                    throw new ApplicationException("Receiving configs n progress");

                // SetConfigs runs before the flag is raised because it refuses to run during a
                // cycle; C# locks are reentrant, so its nested lock on _configs is allowed.
                _sendUncompressed = getUncompressed;
                if (currentConfigs != null)
                    SetConfigs(currentConfigs);
                
                _fullUpdateCycle = true;
                // Every stored name is requested, not only the ones just passed in.
                CheckForUpdates(_configs.Keys);
            }
        }

        private void CheckForUpdates(IEnumerable<string> configNames)
        {
            lock (_configs)
            {
                if (configNames == null) throw new ArgumentNullException("configNames");
                // Stale pending entries from an earlier reply are discarded before a new request
                // is built.
                _updatedConfigs.Clear();
                var request = GSRequest.CreateGSRequest(configUpdatesUrl, string.Empty);
                request.AddPostData("data_format", Tools.GSDataFormatName(cfgFormat));
                foreach (var config in configNames)
                {
                    string md5;
                    // Each name becomes a post field whose value is its stored hash, or empty when
                    // the name is unknown.
                    request.AddPostData(config, _configs.TryGetValue(config, out md5) ? md5 : string.Empty);
                    
                }
                var ed = request.SendRequestAsync(OnConfigsDownloaded);
                // A failure reported at send time ends a full cycle at once: the pending list is
                // emptied and ApplyUpdates fires ConfigsUpdated with no entries. Outside a full
                // cycle, the error goes to ConfigsDownloaded instead.
                if (ed.ErrorCode != ErrorCodes.NoError)
                {
                    if (_fullUpdateCycle)
                    {
                        _updatedConfigs.Clear();
                        _fullUpdateCycle = false;
                        ApplyUpdates();
                    }
                    else
                    {
                        NetworkOperationCallback handler = _configsDownloadedInvoker;
                        if (handler != null) handler(ed);
                    }
                }
            }
        }

        private void OnConfigsDownloaded(string requesturl, GSErrorDescription errordescription, byte[] data)
        {
            lock (_configs)
            {
                try
                {
                    PListDict res;
                    errordescription = Tools.ReadPListTypeResultFromNetworkBytes(errordescription,
                                                                                 data,
                                                                                 out res);
                    if (errordescription.ErrorCode == ErrorCodes.NoError)
                    {
                        foreach (var kvp in res)
                        {
                            // Only string values are read, and each is taken as base64 text of
                            // gzip data.
                            var dataElement = kvp.Value as PListString;
                            if (dataElement == null)
                                continue;
                            var configDatabytes = Convert.FromBase64String(dataElement.Value);
                            string md5;
                            using (var msCompressed = new MemoryStream(configDatabytes))
                            using (var gzs = new GZipStream(msCompressed, CompressionMode.Decompress))
                            using (var msUncompressed = new MemoryStream(configDatabytes.Length))
                            {
                                Tools.WriteFullStream(gzs, msUncompressed);
                                var buff = msUncompressed.ToArray();
                                // The hash is computed over the decompressed bytes, so it is
                                // compared against stored hashes of uncompressed content.
                                md5 = Tools.GetMD5(buff);
                                if (_sendUncompressed)
                                    configDatabytes = buff;
                            }
                                
                            var kvpKey = kvp.Key;
                            string curMd5;
                            // A name that is absent from the table, or whose stored hash differs
                            // ignoring letter case, is queued; an equal hash is skipped.
                            if (!_configs.TryGetValue(kvpKey, out curMd5)
                                || !curMd5.Equals(md5, StringComparison.OrdinalIgnoreCase))
                            {
                                _updatedConfigs.Add(new ConfigData
                                {
                                    Data = configDatabytes,
                                    MD5 = md5,
                                    Name = kvpKey
                                });
                            };
                        }
                    }
                }
                catch (Exception e)
                {
                    // A bad base64 string, corrupt gzip data or an unreadable reply all become an
                    // error description here; entries queued before the exception stay in the list
                    // until the check below.
                    errordescription = new GSErrorDescription(e);
                }
            }
            // This part runs outside the lock. On error the pending list is dropped so a full
            // cycle applies nothing; on success ApplyUpdates stores and announces every queued
            // entry.
            if (_fullUpdateCycle)
            {
                if(errordescription.ErrorCode != ErrorCodes.NoError)
                    _updatedConfigs.Clear();
                _fullUpdateCycle = false;
                ApplyUpdates();
            }
            else
            {
                NetworkOperationCallback handler = _configsDownloadedInvoker;
                if (handler != null) handler(errordescription);
            }
        }
		
		/// <summary>
		/// Sends the caller's value in a single post field. Only a send-time failure or an
		/// exception is reported here; a reply reaches subscribers through OnRequestCSTCallback.
		/// </summary>
		public void RequestCST(string param)
		{
            GSErrorDescription description;
		    try
		    {
		        var request = GSRequest.CreateGSRequest(requestCstUrl, string.Empty);
		        request.AddPostData("param42", param);
		        description = request.SendRequestAsync(OnRequestCSTCallback);
		    }
		    catch (Exception e)
		    {
		        description = new GSErrorDescription(e);
		    }
            if (description.ErrorCode != ErrorCodes.NoError)
            {
                NetworkOperationWithDataCallback handler = _requestCstInvoker;
                if (handler != null) handler(description, null);
            }
		}
		
		private void OnRequestCSTCallback(string requestUrl,
		                                    GSErrorDescription errorDescription,
		                                    byte[] data)
		{
		    // Subscribers get an empty string, not null, when the reply fails or lacks the field.
		    string cst = string.Empty;
		    try
		    {
		        PListDict res;
		        errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription,
		                                                                     data,
		                                                                     out res);
                if (errorDescription.ErrorCode != ErrorCodes.NoError)
                {
                    Debug.LogError(errorDescription.ErrorCode + ": " + errorDescription.Message);
                }
                else
		        {
		            // Reads one string field from the reply, falling back to empty if it is
		            // absent.
		            cst = Tools.GetPListString(res, "steamid", string.Empty);
		        }
		    }
		    catch (Exception e)
		    {
		        errorDescription = new GSErrorDescription(e);
		    }
            NetworkOperationWithDataCallback handler = _requestCstInvoker;
            if (handler != null) handler(errorDescription, cst);
        }

        /// <summary>
        /// Sends a request with no post fields. Only a send-time failure or an exception is
        /// reported here; the reply result is reported by OnCheckVersionRecievedCallback.
        /// </summary>
        public void CheckVersion()
        {
            var description = GSErrorDescription.NoErrorDescription;
            try
            {
                var request = GSRequest.CreateGSRequest(checkVersionUrl, string.Empty);
                var d = request.SendRequestAsync(OnCheckVersionRecievedCallback);
                if (d.ErrorCode != ErrorCodes.NoError)
                {
                    description = d;
                }
            }
            catch (Exception e)
            {
                description = new GSErrorDescription(e);
            }
            if (description.ErrorCode != ErrorCodes.NoError)
            {
                CheckVersionCallback handler = _checkVersionInvoker;
                if (handler != null) handler(description);
            }
        }

        private void OnCheckVersionRecievedCallback(string requesturl,
                                                    GSErrorDescription errorDescription,
                                                    byte[] data)
        {
            try
            {
                PListDict res;
                // The parsed dictionary is not used; subscribers learn only whether the reply
                // parsed without error.
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription,
                                                                             data,
                                                                             out res);
            }
            catch (Exception e)
            {
                errorDescription = new GSErrorDescription(e);
            }
            CheckVersionCallback handler = _checkVersionInvoker;
            if (handler != null) handler(errorDescription);
        }
    }
}
