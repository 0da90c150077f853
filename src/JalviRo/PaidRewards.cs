/*
 * Requests paid rewards from the game server and hands the parsed result to subscribers of a
 * single event. Init builds the request URL once and creates the only instance; Instance throws
 * until Init has run, and Reset clears the instance so Init may be called again.
 * GetPaidRemoteReward posts a request with a fixed limit of five and does nothing while a static
 * flag marks a response as pending. That flag is cleared when sending fails or when
 * OnPaidRewardsReceived runs. Errors found while sending and errors found while parsing both reach
 * subscribers with a count of zero and no data.
 */
using System;
using System.Collections.Generic;
using PList;
using UnityEngine;

public partial class JalviRo
{
    public class PaidRewards
    {
        private readonly object _lock = new object();
        /// <summary>
        /// Backing delegate for PaidRemoteRewardReceived; subscribing and unsubscribing change it
        /// only under _lock.
        /// </summary>
        private RewardsDataCallback _paidRemoteRewardReceivedInvoker;

        /// <summary>
        /// Событие (при любых некорректных ситуациях возвращает ноль)
        /// </summary>
        /// <returns>Кол-во однотипных наград, массив данных</returns>
        public event RewardsDataCallback PaidRemoteRewardReceived
        {
            add
            {
                lock (_lock)
                {
                    _paidRemoteRewardReceivedInvoker += value;
                }
            }
            remove
            {
                lock (_lock)
                {
                    _paidRemoteRewardReceivedInvoker -= value;
                }
            }
        }

        private PaidRewards()
        {
        }

        private static PaidRewards instance = null;

        private static string getPaidRewardUrl;

        /// <summary>
        /// Static and left alone by Reset and Init; GetRewardData sets it before sending, and it is
        /// cleared on the failure path and in OnPaidRewardsReceived.
        /// </summary>
        private static bool waitingForResponse = false;

        public static void Reset()
        {
            instance = null;
        }

        /// <summary>
        /// параметр mainPartUrl - основная часть урла сервера
        /// </summary>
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
            getPaidRewardUrl = mainPartUrl + "/gs_api/rewards/get_paid_rewards";
            instance = new PaidRewards();
        }

        public static PaidRewards Instance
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

        public void GetPaidRemoteReward()
        {
            if (waitingForResponse) return;
            // The invoker is captured at call time for send-failure reporting, while the success
            // path reads the field again later inside OnPaidRewardsReceived.
            GetRewardData(getPaidRewardUrl, OnPaidRewardsReceived, _paidRemoteRewardReceivedInvoker);
        }

        /// <summary>
        /// Reports to eventHandlers only the errors that happen while building or sending the
        /// request; a send that succeeds is reported later through responseHandler.
        /// </summary>
        public static void GetRewardData(string requestUrl, GSResponceDelegate responseHandler, RewardsDataCallback eventHandlers, params KeyValuePair<string, string>[] additionalParams)
        {
            var result = GSErrorDescription.NoErrorDescription;
            try
            {
                waitingForResponse = true;
                GSRequest request = GSRequest.CreateGSRequest(requestUrl, string.Empty);
                request.AddPostData("limit", "5");
                GSErrorDescription errorDesc = request.SendRequestAsync(responseHandler);
                if (errorDesc.ErrorCode != ErrorCodes.NoError)
                {
                    result = errorDesc;
                }
            }
            catch (Exception ex)
            {
                waitingForResponse = false;
                result = new GSErrorDescription(ex);
            }
            if (result.ErrorCode != ErrorCodes.NoError)
            {
                waitingForResponse = false;
                if (eventHandlers != null)
                {
                    // A send failure always carries a count of zero and null data.
                    eventHandlers(result, 0, null);
                }
            }

        }

        private void OnPaidRewardsReceived(string requestUrl, GSErrorDescription errorDescription, byte[] data)
        {
            waitingForResponse = false;
            OnDataReceived(errorDescription, data, "count", "rewards", _paidRemoteRewardReceivedInvoker);
        }

        /// <summary>
        /// Reads the count from countField, and only when it is above zero reads the dataField
        /// string and unpacks it; a missing payload at that point is turned into an error by the
        /// throw.
        /// </summary>
        private static void OnDataReceived(GSErrorDescription errorDescription, byte[] data, string countField, string dataField, RewardsDataCallback eventHandlers)
        {
            int rewardsCount = 0;
            byte[] xmlData = null;
            try
            {
                PListContainer.PListDict container;
                // The incoming transport error goes in, and the returned description replaces it;
                // only that result decides whether the container is read.
                errorDescription = Tools.ReadPListTypeResultFromNetworkBytes(errorDescription, data, out container);
                if (errorDescription.ErrorCode == ErrorCodes.NoError)
                {
                    rewardsCount = Tools.GetPListInt(container, countField, 0);
                    if (rewardsCount > 0)
                    {
                        string dataStr = Tools.GetPListString(container, dataField);
                        xmlData = Tools.UnpackNetworkData(dataStr);
                        if (xmlData == null) throw new ApplicationException("No xml data found, but it must be present.");
                    }
                }

            }
            catch (Exception e)
            {
                errorDescription = new GSErrorDescription(e);
            }
            if (eventHandlers != null)
            {
                // The count is forced to zero whenever no payload was unpacked. A server count of
                // 3 followed by an exception gives (error, 0, null), and a count of 0 or -1 also
                // gives 0.
                if (xmlData == null) rewardsCount = 0;
                eventHandlers.Invoke(errorDescription, rewardsCount, xmlData);
            }
        }
    }
}
