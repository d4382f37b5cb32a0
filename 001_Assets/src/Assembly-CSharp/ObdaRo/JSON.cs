/*
 * Wraps UnityWebRequest in coroutines that send an optional JSON body and hand the reply to
 * callbacks in one of several forms: the raw request, text, parsed JsonData, a typed object, a
 * texture or a bare 204 acknowledgement. It also adds helpers that pull typed values out of
 * LitJson data. Every public request method ends in one of two private senders, one for buffered
 * replies and one for textures, which serialise the body, retry once on a network error and then
 * report through failCallback. Both senders share the static doAlternativeCertificateCheck flag,
 * so once the first network error sets it, every later request from either sender installs
 * AlternativeCertificateCheck. The returned IEnumerators must be iterated by the caller before any
 * callback runs.
 */
using UnityEngine.Networking;
using LitJson;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using UnityEngine;
using ScottGarland;

namespace ObdaRo {
	public static class JSON {
		// set to true after the first network error
		static bool doAlternativeCertificateCheck = false;

		/// <summary>
		/// Sends one request and retries at most once: a network error on retryCounter 0 turns on
		/// the certificate flag and yields a nested call with retryCounter 1. An HTTP error status,
		/// or a second network error, goes straight to failCallback, and without a failCallback the
		/// failure is silent. successCallback receives the request while it is still inside the
		/// using block, so it must read the response before returning rather than keep the request
		/// for later.
		/// </summary>
		static IEnumerator wwwJSONRequestHandleResponseObjWithRetry(
			string url,
			object postDataJSONObj,
			Action<UnityWebRequest> successCallback,
			Action<ConnectionError> failCallback = null,
			string httpVerb = "POST",
			Dictionary<string, string> additionalHttpHeaders = null,
			int retryCounter = 0
		) {
			string postDataJSON = "";
			byte[] body = null;
			// A null body object means no upload handler and no Content-Type header, which is how
			// GET requests go out.
			bool hasBodyData = postDataJSONObj != null;
			if (hasBodyData) {
				postDataJSON = JsonMapper.ToJson (postDataJSONObj);
				body = Encoding.UTF8.GetBytes (postDataJSON);
			}

			using (var req = new UnityWebRequest (url, httpVerb)) {
				if (doAlternativeCertificateCheck) {
					req.certificateHandler = new AlternativeCertificateCheck();
				}

				if (hasBodyData) {
					// set the body
					req.uploadHandler = new UploadHandlerRaw (body);
					req.SetRequestHeader ("Content-Type", "application/json");
				}

				// A buffer download handler is always set so callbacks can read
				// downloadHandler.text.
				req.downloadHandler = new DownloadHandlerBuffer ();
				if (additionalHttpHeaders != null) {
					foreach (var headerKey in additionalHttpHeaders.Keys) {
						req.SetRequestHeader (headerKey, additionalHttpHeaders [headerKey]);
					}
				}

				yield return req.SendWebRequest ();

				// error while sending request
				if (req.isNetworkError || req.isHttpError) {
					// Only a network-level failure on the first attempt is retried; the nested
					// call rebuilds the body from postDataJSONObj and runs to completion before
					// this coroutine finishes.
					if (req.isNetworkError && retryCounter == 0) {
						JSON.doAlternativeCertificateCheck = true;

						yield return JSON.wwwJSONRequestHandleResponseObjWithRetry (
							url, postDataJSONObj,
							successCallback, failCallback, httpVerb, additionalHttpHeaders,
							retryCounter + 1
						);
					} else if (failCallback != null) {
						failCallback (new ConnectionError (url, req));
					}
				} else {
					successCallback (req);
				}
			}
		}

		/// <summary>
		/// Public entry point that fixes retryCounter at 0, so the single retry is always
		/// available.
		/// </summary>
		public static IEnumerator wwwJSONRequestHandleResponseObj(
			string url,
			object postDataJSONObj,
			Action<UnityWebRequest> successCallback,
			Action<ConnectionError> failCallback = null,
			string httpVerb = "POST",
			Dictionary<string, string> additionalHttpHeaders = null
		) {
			yield return JSON.wwwJSONRequestHandleResponseObjWithRetry(
				url, postDataJSONObj,
				successCallback, failCallback, httpVerb, additionalHttpHeaders,
				0
			);
		}

		/// <summary>
		/// Passes the reply body as a string; a successful status with an empty body is routed to
		/// failCallback instead of successCallback.
		/// </summary>
		public static IEnumerator wwwJSONRequestTxtResponse(
			string url,
			object postDataJSONObj,
			Action<string> successCallback,
			Action<ConnectionError> failCallback = null,
			string httpVerb = "POST",
			Dictionary<string, string> additionalHttpHeaders = null
		) {
			yield return wwwJSONRequestHandleResponseObj (
				url, postDataJSONObj,
				(UnityWebRequest resp) => {
					string txt = resp.downloadHandler.text;

					if (!string.IsNullOrEmpty (txt)) {
						successCallback (txt);
					} else if (failCallback != null) {
						failCallback (new ConnectionError (url, resp));
					}
				},
				failCallback,
				httpVerb,
				additionalHttpHeaders
			);
		}

		/// <summary>
		/// Parses the reply with JsonMapper.ToObject; empty text or a parse exception both end in
		/// failCallback, and a parse exception also logs its message. This overload always uses
		/// POST with no extra headers.
		/// </summary>
		public static IEnumerator wwwJSONRequestJSONResponse(
			string url,
			object postDataJSONObj,
			Action<JsonData> successCallback,
			Action<ConnectionError> failCallback = null
		) {
			yield return wwwJSONRequestHandleResponseObj (
				url, postDataJSONObj,
				(UnityWebRequest resp) => {
					string txt = resp.downloadHandler.text;
					if (string.IsNullOrEmpty (txt)) {
						if (failCallback != null)
							failCallback (new ConnectionError (url, resp));
						return;
					}
					JsonData json = null;
					try {
						json = JsonMapper.ToObject (txt);
					} catch (Exception e) { 
						Debug.LogError ("error: DeJSON(" + url + ") failed: " + e.Message);
						if (failCallback != null)
							failCallback (new ConnectionError (url, resp));
						return;
					}
					successCallback (json);
				},
				failCallback
			);
		}
		

		/// <summary>
		/// Logs the failed URL together with the HTTP status code of the failed request, with the
		/// configured server prefix stripped: first the ClinicLogoServer prefix, then the
		/// UserDataServer prefix.
		/// </summary>
		public static void DefaultErrorHandler(ConnectionError err) {
			string actualServerAddrUrl = err.url;
			if (actualServerAddrUrl.StartsWith (APIServerAddrs.ClinicLogoServer ())) {
				actualServerAddrUrl = actualServerAddrUrl.Substring (APIServerAddrs.ClinicLogoServer ().Length);
			}
			if (actualServerAddrUrl.StartsWith (APIServerAddrs.UserDataServer ())) {
				actualServerAddrUrl = actualServerAddrUrl.Substring (APIServerAddrs.UserDataServer ().Length);
			}
			Debug.LogError ("error: WWWW(" + actualServerAddrUrl + ") failed with HTTP Status Code " + err.failedReq.responseCode);
		}

		/// <summary>
		/// Accepts JSON ints directly and rounds doubles with Math.Round, which rounds halves to
		/// even, so 2.5 gives 2 and 3.5 gives 4; any other type, including long, throws
		/// NotImplementedException.
		/// </summary>
		public static int GetInt(JsonData data, string propertyName) {
			if (data [propertyName].GetJsonType () == JsonType.Int) {
				return (int)data [propertyName];
			} else if (data [propertyName].GetJsonType () == JsonType.Double) {
				double num = (double)data [propertyName];
				return (int)Math.Round (num);
			} else
				throw new NotImplementedException();
		}

		public static bool GetBool(JsonData data, string propertyName) {
			return (bool)data [propertyName];
		}

		/// <summary>
		/// Checks Keys first, so an absent property yields defaultVal; a present property of
		/// another type is still cast and is not replaced by the default.
		/// </summary>
		public static bool GetBoolOrDefault(JsonData data, string propertyName, bool defaultVal) {
			if (data.Keys.Contains (propertyName))
				return (bool)data [propertyName];
			else
				return defaultVal; 
		}

		/// <summary>
		/// Same key check as GetBoolOrDefault, applied to strings.
		/// </summary>
		public static string GetStringOrDefault(JsonData data, string propertyName, string defaultVal) {
			if (data.Keys.Contains (propertyName))
				return (string)data [propertyName];
			else
				return defaultVal; 
		}

        /// <summary>
        /// Builds a BigInteger from an int, a long or a numeric string, so values beyond long range
        /// can arrive as strings; doubles and other types throw NotImplementedException.
        /// </summary>
        public static BigInteger GetBigInt(JsonData data, string propertyName) {
            if (data[propertyName].GetJsonType() == JsonType.Int) {
                return new BigInteger((long)(int) data[propertyName]);
            } else if (data[propertyName].GetJsonType() == JsonType.Long) {
                return new BigInteger((long)data[propertyName]);
            } else if (data[propertyName].GetJsonType() == JsonType.String) {
                string str = (string)data[propertyName];
                return new BigInteger(str);
            }
            else {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Same conversion as the property overload, reading an array element by index.
        /// </summary>
        public static BigInteger GetBigInt(JsonData data, int arrayIdx) {
            if (data[arrayIdx].GetJsonType() == JsonType.Int) {
                return new BigInteger((long)(int)data[arrayIdx]);
            }
            else if (data[arrayIdx].GetJsonType() == JsonType.Long) {
                return new BigInteger((long)data[arrayIdx]);
            }
            else if (data[arrayIdx].GetJsonType() == JsonType.String) {
                string str = (string)data[arrayIdx];
                return new BigInteger(str);
            }
            else {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Widens int and long values to double; strings and other types throw
        /// NotImplementedException whose message is the JsonType name.
        /// </summary>
        public static double GetDouble(JsonData data, string propertyName) {
			if (data [propertyName].GetJsonType () == JsonType.Int) {
				return (int)data [propertyName];
			} else if (data [propertyName].GetJsonType () == JsonType.Long) {
				return (long)data [propertyName];
			} else if (data [propertyName].GetJsonType () == JsonType.Double) {
				return (double)data [propertyName];
			} else
				throw new NotImplementedException(data[propertyName].GetJsonType().ToString());
		}

		public static double GetDouble(JsonData data, int listIdx) {
			if (data [listIdx].GetJsonType () == JsonType.Int) {
				return (int)data [listIdx];
			} else if (data [listIdx].GetJsonType () == JsonType.Long) {
				return (long)data [listIdx];
			} else if (data [listIdx].GetJsonType () == JsonType.Double) {
				return (double)data [listIdx];
			} else
				throw new NotImplementedException(data[listIdx].GetJsonType().ToString());
		}

		/// <summary>
		/// Like GetDouble, but a JSON double is narrowed to float, so precision beyond about seven
		/// significant digits is lost.
		/// </summary>
		public static float GetFloat(JsonData data, string propertyName) {
			if (data [propertyName].GetJsonType () == JsonType.Int) {
				return (int)data [propertyName];
			} else if (data [propertyName].GetJsonType () == JsonType.Long) {
				return (long)data [propertyName];
			} else if (data [propertyName].GetJsonType () == JsonType.Double) {
				return (float)((double)data [propertyName]);
			} else
				throw new NotImplementedException(data[propertyName].GetJsonType().ToString());
		}

		public static float GetFloat(JsonData data, int listIdx) {
			if (data [listIdx].GetJsonType () == JsonType.Int) {
				return (int)data [listIdx];
			} else if (data [listIdx].GetJsonType () == JsonType.Long) {
				return (long)data [listIdx];
			} else if (data [listIdx].GetJsonType () == JsonType.Double) {
				return (float)((double)data [listIdx]);
			} else
				throw new NotImplementedException(data[listIdx].GetJsonType().ToString());
		}

		public static DateTime GetDateTime(JsonData data, string propertyName) {
			return JSON.GetDateTime ((string)data [propertyName]);
		}

		/// <summary>
		/// Rewrites an ISO 8601 timestamp so its fractional seconds have exactly the seven digits
		/// the round-trip "o" pattern expects, then parses it with ParseExact. Any exception,
		/// including the NotImplementedException thrown for bad indices, is logged and turned into
		/// DateTime.MinValue, so callers must treat MinValue as a parse failure.
		/// </summary>
		public static DateTime GetDateTime(string dateStr) {
			try {
				int zIdx = dateStr.IndexOf ('Z');

				int plusIdx = dateStr.IndexOf ('+');
				int periodIdx = dateStr.IndexOf ('.');
				
				bool hasFracSecs = periodIdx >= 0;
				
				int fracSecsStart;
				// Without a period the time part must sit at indices 11 to 18 as HH:mm:ss, and the
				// fraction is then inserted at index 19, right after the seconds.
				if (!hasFracSecs) {
					// fractional seconds are missing, check the time part first
					bool doesNotLookLikeGoodRet =
						dateStr.Length < 19
						|| dateStr[13] != ':'
						|| dateStr[16] != ':'
						|| !Char.IsDigit(dateStr[11])
						|| !Char.IsDigit(dateStr[12])
						|| !Char.IsDigit(dateStr[14])
						|| !Char.IsDigit(dateStr[15])
						|| !Char.IsDigit(dateStr[17])
						|| !Char.IsDigit(dateStr[18])
						;
					if (doesNotLookLikeGoodRet) {
						Debug.LogFormat ("Unexpected input A in GetDateTime({0}). {1} {2} Attempting to parse anyways.", new object[]{dateStr, periodIdx});
						return DateTime.ParseExact(dateStr, "o", null);
					}

					fracSecsStart = 19;
				} else {
					fracSecsStart = periodIdx + 1;
				}

				// fracSecsEnd starts at the string end when a fraction exists and at -1 otherwise;
				// a Z or a + moves it to that character.
				int fracSecsEnd = hasFracSecs ? dateStr.Length : -1;

				if (zIdx >= 0)
					fracSecsEnd = zIdx;
				if (plusIdx >= 0)
					fracSecsEnd = plusIdx;
				
				// special handling for negative offset
				if (zIdx < 0 && plusIdx < 0) {
					// With no Z or +, a hyphen after the fraction start, or exactly at index 19
					// when there is no fraction, is taken as a negative offset; the date's own
					// hyphens lie before index 19 and are ignored.
					int minusIdx = dateStr.LastIndexOf ('-');
					if (hasFracSecs ? minusIdx > fracSecsStart : minusIdx == fracSecsStart) {
						fracSecsEnd = minusIdx;
					}
				}

				if (hasFracSecs) {
					bool doesNotLookLikeGoodFracSecsIndices =
						fracSecsStart <= 0
						|| fracSecsEnd <= 0
						|| fracSecsStart >= dateStr.Length
						|| fracSecsEnd >= dateStr.Length + 1
						|| fracSecsEnd <= fracSecsStart;

					if (doesNotLookLikeGoodFracSecsIndices) {
						Debug.LogError (String.Format ("Error: bad indices in GetDateTime({0}): {1} {2}", dateStr, fracSecsStart, fracSecsEnd));
						throw new NotImplementedException ();
					}
				} else {
					// Without a fraction or offset, for example a 19-character string ending at
					// the seconds, fracSecsEnd is still -1 and the string is parsed unchanged.
					bool doesNotLookLikeGoodEndIndex =
						fracSecsEnd <= 0
						|| fracSecsStart >= dateStr.Length
						|| fracSecsEnd >= dateStr.Length;

					if (doesNotLookLikeGoodEndIndex) {
						// fractional seconds are missing
						Debug.LogFormat ("Unexpected input B in GetDateTime({0}). + {1} Z {2} end {3} len {4} Attempting to parse anyways.", new object[]{dateStr, plusIdx, zIdx, fracSecsEnd, dateStr.Length});
						return DateTime.ParseExact(dateStr, "o", null);
					}
				}

				int fracSecsLen = fracSecsEnd - fracSecsStart;
				// Seven or more digits are passed unchanged to ParseExact.
				if (fracSecsLen >= 7) {
					return DateTime.ParseExact(dateStr, "o", null);
				}

                // Example: for yyyy-MM-ddTHH:mm:ss.123Z the period is at 19, so fracSecsStart is
                // 20 and fracSecsEnd is the Z at 23; 123 is padded to 1230000 and the Z is
                // appended again. For yyyy-MM-ddTHH:mm:ssZ, fracSecsStart is 19, the length is 0,
                // and .0000000 is inserted before the Z.
                string fracSecsPart = dateStr.Substring (fracSecsStart, fracSecsLen);
				for (; fracSecsPart.Length < 7; fracSecsPart += "0");

				if (!hasFracSecs)
					fracSecsPart = "." + fracSecsPart;

				string remainingDateStr = dateStr.Substring (0, fracSecsStart)
				                                            + fracSecsPart;
				if (fracSecsEnd != dateStr.Length) {
					remainingDateStr += dateStr.Substring (fracSecsEnd, dateStr.Length - fracSecsEnd);
				}

				return DateTime.ParseExact(remainingDateStr, "o", null);
			} catch (Exception e) {
				Debug.LogError (String.Format("Exception at JSON.GetDateTime({0}), message: {1}", dateStr, e.Message));
				return DateTime.MinValue;
			}
		}

		/// <summary>
		/// Enum.Parse is case-sensitive; any exception from reading, casting or parsing the element
		/// returns fallback.
		/// </summary>
		public static T GetEnumVal<T>(JsonData data, int listIdx, T fallback) {
			try {
				return (T)Enum.Parse(typeof(T), (string)data[listIdx]);
			} catch {
				return fallback;
			}
		}

		/// <summary>
		/// An absent key returns fallback without attempting the parse; otherwise this behaves like
		/// the index overload.
		/// </summary>
		public static T GetEnumVal<T>(JsonData data, string propertyName, T fallback) {
			if (!data.Keys.Contains (propertyName))
				return fallback;
			try {
				return (T)Enum.Parse(typeof(T), (string)data[propertyName]);
			} catch {
				return fallback;
			}
		}

		/// <summary>
		/// Not an iterator itself: it returns the inner coroutine. When T is JsonData the parsed
		/// value is passed through; otherwise it is serialised back to text and mapped onto T with
		/// JsonMapper.ToObject&lt;T&gt;.
		/// </summary>
		public static IEnumerator wwwGetRequestJSONResponse<T>(string url, Action<T> successCallback, Action<ConnectionError> failCallback = null)
		{
			return wwwGetRequestJSONResponse(url, json => successCallback(json is T t ? t : JsonMapper.ToObject<T>(JsonMapper.ToJson(json))), failCallback);
		}

		/// <summary>
		/// Calls the buffered sender directly with GET, no body and no extra headers; an empty
		/// reply or a parse failure is logged and reported through failCallback.
		/// </summary>
		public static IEnumerator wwwGetRequestJSONResponse(
			string url,
			Action<JsonData> successCallback,
			Action<ConnectionError> failCallback = null
		) 
		{
			yield return wwwJSONRequestHandleResponseObjWithRetry (
				url: url,
				postDataJSONObj: null,

				successCallback: (UnityWebRequest req) => {
					string str = req.downloadHandler.text;
					if (String.IsNullOrEmpty (str)) {
						Debug.LogError ("error: DeJSON(" + url + ") failed: empty str");
						if (failCallback != null)
							failCallback (new ConnectionError (url, req));
						return;
					}

					JsonData json = null;
					try {
						json = JsonMapper.ToObject (str);

					} catch (Exception e) { 
						Debug.LogError ("error: DeJSON(" + url + ") failed: " + e.Message);
						if (failCallback != null)
							failCallback (new ConnectionError (url, req));
						return;
					}

					successCallback (json);
				},
				failCallback: failCallback,
				httpVerb: "GET",
				additionalHttpHeaders: null,
				retryCounter: 0
			);
		}

		/// <summary>
		/// Texture variant of the buffered sender: same body handling, certificate flag and single
		/// retry on a network error, but it takes no extra headers and uses a
		/// DownloadHandlerTexture, whose texture is handed to successCallback.
		/// </summary>
		static IEnumerator wwwJSONRequestImageResponseWithRetry(
			string url,
			object postDataJSONObj,
			Action<Texture> successCallback,
			Action<ConnectionError> failCallback = null,
			string httpVerb = "POST",
			int retryCounter = 0
		) {
			string postDataJSON = "";
			byte[] body = null;
			bool hasBodyData = postDataJSONObj != null;
			if (hasBodyData) {
				postDataJSON = JsonMapper.ToJson (postDataJSONObj);
				body = Encoding.UTF8.GetBytes (postDataJSON);
			}

			using (var req = new UnityWebRequest (url, httpVerb)) {
				if (doAlternativeCertificateCheck) {
					req.certificateHandler = new AlternativeCertificateCheck();
				}

				if (hasBodyData) {
					// set the body
					req.uploadHandler = new UploadHandlerRaw (body);
					req.SetRequestHeader ("Content-Type", "application/json");
				}

				var downloadHandlerTexture = new DownloadHandlerTexture ();
				req.downloadHandler = downloadHandlerTexture;
				yield return req.SendWebRequest ();

				// error while sending request
				if (req.isNetworkError || req.isHttpError) {
					if (req.isNetworkError && retryCounter == 0) {
						JSON.doAlternativeCertificateCheck = true;

						yield return JSON.wwwJSONRequestImageResponseWithRetry (
							url, postDataJSONObj,
							successCallback, failCallback, httpVerb,
							retryCounter + 1
						);
					} else if (failCallback != null) {
						failCallback (new ConnectionError (url, req));
					}
				} else {
					successCallback (downloadHandlerTexture.texture);
					downloadHandlerTexture = null;
				}
			}
		}


		public static IEnumerator wwwJSONRequestImageResponse(
			string url,
			object postDataJSONObj,
			Action<Texture> successCallback,
			Action<ConnectionError> failCallback = null,
			string httpVerb = "POST"
		) {
			yield return JSON.wwwJSONRequestImageResponseWithRetry(
				url, postDataJSONObj,
				successCallback, failCallback, httpVerb,
				0
			);
		}

		/// <summary>
		/// Only status 204 counts as success; any other successful status, such as 200, calls
		/// failCallback with a ConnectionError built from the URL and a null request instead of the
		/// response.
		/// </summary>
		public static IEnumerator wwwJSONRequestEmptyResponse(
			string url,
			object postDataJSONObj,
			Action successCallback,
			Action<ConnectionError> failCallback = null
		) {
			yield return wwwJSONRequestHandleResponseObj (
				url, postDataJSONObj,
				(UnityWebRequest resp) => {
					if (resp.responseCode == 204) {
						successCallback ();
					} else if (failCallback != null) {
						failCallback (new ConnectionError (url, null));
					}
				},
				failCallback
			);
		}
	}
}
