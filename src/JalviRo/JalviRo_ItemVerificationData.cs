/*
 * Holds the purchase data each store needs to verify an in-app purchase. The nested InAppVerify
 * singleton posts that data to a verification URL and reports the outcome through a callback. Init
 * must run once before Instance is read. Only one verification may be pending at a time: the
 * pending callback is stored under a lock and taken back when the reply arrives. An unsent request
 * is reported to the caller at once. A reply is turned into an error or success by reading its
 * "status" and "reason" fields.
 */
using System;
using UnityEngine;

using PList;

public partial class JalviRo
{
/// <summary>
/// Common base type, so the verifier can accept data from either store.
/// </summary>
public abstract class ItemVerificationData {
    protected ItemVerificationData() {}
}


// In-App Verification data for Android/Google store.
public class ItemVerificationDataGoogle : ItemVerificationData {
    public string PackageName;
    public string Signature;
    public string SignedData;
    public string ProductId;
    public string Token;
};

public class ItemVerificationDataApple : ItemVerificationData {
    public string BundleID;
    public string Receipt;

    internal class InAppVerify {
        static string inAppVerificationUrl;
        static InAppVerify instance;

        /// <summary>
        /// Callback of the pending request. Non-null means a verification is in flight; it is
        /// cleared when the reply arrives and never set if sending fails.
        /// </summary>
        NetworkOperationCallback _onVerifyResult;

        public InAppVerify() {
        }

        /// <summary>
        /// Must be called exactly once; a second call throws.
        /// </summary>
        public static void Init(string verificationUrl) {
            if( instance != null ) {
                throw new ApplicationException("Already initialized!");
            }
            inAppVerificationUrl = verificationUrl;
            instance = new InAppVerify();
        } // Init()

        public static InAppVerify Instance {
            get {
                if( instance == null ) {
                    throw new ApplicationException("Not initialized!");
                }
                return instance;
            }
        }

        public void VerifyInAppPurchase(ItemVerificationData verificationData, NetworkOperationCallback resultCallback) {
            if( verificationData == null ) {
                throw new ArgumentNullException("verificationData");
            }
            if( resultCallback == null ) {
                throw new ArgumentNullException("resultCallback");
            }
            // Checks and sets the pending callback under the same lock as the reply handler, so
            // two callers cannot both start a request.
            lock(instance) { 
                if( _onVerifyResult != null ) {
                    throw new InvalidOperationException("Other verification still in process.");
                }

                ItemVerificationDataApple vd2 = verificationData as ItemVerificationDataApple;
                GSRequest r = new GSRequest(inAppVerificationUrl, string.Empty);
                // Only Apple data adds post fields; any other data is posted to the URL with no
                // fields.
                if( vd2 != null ) {
                    r.AddPostData("bundle_id", vd2.BundleID);
                    r.AddPostData("receipt_b64", vd2.Receipt);
                }
                GSErrorDescription errdesc = r.SendRequestAsync(OnVerificationResult);
                // When sending fails immediately, the caller is notified synchronously and nothing
                // is left pending, so a new verification can start.
                if( errdesc.ErrorCode != ErrorCodes.NoError ) {
                    resultCallback(errdesc);
                } else {
                    _onVerifyResult = resultCallback;
                }
            }
        } // VerifyInAppPurchase()

        void OnVerificationResult(string requesturl, GSErrorDescription errordescription, byte[] data) {
            lock(instance) { 
                // Takes and clears the callback first, so the next verification can begin even if
                // the callback throws; a reply with no pending callback is dropped.
                NetworkOperationCallback cb = _onVerifyResult;
                _onVerifyResult = null;
                if( cb == null ) {
                    return;
                }
                try { 
                    PListContainer.PListDict recvDict;
                    errordescription = Tools.ReadPListTypeResultFromNetworkBytes(errordescription, data, out recvDict);
                    // A reply that parses but whose "status" is not true (a missing value counts
                    // as false) becomes VerificationFailed, with the server's reason or
                    // "Unspecified error".
                    if( errordescription.ErrorCode == ErrorCodes.NoError && !Tools.GetPListBool(recvDict, "status", false) ) {
                        errordescription = new GSErrorDescription(-1, ErrorCodes.VerificationFailed, Tools.GetPListString(recvDict, "reason", "Unspecified error"));
                    }
                } catch( Exception ex ) {
                    // Parse exceptions become an error description, so the callback is still
                    // invoked.
                    errordescription = new GSErrorDescription(ex);
                }
                cb(errordescription);
            }
        } // OnVerificationResult()

    } // class InAppVerify

} // class ItemVerificationDataApple

} // class JalviRo
