/*
 * Asks the user-data server for web purchase and subscription URLs, payment countries,
 * subscription plans and prices, and manual invoices. The two URL methods first read the user by
 * login token and then post a request built from that user. UpdatePurchaseCountries and
 * UpdatePrices write shared static state in PaymentCountry and PurchasePrices. They replace each
 * value only when the response actually holds data for it, so earlier values survive partial
 * responses. All methods are IEnumerators and do nothing until they are iterated.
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
		public const int LEN_OF_LICENSECODE = 6;

		/// <summary>
		/// Returns the module names for a product kind, in the order Attention, Memory, Everyday,
		/// Aphasia, with NeuroVitalis added for NeuroVitalis and HAandNV. Any other kind falls out
		/// of the switch and throws.
		/// </summary>
		private static List<string> ProductKind2ToByList(InAppPurchase.ProductKind productKind)
		{
			switch (productKind)
			{
				case InAppPurchase.ProductKind.HeadApp:
					var l1 = new List<string>();
					l1.Add("Attention");
					l1.Add("Memory");
					l1.Add("Everyday");
					l1.Add("Aphasia");
					return l1;
				case InAppPurchase.ProductKind.NeuroVitalis:
					var l2 = new List<string>();
					l2.Add("NeuroVitalis");
					return l2;
				case InAppPurchase.ProductKind.HAandNV:

					var l3 = new List<string>();
					l3.Add("Attention");
					l3.Add("Memory");
					l3.Add("Everyday");
					l3.Add("Aphasia");
					l3.Add("NeuroVitalis");
					return l3;
			}
			throw new Exception();
		}

		//Helper class for GetModuleGroupPurchaseURL()
		private class PurchaseModuleRequestHelper
		{
			public string LoginToken;
			/// <summary>
			/// Identifies the paying user by ID and e-mail from the freshly read user record.
			/// </summary>
			public string PayingUserID;
			public string PayingUserEmail;
			public string UserKind;
			public List<string> ToBuy;
			public string PurchaseRegion;
			public string Currency;

			public string Lang;
			public string clientVer;


			public PurchaseModuleRequestHelper(HA_User user, Currency currency, InAppPurchase.ProductKind productKind, PurchaseRegion purchaseRegion)
			{
				LoginToken = General.LoginToken;
				PayingUserID = user.userID.ToJsonValue();
				PayingUserEmail = user.userEmail;
                // Always sends the patient kind. GetModuleGroupPurchaseURL builds this helper only
                // after checking that the user is a patient.
                UserKind = HA_UserKind.ukPatient.ToString();
				ToBuy = ProductKind2ToByList(productKind);
				PurchaseRegion = purchaseRegion.ToString();
				Currency = currency.ToString();

				Lang = user.patient != null && !string.IsNullOrEmpty(user.patient.speech) ? user.patient.speech : GlobalConst.GetSystemUnityLocale();
				clientVer = ClientVer.v;
			}
		}
		
		// Purchase (!= subscription-purchase) all application modules of a given product fro HA_User [user] in a given currency for a given purchase region.
		public static IEnumerator GetModuleGroupPurchaseURL(InAppPurchase.ProductKind productKind, Currency currency, PurchaseRegion purchaseRegion, Action<string> successCallback, Action errCallback)
		{
			//Fetch user first - we need userID here
			HA_User user = null;
			// The error delegate is empty, so a failed read just leaves user null. The check below
			// then handles it.
			yield return General.ReadUserByLoginToken(General.LoginToken,
				delegate (ReadUserSuccessResult res)
				{
					user = res.user;
				},
				delegate ()
				{
				});

			//if error while fetching or not a patient - notify & abort.
			if (user == null || user.userKind != HA_UserKind.ukPatient)
			{
				// Reports failure when the read failed or the user is not a patient, and sends no
				// purchase request.
				errCallback();
				yield break;
			}

			var request = new PurchaseModuleRequestHelper(user, currency, productKind, purchaseRegion);
			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/getModuleGroupPurchaseURL", request,
				delegate (JsonData jsonData)
				{
					if (jsonData.Keys.Contains("LoginToken") && jsonData["LoginToken"] != null) {
                        General.UpdateLoginDataAfterAPICall(jsonData);
                    }

					// The URL from the response is passed on unchanged.
					string url = (string)jsonData["URL"];
					successCallback(url);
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


		//Helper class for GetModuleGroupSubscriptionURL()
		private class SubscribeModuleRequestHelper
		{
			public string LoginToken;
			public string PayingUserID;
			public string PayingUserEmail;
			public string UserKind;
			public List<string> ToBuy;
			public string PurchaseRegion;
			public int NumPatients;
			public string Interval;
			public string Currency;

			public string Lang;
			public string clientVer;

			public SubscribeModuleRequestHelper(HA_User user, Currency currency, int NumPatients, SubscriptionInterval interval, InAppPurchase.ProductKind productKind, PurchaseRegion purchaseRegion)
			{
				LoginToken = General.LoginToken;
				PayingUserID = user.userID.ToJsonValue();
				PayingUserEmail = user.userEmail;
				// Unlike the purchase request, this sends the user's own kind, because
				// GetModuleGroupSubscriptionURL does not restrict the user kind.
				UserKind = user.userKind.ToString();
				Currency = currency.ToString();

				Lang = user.patient != null && !string.IsNullOrEmpty(user.patient.speech) ? user.patient.speech : GlobalConst.GetSystemUnityLocale();
				ToBuy = ProductKind2ToByList(productKind);
				PurchaseRegion = purchaseRegion.ToString();
				this.NumPatients = NumPatients;
				// Converts to the server name, for example Annual to "Year1". Any other interval
				// throws while the request is being built.
				this.Interval = interval.ToApiServerName();
				clientVer = ClientVer.v;
			}
		}

		// Subscription purchase of all application modules of a given product for the logged-in user in a given currency, interval and purchase region.
		public static IEnumerator GetModuleGroupSubscriptionURL(SubscriptionInterval interval, Currency currency, InAppPurchase.ProductKind productKind, PurchaseRegion purchaseRegion, Action<string> successCallback, Action errCallback)
		{
			//Fetch user first - we need userID here
			HA_User user = null;
			yield return General.ReadUserByLoginToken(General.LoginToken,
				delegate (ReadUserSuccessResult res)
				{
					user = res.user;
				},
				delegate ()
				{
				});

			//if error while fetching - notify & abort.
			if (user == null)
			{
				errCallback();
				yield break;
			}
			
			// Always sends NumPatients as 10, whatever the user or product.
			var request = new SubscribeModuleRequestHelper(user, currency, 10, interval, productKind, purchaseRegion);
			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/getModuleGroupSubscriptionURL", request,
				delegate (JsonData jsonData)
				{
					if (jsonData.Keys.Contains("LoginToken") && jsonData["LoginToken"] != null) {
                        General.UpdateLoginDataAfterAPICall(jsonData);
                    }

					string url = (string)jsonData["URL"];
					successCallback(url);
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


		/// <summary>
		/// Downloads the payment country list into PaymentCountry.AllCountries. Errors go to
		/// DefaultErrorHandler and leave the current list as it is.
		/// </summary>
		public static IEnumerator UpdatePurchaseCountries()
		{
			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/readPaymentCountries", new UpdatePurchaseCountriesRequestHelper(),
				delegate (JsonData jsonData)
				{
					if (jsonData.Keys.Contains("LoginToken") && jsonData["LoginToken"] != null) {
                        General.UpdateLoginDataAfterAPICall(jsonData);
                    }
					
					JsonData List = jsonData["List"];
					var AllCountriesTmp = new List<PaymentCountry>();
					// Builds the new list in a temporary variable, so a parse exception in the
					// loop leaves the shared list unchanged.
					for (int i = 0; i < List.Count; i++)
					{
						AllCountriesTmp.Add(new PaymentCountry(List[i]));
					}
					
					// Only replaces the list when more than one country was parsed. An empty or
					// single-entry response keeps the previous list.
					if (AllCountriesTmp.Count > 1) PaymentCountry.AllCountries = AllCountriesTmp;
				},
				JSON.DefaultErrorHandler
			);
		}

		//Helper class for UpdatePurchaseCountries() and UpdatePrices()
		private class UpdatePurchaseCountriesRequestHelper
		{
			public string LoginToken;
			public string Lang;
			public string LocalDataDT;
			public string clientVer;
			public string FakeGeoIP;
			
			public UpdatePurchaseCountriesRequestHelper()
			{
				LoginToken = General.LoginToken;
				Lang = UserDataSaver.instance.loggedinUser.patient != null && !string.IsNullOrEmpty(UserDataSaver.instance.loggedinUser.patient.speech) ? UserDataSaver.instance.loggedinUser.patient.speech : GlobalConst.GetSystemUnityLocale();
				// Sends the timestamp of the locally held country list along with the request.
				LocalDataDT = PaymentCountry.AllCountriesDT;
				clientVer = ClientVer.v;
				FakeGeoIP = "".ToUpper();
			}
		}

		/// <summary>
		/// One subscription plan from the server. The short JSON keys are "n" for the API name, "i"
		/// for the interval, "k" for the product kind, and "e" and "u" for the EUR and USD prices
		/// as integers.
		/// </summary>
		public class HeadAppSubscriptionPlan
		{
			public string ApiName { get; private set; }
			public SubscriptionInterval Interval { get; private set; }
			public InAppPurchase.ProductKind ProductKind { get; private set; }
			public Dictionary<Currency, int> Price { get; private set; }
			
			public HeadAppSubscriptionPlan(JsonData jsonDict)
			{
				ApiName = (string)jsonDict["n"];
				string interval = (string)jsonDict["i"];
				// Throws for an interval name other than Month1, Month3 or Year1. In UpdatePrices
				// this stops the success handler before any price is stored.
				Interval = SubscriptionIntervalExtensions.FromApiServerName(interval);
				// Uses ProductKind.None as the default product kind when GetEnumVal does not take
				// one from "k".
				ProductKind = JSON.GetEnumVal<InAppPurchase.ProductKind>(jsonDict, "k", InAppPurchase.ProductKind.None);
				Price = new Dictionary<Currency, int>();

				// Both price keys are read straight from the JSON, so each plan must carry "e" and
				// "u".
				Price.Add(Currency.EUR, (int) jsonDict["e"]);
				Price.Add(Currency.USD, (int) jsonDict["u"]);
			}
		}



	    //Helper class for RequestManualPurchaseInvoice()
	    private class ManualPurchaseInvoiceRequestHelper
	    {
	        /// <summary>
	        /// Request body for api/requestManualPurchaseInvoice. The price is not taken from the
	        /// data passed in.
	        /// </summary>
	        public string LoginToken;
	        public List<string> ToBuy;
	        public bool ReucurringPayment;
            public string Currency;
	        public string Price;

	        public string Lang;
	        public string clientVer;

	        public ManualPurchaseInvoiceRequestHelper(HA_User user, InAppPurchase.ProductKind productKind, bool _ReucurringPayment, Currency currency)
	        {
	            LoginToken = General.LoginToken;
	            ToBuy = ProductKind2ToByList(productKind);
				ReucurringPayment = _ReucurringPayment;
                this.Currency = currency.ToString();
	            Price = "(not sent anymore)";

				Lang = user.patient != null && !string.IsNullOrEmpty(user.patient.speech) ? user.patient.speech : GlobalConst.GetSystemUnityLocale();
				clientVer = ClientVer.v;
			}
	    }

		/// <summary>
		/// Downloads subscription plans, single-purchase prices, manual invoice fees and the
		/// purchase region into the static fields of PurchasePrices. It reuses the country request
		/// helper as its body.
		/// </summary>
		public static IEnumerator UpdatePrices()
		{
			var request = new UpdatePurchaseCountriesRequestHelper();
			request.LoginToken = General.LoginToken;

			request.Lang = UserDataSaver.instance.loggedinUser.patient != null && !string.IsNullOrEmpty(UserDataSaver.instance.loggedinUser.patient.speech) ? UserDataSaver.instance.loggedinUser.patient.speech : GlobalConst.GetSystemUnityLocale();
			request.clientVer = ClientVer.v;

			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/readSubscriptionPlansAndHomePrices", request,
				delegate (JsonData jsonData)
				{
					if (jsonData.Keys.Contains("LoginToken") && jsonData["LoginToken"] != null)
						General.UpdateLoginDataAfterAPICall(jsonData);

					JsonData subscriptions = jsonData["Subscriptions"];
					var downloadedSubscriptions = new List<Purchases.HeadAppSubscriptionPlan>();
					for (int i = 0; i < subscriptions.Count; i++)
					{
						downloadedSubscriptions.Add(new Purchases.HeadAppSubscriptionPlan(subscriptions[i]));
					}
					// Keeps the previous plans when the response lists none.
					if (downloadedSubscriptions.Count > 0) PurchasePrices.downloadedSubscriptions = downloadedSubscriptions;

					var anyPriceUpdated = false;
					var downloadedSinglePurchasePriceCurrency = new Dictionary<Currency, int>();
					var singlePurchaseDict = jsonData["SinglePurchasePrices"];
					// Replaces the whole dictionary when at least one currency is present. For
					// example, a response with only "EUR": 4900 stores a dictionary holding just
					// EUR, and any earlier USD price is dropped.
					if (singlePurchaseDict.Keys.Contains("EUR"))
					{
						anyPriceUpdated = true;
						downloadedSinglePurchasePriceCurrency.Add(Currency.EUR, JSON.GetInt(singlePurchaseDict, "EUR"));
					}
					if (singlePurchaseDict.Keys.Contains("USD"))
					{
						anyPriceUpdated = true;
						downloadedSinglePurchasePriceCurrency.Add(Currency.USD, JSON.GetInt(singlePurchaseDict, "USD"));
					}
					if (anyPriceUpdated) PurchasePrices.downloadedSinglePurchasPrices = downloadedSinglePurchasePriceCurrency;

					// Resets the flag so the fee dictionary is replaced only if the fee object
					// itself holds a currency.
					anyPriceUpdated = false;
					var downloadedManualInvoiceFees = new Dictionary<Currency, int>();
                    var maunalInvoiceFeesDict = jsonData["SinglePurchaseManualInvoiceFees"];
                    if (maunalInvoiceFeesDict.Keys.Contains("USD"))
                    {
                        anyPriceUpdated = true;
                        downloadedManualInvoiceFees.Add(Currency.USD, (int)maunalInvoiceFeesDict["USD"]);
                    }
                    if (maunalInvoiceFeesDict.Keys.Contains("EUR"))
                    {
                        anyPriceUpdated = true;
                        downloadedManualInvoiceFees.Add(Currency.EUR, (int)maunalInvoiceFeesDict["EUR"]);
                    }
                    if (anyPriceUpdated) PurchasePrices.downloadedManualInvoiceFees = downloadedManualInvoiceFees;


					// The region is updated only when the response names one. FutureValue is the
					// default passed to GetEnumVal.
					if (jsonData.Keys.Contains("PurchaseRegion"))
					{
						PurchasePrices.purchaseRegion = JSON.GetEnumVal(jsonData, "PurchaseRegion", PurchaseRegion.FutureValue); 
					}
				},
				JSON.DefaultErrorHandler
			);
		}

	    /// <summary>
	    /// Asks the server for a manual invoice for the logged-in user. successCallback runs only
	    /// on success, and failures go to DefaultErrorHandler.
	    /// </summary>
	    public static IEnumerator RequestManualPurchaseInvoice(InAppPurchase.ProductKind productKind, bool ReucurringPayment, Currency currency, Action successCallback)
	    {
	        var request = new ManualPurchaseInvoiceRequestHelper(UserDataSaver.instance.loggedinUser, productKind, ReucurringPayment, currency);
	        yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/requestManualPurchaseInvoice", request,
	            delegate (JsonData jsonData)
	            {
	                if (jsonData.Keys.Contains("LoginToken") && jsonData["LoginToken"] != null)
	                    General.UpdateLoginDataAfterAPICall(jsonData);

	                successCallback();
	            },
	            JSON.DefaultErrorHandler
	        );
	    }
	}
}
