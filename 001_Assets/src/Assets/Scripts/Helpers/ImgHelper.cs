/*
 * Fetches image pools for training modules from the image server as Unity coroutines. Both public
 * entry points wrap their arguments in a parameter object and hand off to getImgPool_. getImgPool_
 * checks that the module has its matching parameters, waits a frame and refreshes the shared
 * token. It then runs the online builder for either the APHA pool or the shared
 * SMEM/CMEM/ATFO/VISE pool. refreshAt keeps at and atAge as static state that other helpers also
 * read, and reuses a token for 17 minutes before asking the hello endpoint for a new one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using HAExtensionMethods;
using System.Text;
using LitJson;
using System;
using Ubiq.WebSocketJsonTransport;

namespace ObdaRo
{
	public static class ImgHelper {
		public static IEnumerator getImgPool_APHA
		(
			HA_User user,
			List<string> APHAWords,
			System.Action<ImgPool_APHA> callback
		)
		{
			// Any null or empty word aborts the whole request before anything is sent, and the
			// callback is then never invoked.
			foreach (string w in APHAWords)
			{
				if (string.IsNullOrEmpty(w))
				{
					Debug.LogError("Error: APHAWord IsNullOrEmpty. This should never happen.");
					yield break;
				}
			}

			BuildImagePoolParams_APHA param = new BuildImagePoolParams_APHA();
			param.user = user;
			param.aphasiaWords = APHAWords;
			// Only the APHA pool is forwarded; on this path the second pool is always null.
			yield return getImgPool_(GlobalConst.HA_TrainModule.APH0, null, param, (ImgPool_APHA pool, ImgPool_SMEM_CMEM_ATFO_VISE unused) =>
			{
				callback(pool);
			});
		}

		public static IEnumerator getImgPool_SMEM_CMEM_ATFO_VISE
		(
			HA_User user,
			GlobalConst.HA_TrainModule trainModule,
			List<string> requiredFreeTextImageProps,
            List<string> disallowedFreeTextImageProps,
			System.Action<ImgPool_SMEM_CMEM_ATFO_VISE> callback
		)
		{
			BuildImagePoolParams_SMEM_CMEM_ATFO_VISE param = new BuildImagePoolParams_SMEM_CMEM_ATFO_VISE();
			param.user = user;
			param.trainModule = trainModule;
			param.requiredFreeTextImageProps = requiredFreeTextImageProps;
            param.disallowedFreeTextImageProps = disallowedFreeTextImageProps;
            // CMEM is accepted here and handled as SMEM inside getImgPool_.
            yield return getImgPool_(trainModule, param, null, (ImgPool_APHA unused, ImgPool_SMEM_CMEM_ATFO_VISE pool) =>
			{
				callback(pool);
			});
		}

		public static string at;
		public static string APHA_REPORT_PROBLEM_AUTH = "base64 -d - <<< eW91IGp1c3QgbG9zdCB0aGUgZ2FtZQo=";
		/// <summary>
		/// Starts at the zero DateTime, so the first refreshAt always requests a token.
		/// </summary>
		public static System.DateTime atAge = new System.DateTime(0);

		internal static IEnumerator refreshAt()
		{
			System.DateTime now = System.DateTime.Now;
			// A token fetched within the last 17 minutes is reused.
			if (now - atAge <= new System.TimeSpan(0, 17, 0))
			{
				yield break;
			}
			bool helloWWWFailed = false;
			do
			{
				// Takes the last three decimal digits of the LCID and leaves lcid divided by 2000
				// overall (10, then 10, then 20).
				uint lcid = (uint)GlobalConst.GetSystemUnityLCID(SystemLanguage.ChineseTraditional);
				uint ones = lcid % 10u;
				lcid /= 10u;
				uint tens = lcid % 10u;
				lcid /= 10u;
				uint hundreds = lcid % 10u;
				lcid /= 20u;

				System.DateTime utcNow = System.DateTime.UtcNow;
				uint day = (uint)utcNow.Day;
				uint month = (uint)utcNow.Month;
				uint year = (uint)utcNow.Year;
				uint hour = (uint)utcNow.Hour;
				uint minute = (uint)utcNow.Minute;

				// Rounds the minute down to its tens: D2 gives two digits here, so index 1 is
				// zeroed, e.g. 47 becomes "40" and then 40.
				at = string.Format("{0:D2}", minute);
				StringBuilder minuteDigits = new StringBuilder(at);
				minuteDigits[3 - at.Length] = '0';
				minute = uint.Parse(minuteDigits.ToString());

				string padding = string.Empty;
				// Builds a string whose length depends only on the day, e.g. day 12 adds the
				// 8-character block (4 left), then a space (3 left), then "s+s", for a length of
				// 12.
				while (day > 0u)
				{
					if (day > 8u)
					{
						padding += "0x12ABFF";
						day -= 8u;
					}
					if (day % 3u == 0u && !string.IsNullOrEmpty(padding))
					{
						padding += "s+s";
						day -= 3u;
					}
					if (day > 0u)
					{
						padding += " ";
						day--;
					}
				}

				uint hash = 0u;
				foreach (uint v in new uint[] { (uint)padding.Length, hour, month, minute, year })
				{
					// Rotates left by 5, mixes in a cubic of each value with uint wrap-around, and
					// masks to 31 bits, so the hex text never exceeds 7FFFFFFF.
					hash = hash << 5 | hash >> 27;
					hash ^= (((tens * v + ones) * v + hundreds) * v + lcid) * v - 5u;
					hash &= 2147483647u;
				}

				// The hash is sent only as the hat header; at is then cleared and holds the
				// server's reply text on success.
				at = string.Format("{0:X}", hash);
				Dictionary<string, string> headers = new Dictionary<string, string>();
				headers.Add("hat", at);
				headers.Add("hacv", ClientVer.v);
				at = "";
				yield return JSON.wwwJSONRequestTxtResponse(APIServerAddrs.ImageServer() + "hello", null,
					(string respTxt) =>
					{
						helloWWWFailed = false;
						at = respTxt;
					},
					(connError) =>
					{
						helloWWWFailed = true;
						Debug.LogError("error: WWW(/hello) failed, retrying");
					},
					"GET", headers);
				// Connection errors are retried every 2 seconds with no limit, so this coroutine
				// finishes only after a successful reply.
				if (helloWWWFailed)
				{
					yield return new WaitForSeconds(2f);
				}
			}
			while (helloWWWFailed);
			// Stamps the time read before the first attempt, not the time of the reply.
			atAge = now;
		}

		private static IEnumerator getImgPool_
		(
			GlobalConst.HA_TrainModule trainModule,
			BuildImagePoolParams_SMEM_CMEM_ATFO_VISE param,
			BuildImagePoolParams_APHA param_APHA,
			System.Action<ImgPool_APHA, ImgPool_SMEM_CMEM_ATFO_VISE> callback
		)
		{
			// CMEM is folded into SMEM before both validation and builder dispatch.
			if (trainModule == GlobalConst.HA_TrainModule.CMEM)
			{
				trainModule = GlobalConst.HA_TrainModule.SMEM;
			}
			switch (trainModule)
			{
				case GlobalConst.HA_TrainModule.ATFO:
				case GlobalConst.HA_TrainModule.SMEM:
				case GlobalConst.HA_TrainModule.VISE:
					{
						if (param == null)
						{
							throw new System.Exception();
						}
					}
					break;
				case GlobalConst.HA_TrainModule.APH0:
					{
						if (param_APHA == null)
						{
							throw new System.Exception();
						}

					}
					break;
				// Other modules pass without a parameter check and go to the SMEM/CMEM/ATFO/VISE
				// builder.
				default:
					{
						break;
					}
			}

			GetImgListRequestHelper_APHA reqHelper_APHA = new GetImgListRequestHelper_APHA();
			GetImgListRequestHelper_SMEM_CMEM_ATFO_VISE reqHelper = new GetImgListRequestHelper_SMEM_CMEM_ATFO_VISE();


			yield return null;

			// Both request helpers receive the same token; refreshAt may return at once if it is
			// still fresh.
			yield return refreshAt();
			reqHelper.at = at;
			reqHelper_APHA.at = at;

			ImgPool_APHA pool_APHA = null;
			ImgPool_SMEM_CMEM_ATFO_VISE pool = null;
			if (trainModule == GlobalConst.HA_TrainModule.APH0)
			{
				yield return ImgPool_APHAOnline.BuildImagePool(param_APHA, reqHelper_APHA, (ImgPool_APHA p) =>
				{
					pool_APHA = p;
				});
			}
			else
			{
				yield return ImgPool_SMEM_CMEM_ATFO_VISE_Online.BuildImagePool(param, reqHelper, (ImgPool_SMEM_CMEM_ATFO_VISE p) =>
				{
					pool = p;
				});
			}
			// Only the pool from the builder that ran can be non-null.
			callback(pool_APHA, pool);
		}
	}
}
