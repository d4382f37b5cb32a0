/*
 * Sends purchase, subscription, failed-purchase and license-code reports to the user-data server.
 * Each public method is an IEnumerator that builds a private request helper whose public fields
 * carry the JSON body, then yields JSON.wwwJSONRequestJSONResponse. Because these are C#
 * iterators, nothing is built or sent until the caller iterates them, for example as a coroutine.
 * Every success handler first refreshes login data if the response holds a non-null LoginToken,
 * then reports to the caller. Errors go either to JSON.DefaultErrorHandler, which gives the caller
 * no callback, or to a local handler that logs a shortened URL and the HTTP status code and then
 * calls errCallback.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using LitJson;
using UnityEngine;
using UnityEngine.Purchasing;

namespace ObdaRo
{
	public partial class Purchases
	{
		/// <summary>
		/// Maps a product kind to the module names sent as ToBuy. HAandNV is the union of the
		/// HeadApp modules and NeuroVitalis. Any other kind, including ProductKind.None, throws, so
		/// callers must pass one of the three purchasable kinds.
		/// </summary>
		private static List<string> ProductKind2ToBuy(InAppPurchase.ProductKind pk)
		{
			switch (pk)
			{
				case InAppPurchase.ProductKind.HeadApp:
					return new List<string> { "Aphasia", "Attention", "Everyday", "Memory" };
				case InAppPurchase.ProductKind.NeuroVitalis:
					return new List<string> { "NeuroVitalis" };
				case InAppPurchase.ProductKind.HAandNV:
					return new List<string> { "Aphasia", "Attention", "Everyday", "Memory", "NeuroVitalis" };
				default:
					throw new Exception("No List<string> conversion found for " + pk.ToString());
			}
		}
		
		/// <summary>
		/// Request body for api/purchaseOnce, which registers a one-time app-store purchase. It
		/// combines the session data, the bought modules and the store data taken from the Unity
		/// IAP Product.
		/// </summary>
		private class RegisterInAppPuchaseRequestHelper
		{
			public string LoginToken;
			public List<string> ToBuy;
			public string Currency;
			public string PaymentProvider;
			public string PaymentSource;

			public string Lang;
			public string clientVer;

			public string TransactionID;
			public string ProductDefID;
			public string Receipt;
			public string AppStoreCurrency;
			public string AppStorePrice;
			public string AppStoreTitle;

			public string PurchaseKind;

			public RegisterInAppPuchaseRequestHelper(InAppPurchase.ProductKind productKind, Currency _currency, Product product, InAppPurchase.PurchaseKind purchaseKind)
			{
				LoginToken = General.LoginToken;
				// Throws for any product kind other than HeadApp, NeuroVitalis or HAandNV, so the
				// request is never built or sent for them.
				ToBuy = ProductKind2ToBuy(productKind);
                this.Currency = _currency.ToString();
                // The payment provider and source are sent empty for store purchases.
                PaymentProvider = "";
                PaymentSource = "";

                // Uses the patient's speech setting when the logged-in user has a patient with
                // non-empty speech, and the system Unity locale otherwise. This needs
                // UserDataSaver.instance.loggedinUser to be set.
                Lang = UserDataSaver.instance.loggedinUser.patient != null && !string.IsNullOrEmpty(UserDataSaver.instance.loggedinUser.patient.speech) ? UserDataSaver.instance.loggedinUser.patient.speech : GlobalConst.GetSystemUnityLocale();
				clientVer = ClientVer.v;

				// These values come from the completed store transaction, so the product must
				// already hold its transaction ID, receipt and metadata when the request is built.
				this.TransactionID = product.transactionID;
				this.ProductDefID = product.definition.id;
				this.Receipt = product.receipt;
				this.AppStoreCurrency = product.metadata.isoCurrencyCode;
				this.AppStorePrice = product.metadata.localizedPriceString;
				this.AppStoreTitle = product.metadata.localizedTitle;

				// Sends the purchase kind under the server's name for it instead of the enum name.
				PurchaseKind = InAppPurchase.PurchaseKind2FFApiName(purchaseKind);
			}
		}


		/// <summary>
		/// Registers a completed one-time store purchase. successCallback runs only after a
		/// successful response. Failures go to DefaultErrorHandler, so the caller is never told
		/// about them.
		/// </summary>
		public static IEnumerator RegisterInAppPuchase(
			InAppPurchase.ProductKind productKind, Currency currency, Product product, InAppPurchase.PurchaseKind purchaseKind,
			Action successCallback)
		{
			var request = new RegisterInAppPuchaseRequestHelper( productKind, currency, product, purchaseKind);

			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/purchaseOnce", request,
				delegate (JsonData jsonData)
				{
                    // Both checks are needed: the key may be missing, or present with a null
                    // value. Only a real token triggers the login-data refresh.
                    if (jsonData.Keys.Contains("LoginToken") && jsonData["LoginToken"] != null) {
                        General.UpdateLoginDataAfterAPICall(jsonData);
                    }
                    successCallback();
				},
				JSON.DefaultErrorHandler
			);
		}



		/// <summary>
		/// Request body for api/announceFailedInAppPurchase. It reports why a store purchase
		/// failed, along with the session and language data.
		/// </summary>
		private class AnnounceFailedInAppPurchaseRequestHelper
		{
			public string Product;
			public string PurchaseFailureReason;
			public string PaymentProvider;
			public string AdditionalErrMsg;

			public string LoginToken;
			public string Lang;
			public string clientVer;

			public AnnounceFailedInAppPurchaseRequestHelper(Product _product, PurchaseFailureReason _failureReason, string _AdditionalErrMsg)
			{
				// A null product is reported as the text "null", so the failure report is still
				// sent.
				Product = _product == null ? "null" : _product.definition.id;
				PurchaseFailureReason = _failureReason.ToString();
				PaymentProvider = "";
				// Turns a null message into an empty string.
				AdditionalErrMsg = (string.IsNullOrEmpty(_AdditionalErrMsg)) ? String.Empty : _AdditionalErrMsg;

				LoginToken = General.LoginToken;
				Lang = UserDataSaver.instance.loggedinUser.patient != null && !string.IsNullOrEmpty(UserDataSaver.instance.loggedinUser.patient.speech) ? UserDataSaver.instance.loggedinUser.patient.speech : GlobalConst.GetSystemUnityLocale();
				clientVer = ClientVer.v;
			}
		}
		/// <summary>
		/// Sends a failure report with no caller callback. The response is used only to refresh
		/// login data.
		/// </summary>
		public static IEnumerator AnnounceFailedInAppPurchase(Product product, PurchaseFailureReason failureReason, string AdditionalErrMsg)
		{
			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/announceFailedInAppPurchase",
				 new AnnounceFailedInAppPurchaseRequestHelper(product, failureReason, AdditionalErrMsg),
				delegate (JsonData
					jsonData)
				{
					if (jsonData.Keys.Contains("LoginToken") && jsonData["LoginToken"] != null) {
                        General.UpdateLoginDataAfterAPICall(jsonData);
                    }
				},
				JSON.DefaultErrorHandler
			);
		}


		/// <summary>
		/// Request body for api/announceSubscription. It holds the product, subscription kind,
		/// interval and currency as enum names, plus the store transaction data.
		/// </summary>
		private class RegisterSubscriptionRequestHelper
		{
			public List<string> ToBuy;
			public string ProductKind;
			public string SubscriptionKind;
			public string Interval;
			public string Currency;
			public string PaymentProvider;
			public string PaymentSource;
            

			public string TransactionID;
			public string ProductDefID;
			public string Receipt;
			public string AppStoreCurrency;
			public string AppStorePrice;
			public string AppStoreTitle;

			public string LoginToken;
			public string Lang;
			public string clientVer;

			public RegisterSubscriptionRequestHelper(InAppPurchase.ProductKind _productKind, InAppPurchase.SubscriptionKind _subscription, SubscriptionInterval _interval, Currency _currency, Product product)
			{
                // Throws for any product kind outside the three purchasable ones, as in
                // ProductKind2ToBuy.
                ToBuy = ProductKind2ToBuy(_productKind);
                ProductKind = _productKind.ToString();
                SubscriptionKind = _subscription.ToString();
                // Sends the interval's enum name, not the server name that ToApiServerName
                // returns.
                Interval = _interval.ToString();
                Currency = _currency.ToString();
                PaymentProvider = "";
                PaymentSource = "";

                this.TransactionID = product.transactionID;
				this.ProductDefID = product.definition.id;
				this.Receipt = product.receipt;
				this.AppStoreCurrency = product.metadata.isoCurrencyCode;
				this.AppStorePrice = product.metadata.localizedPriceString;
				this.AppStoreTitle = product.metadata.localizedTitle;

				LoginToken = General.LoginToken;
				Lang = UserDataSaver.instance.loggedinUser.patient != null && !string.IsNullOrEmpty(UserDataSaver.instance.loggedinUser.patient.speech) ? UserDataSaver.instance.loggedinUser.patient.speech : GlobalConst.GetSystemUnityLocale();
                clientVer = ClientVer.v;
			}
		}

		/// <summary>
		/// Announces a store subscription. Unlike RegisterInAppPuchase, it has its own error
		/// handler, so the caller learns about failures through errCallback.
		/// </summary>
		public static IEnumerator RegisterSubscription(InAppPurchase.ProductKind productKind, InAppPurchase.SubscriptionKind subscription, SubscriptionInterval interval, Currency currency, Product product, Action successCallback, Action errCallback)
		{
			var request = new RegisterSubscriptionRequestHelper(productKind, subscription, interval, currency, product);

			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/announceSubscription", request,
				delegate (JsonData jsonData)
				{
					if (jsonData.Keys.Contains("LoginToken") && jsonData["LoginToken"] != null) {
                        General.UpdateLoginDataAfterAPICall(jsonData);
                    }
                    successCallback();
				},
				delegate (ConnectionError err)
				{
					// Removes a known server prefix so the log shows only the endpoint. For
					// example, UserDataServer() + "api/announceSubscription" becomes
					// "api/announceSubscription". A URL with neither prefix is logged unchanged.
					var ShortUrl = err.url;
					if (ShortUrl.StartsWith(APIServerAddrs.ClinicLogoServer())) ShortUrl = ShortUrl.Substring(APIServerAddrs.ClinicLogoServer().Length);
					if (ShortUrl.StartsWith(APIServerAddrs.UserDataServer())) ShortUrl = ShortUrl.Substring(APIServerAddrs.UserDataServer().Length);
					// Logs the response code of the failed request before handing control back to
					// the caller.
					Debug.LogError("error: WWWW(" + ShortUrl + ") failed with HTTP Status Code " + err.failedReq.responseCode.ToString());
					errCallback();
				}
			);
		}






		// ############################ begin License Codes ############################
		private class CashInLicCodeRequestHelper
		{
			/// <summary>
			/// Request body for api/cashInOnlineLicenseCode. It identifies the user by the current
			/// login token and by the kind of the user passed in.
			/// </summary>
			public string LoginToken;
			public string UserKind;
			public string LicCode;

			public string Lang;
			public string clientVer;

			public CashInLicCodeRequestHelper(HA_User user, string _LicCode)
			{
				LoginToken = General.LoginToken;
				UserKind = user.userKind.ToString();
				LicCode = _LicCode;

				// Takes the language from the user passed in, not from UserDataSaver directly,
				// with the same fallback to the system locale.
				Lang = user.patient != null && !string.IsNullOrEmpty(user.patient.speech) ? user.patient.speech : GlobalConst.GetSystemUnityLocale();
				clientVer = ClientVer.v;
			}
		}
			
		private class CheckLicenseCodeUseRequestHelper
		{
			/// <summary>
			/// Request body for api/isValidOnlineLicenseCode. It has no login token or user data
			/// and always uses the system locale, so it does not depend on a logged-in user.
			/// </summary>
			public string LicCode;
			
			public string Lang;
			public string clientVer;
			
			public CheckLicenseCodeUseRequestHelper(string _LicCode)
			{
				LicCode = _LicCode;
				
				Lang = GlobalConst.GetSystemUnityLocale();
				clientVer = ClientVer.v;
			}
		}
		
		/// <summary>
		/// Redeems a license code for the logged-in user. On success it reports the product kind,
		/// subscription interval and LengthMultiplier that the server unlocked.
		/// </summary>
		public static IEnumerator CashInLicenseCode(string LicCode, Action<InAppPurchase.ProductKind, SubscriptionInterval, int> successCallback, Action errCallback)
		{
			// Needs UserDataSaver.instance.loggedinUser to be set before the request is built.
			var request = new CashInLicCodeRequestHelper(UserDataSaver.instance.loggedinUser, LicCode);

			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/cashInOnlineLicenseCode", request,
				delegate (JsonData jsonData)
				{
					if (jsonData.Keys.Contains("LoginToken") && jsonData["LoginToken"] != null)
						General.UpdateLoginDataAfterAPICall(jsonData);

					// Stays ProductKind.None unless PurchaseKind is one of the three known server
					// names. B maps to HeadApp, C to NeuroVitalis and D to HAandNV.
					var investedProduct = InAppPurchase.ProductKind.None;
					string paymentKind = (string)jsonData["PurchaseKind"];
					if (paymentKind == "HeadAppHomePurchaseB")
						investedProduct = InAppPurchase.ProductKind.HeadApp;
					else if (paymentKind == "HeadAppHomePurchaseC")
						investedProduct = InAppPurchase.ProductKind.NeuroVitalis;
					else if (paymentKind == "HeadAppHomePurchaseD")
						investedProduct = InAppPurchase.ProductKind.HAandNV;
					// Uses Monthly as the default interval when GetEnumVal does not take one from
					// the response.
					var investedSubscriptionInterval = JSON.GetEnumVal<SubscriptionInterval>(jsonData, "SubscriptionInterval", SubscriptionInterval.Monthly);

					// The server's LengthMultiplier is passed unchanged as the callback's third
					// argument.
					int moneteryIndex = JSON.GetInt(jsonData, "LengthMultiplier");
					successCallback(investedProduct, investedSubscriptionInterval, moneteryIndex);
				},
				delegate (ConnectionError err)
				{
					var ShortUrl = err.url;
					if (ShortUrl.StartsWith(APIServerAddrs.ClinicLogoServer())) ShortUrl = ShortUrl.Substring(APIServerAddrs.ClinicLogoServer().Length);
					if (ShortUrl.StartsWith(APIServerAddrs.UserDataServer())) ShortUrl = ShortUrl.Substring(APIServerAddrs.UserDataServer().Length);
					Debug.LogError("error: WWWW(" + ShortUrl + ") failed with HTTP Status Code " + err.failedReq.responseCode.ToString());
					errCallback();
				}
			);
		}
		
		// Reports whether the license code is valid and still usable; any connection error counts as not usable.
		public static IEnumerator CheckLicenseCodeUse(string licCode, Action<bool> finishedCallback)
		{
			var request = new CheckLicenseCodeUseRequestHelper(licCode);
			
			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/isValidOnlineLicenseCode", request,
			     delegate (JsonData jsonData)
			     {
			     	// Reports false when the response has no IsValid value.
			     	finishedCallback(JSON.GetBoolOrDefault(jsonData, "IsValid", false));
			     },				   
			     delegate (ConnectionError ignored)
			     {
			     	finishedCallback(false);
			     }
			);
		}
		// ############################ end License Codes ############################

	

        private class CashInLicCodeByUserIDRequestHelper
        {
            /// <summary>
            /// Request body for api/cashInOnlineLicenseCodeByUserID. It names the user by ID and
            /// kind instead of by login token, and always uses the system locale.
            /// </summary>
            public string Lang;
            public string LicCode;
            public string UserID;
            public string UserKind;
            public string clientVer;

            public CashInLicCodeByUserIDRequestHelper(HA_DataID _userID, HA_UserKind _userKind, string _LicCode)
            {
                Lang = GlobalConst.GetSystemUnityLocale();
                LicCode = _LicCode;
                UserID = _userID.ToJsonValue();
                UserKind = _userKind.ToString();

                clientVer = ClientVer.v;
            }
        }

        /// <summary>
        /// Redeems a license code for a user given by ID and kind, without reading the logged-in
        /// user to build the request. The response handling matches CashInLicenseCode.
        /// </summary>
        public static IEnumerator CashInLicenseCodeByUserID(string LicCode, HA_DataID UserID, HA_UserKind UserKind, Action<InAppPurchase.ProductKind, SubscriptionInterval, int> successCallback, Action errCallback)
        {
            var request = new CashInLicCodeByUserIDRequestHelper(UserID, UserKind, LicCode);

            yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/cashInOnlineLicenseCodeByUserID", request,
                delegate (JsonData jsonData)
                {
                    if (jsonData.Keys.Contains("LoginToken") && jsonData["LoginToken"] != null)
                        General.UpdateLoginDataAfterAPICall(jsonData);

                    // Falls back to ProductKind.None when PurchaseKind is not one of the three
                    // known names.
                    var investedProduct = InAppPurchase.ProductKind.None;
                    string paymentKind = (string)jsonData["PurchaseKind"];
                    if (paymentKind == "HeadAppHomePurchaseB")
                        investedProduct = InAppPurchase.ProductKind.HeadApp;
                    else if (paymentKind == "HeadAppHomePurchaseC")
                        investedProduct = InAppPurchase.ProductKind.NeuroVitalis;
                    else if (paymentKind == "HeadAppHomePurchaseD")
                        investedProduct = InAppPurchase.ProductKind.HAandNV;
                    var investedSubscriptionInterval = JSON.GetEnumVal<SubscriptionInterval>(jsonData, "SubscriptionInterval", SubscriptionInterval.Monthly);

                    int moneteryIndex = JSON.GetInt(jsonData, "LengthMultiplier");
                    successCallback(investedProduct, investedSubscriptionInterval, moneteryIndex);
                },
                delegate (ConnectionError err)
                {
                    var ShortUrl = err.url;
                    if (ShortUrl.StartsWith(APIServerAddrs.ClinicLogoServer())) ShortUrl = ShortUrl.Substring(APIServerAddrs.ClinicLogoServer().Length);
                    if (ShortUrl.StartsWith(APIServerAddrs.UserDataServer())) ShortUrl = ShortUrl.Substring(APIServerAddrs.UserDataServer().Length);
                    Debug.LogError("error: WWWW(" + ShortUrl + ") failed with HTTP Status Code " + err.failedReq.responseCode.ToString());
                    errCallback();
                }
            );
        }







    } // end class Purchases
}
