/*
 * Sends two kinds of rating requests to the game server, fetching rating tables and applying a PvE
 * battle result, and reports each outcome through its own event. Init builds both URLs from one
 * base and creates the only instance; Instance throws until then, and Reset clears only the
 * instance. Each public request method validates its input and posts the request. It raises its
 * event right away only if validation or sending fails; otherwise the matching private callback
 * parses the response and raises the event. UrlForSoftHandleError lets other code recognise the
 * rating-table URL.
 */
using System;
using System.Collections.Generic;
using PList;

public partial class JalviRo
{
    public class Ratings
    {
        public event GetRatingCallback OnGetRating
        {
            add
            {
                lock (_lock)
                {
                    _onGetRatingInvoker += value;
                }
            }
            remove
            {
                lock (_lock)
                {
                    _onGetRatingInvoker -= value;
                }
            }
        }

        public event ApplyPvERatingCallback OnApplyPvERating
        {
            add
            {
                lock (_lock)
                {
                    _onApplyPvERatingInvoker += value;
                }
            }
            remove
            {
                lock (_lock)
                {
                    _onApplyPvERatingInvoker -= value;
                }
            }
        }

        private Ratings()
        {
        }

        private readonly object _lock = new object();
        /// <summary>
        /// Subscribers of OnGetRating; changed under _lock by the event accessors, but cleared
        /// directly by ClearGetRatingInvocationList.
        /// </summary>
        private GetRatingCallback _onGetRatingInvoker;
        private ApplyPvERatingCallback _onApplyPvERatingInvoker;

        private static Ratings instance;
        private static string get_rating_tables_url;
        private static string apply_pve_rating_url;

        public static void Init(string mainPartUrl)
        {
            if (instance != null)
            {
                throw new ApplicationException("Already initialized!");
            }
            if (mainPartUrl == null)
            {
                throw new ArgumentNullException("mainPartUrl");
            }
            get_rating_tables_url = mainPartUrl + "/gs_api/ratings/get_ratings";
            apply_pve_rating_url = mainPartUrl + "/gs_api/ratings/apply_pve_rating";
            instance = new Ratings();
        }

        /// <summary>
        /// Compares against the URL stored by Init. Before Init the stored value is null, so only a
        /// null url matches. Reset does not clear the URL, so it keeps matching after a Reset.
        /// </summary>
        public static bool UrlForSoftHandleError(string url)
        {
            // для проверки "не считать за ошибку, если кривой ответ на get_ratings"
            return url == get_rating_tables_url;
        }

        public static void Reset()
        {
            instance = null;
        }

        public static Ratings Instance
        {
            get
            {
                if (instance == null)
                {
                    throw new ApplicationException("Not initialized!");
                }
                return instance;
            }
        }

        /// <summary>
        /// Drops every OnGetRating subscriber at once, so any later response or failure reaches
        /// nobody until handlers subscribe again.
        /// </summary>
        public void ClearGetRatingInvocationList()
        {
            _onGetRatingInvoker = null;
        }

        // Запрос рейтинга
        public void GetRatingTable(List<RatingTypeAndDuration> rating_types)
        {
            GSErrorDescription result = GSErrorDescription.NoErrorDescription;
            try
            {

                if (rating_types == null || rating_types.Count == 0)
                {
                    // This throw is caught below and reported to OnGetRating subscribers; it does
                    // not reach the caller.
                    throw new ArgumentException("rating_types is empty or null!");
                }

                string requestType = string.Empty;
                // Joins the type strings with commas and adds a comma only before entries other
                // than the last. For two entries whose strings are A and B, the result is "A,B".
                for (int i = 0; i < rating_types.Count; i++)
                {
                    RatingTypeAndDuration t = rating_types[i];
                    requestType += t.GetString();
                    if (i < rating_types.Count - 1)
                        requestType += ",";
                }

                GSRequest request = GSRequest.CreateGSRequest(get_rating_tables_url, string.Empty);
                request.AddPostData("type", requestType);
                GSErrorDescription errorDesc = request.SendRequestAsync(OnGetRatingCallback);
                if (errorDesc.ErrorCode != ErrorCodes.NoError)
                {
                    result = errorDesc;
                }
            }
            catch (Exception ex)
            {
                result = new GSErrorDescription(ex);
            }
            if (result.ErrorCode != ErrorCodes.NoError)
            {
                if (_onGetRatingInvoker != null)
                {
                    // A failure at send time passes null for both dictionaries.
                    _onGetRatingInvoker.Invoke(result, null, null);
                }
            }

        }

        // получен рейтинг
        private void OnGetRatingCallback(string requestUrl, GSErrorDescription errorDescription, byte[] data)
        {
            // Every known rating type is tried, not just the ones requested; entries are added
            // only for types that have a sub-dictionary in the reply, so a missing type is simply
            // absent from both dictionaries.
            List<RatingTypeAndDuration> keys = RatingTypeAndDuration.GetAllRatingTypesAndDurations();
            Dictionary<RatingTypeAndDuration, byte[]> result = new Dictionary<RatingTypeAndDuration, byte[]>();
            Dictionary<RatingTypeAndDuration, int> count = new Dictionary<RatingTypeAndDuration, int>();
            try
            {
                PListContainer.PListDict container;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription, data, out container);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    foreach (RatingTypeAndDuration key in keys)
                    {
                        string keyString = key.GetString();
                        PListContainer.PListDict part = Tools.GetPlistDict(container, keyString);
                        if (part != null)
                        {
                            byte[] obj = Tools.UnpackNetworkData(Tools.GetPListString(part, "players"));
                            int cnt = Tools.GetPListInt(part, "count");
                            // If unpacking or Dictionary.Add throws, control moves to the catch,
                            // and the event then receives the error together with whatever entries
                            // were added before it.
                            result.Add(key, obj);
                            count.Add(key, cnt);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                errorDescription = new GSErrorDescription(e);
            }

            if (_onGetRatingInvoker != null)
            {
                // Raised on both success and failure. Here the dictionaries are never null, though
                // they may be empty, unlike the send-failure path in GetRatingTable.
                _onGetRatingInvoker.Invoke(errorDescription, result, count);
            }
        }


        // применение результатов боя (PvE) (НЕ МОЖЕТ ПРИМЕНЯТЬСЯ ДЛЯ PvP)
        /*
         * sector_id - id сектора (планеты)
         * 
         * location_id - id локации
         * 
         * level_id - id уровня
         * 
         * sector_type - тип сектора (это либо Earth, либо орбита)
         * 
         * level_type - тип боя
         * 
         * difficulty - сложность игры (normal или hard)
         * 
         * rating - стоимость этого варианта
         * 
         */
        public void ApplyPvERating(
             int sector_id,
             int location_id,
             int level_id,
             string sector_type,
             string level_type,
             string difficulty,
             int rating)
        {
            // Non-positive ids and null or empty strings are rejected by throwing
            // ArgumentNullException, which is caught below and passed to OnApplyPvERating
            // subscribers. The rating itself is not checked, so 0 or negative values are sent
            // unchanged.
            GSErrorDescription result = GSErrorDescription.NoErrorDescription;
            try
            {
                if (sector_id <= 0)
                {
                    // The value becomes part of the parameter name text, so an id of 0 gives
                    // "sector_id 0".
                    throw new ArgumentNullException("sector_id " + sector_id);
                }

                if (location_id <= 0)
                {
                    throw new ArgumentNullException("location_id " + location_id);
                }

                if (level_id <= 0)
                {
                    throw new ArgumentNullException("level_id " + level_id);
                }

                if (string.IsNullOrEmpty(sector_type))
                {
                    throw new ArgumentNullException("sector_type");
                }

                if (string.IsNullOrEmpty(level_type))
                {
                    throw new ArgumentNullException("level_type");
                }

                if (string.IsNullOrEmpty(difficulty))
                {
                    throw new ArgumentNullException("difficulty");
                }

                GSRequest request = GSRequest.CreateGSRequest(apply_pve_rating_url, string.Empty);

                request.AddPostData("sector_id", sector_id.ToString());
                request.AddPostData("location_id", location_id.ToString());
                request.AddPostData("level_id", level_id.ToString());
                request.AddPostData("sector_type", sector_type);
                request.AddPostData("level_type", level_type);
                request.AddPostData("difficulty", difficulty);
                request.AddPostData("rating", rating.ToString());

                GSErrorDescription errorDesc = request.SendRequestAsync(OnApplyPvERatingCallback);
                if (errorDesc.ErrorCode != ErrorCodes.NoError)
                {
                    result = errorDesc;
                }
            }
            catch (Exception ex)
            {
                result = new GSErrorDescription(ex);
            }

            if (result.ErrorCode != ErrorCodes.NoError)
            {
                if (_onApplyPvERatingInvoker != null)
                {
                    _onApplyPvERatingInvoker.Invoke(result);
                }
            }
        }

        /// <summary>
        /// Only the error description from reading the reply goes to subscribers; the parsed
        /// container is discarded.
        /// </summary>
        private void OnApplyPvERatingCallback(string requestUrl, GSErrorDescription errorDescription, byte[] data)
        {
            try
            {
                PListContainer.PListDict container;
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription, data, out container);
            }
            catch (Exception e)
            {
                errorDescription = new GSErrorDescription(e);
            }
            if (_onApplyPvERatingInvoker != null)
            {
                _onApplyPvERatingInvoker.Invoke(errorDescription);
            }
        }
    }
}
