/*
 * Fetches online image tiles for aphasia-training words. BuildImagePool posts the word list to the
 * image server, retrying every two seconds until it answers, and builds an ImgPool_APHAOnline from
 * the JSON reply. That pool maps each known word to an ImgTilesForWordOnline holding (image id,
 * tile index) pairs, shuffled unless the server says otherwise. GetImageTiles then takes the next
 * pairs from a cursor that persists across calls. For each pair it refreshes the shared ImgHelper
 * access token when it is stale, requests the tile URL, downloads the tile and hands the list to
 * the callback.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using LitJson;
using Object = System.Object;

// to include use statements from HAExtensionMethods namespace
using HAExtensionMethods;
using ObdaRo;
using UnityEngine;

namespace ObdaRo
{

public class ImgTilesForWordOnline: ImgTilesForWord
{
	// mapping from ActualWord -> ImgId, TileIdx
	List<KeyValuePair<string, int>> imgIdAndTileIdxPairs;

	/// <summary>
	/// Shared cursor into the pair list. It advances across GetImageTiles calls, so successive
	/// calls continue where the last one stopped.
	/// </summary>
	IEnumerator<KeyValuePair<string, int>> imgIdAndTileIdxPairsEnum;

	private
	class ImgSet_APHA: ImgSet_Base
	{
		string id;

		public override string GetId()
		{
			return id;
		}

		public override int GetDifficultyIdx()
		{
			// Fixed at -1, so this set carries no difficulty level of its own.
			return -1;
		}

		protected override GlobalConst.HA_TrainModule GetTrainModule()
		{
			return GlobalConst.HA_TrainModule.APH0;
		}

		public ImgSet_APHA(string _id)
		{
			id = _id;
		}
	};

	public int GetImgTileCount()
	{
		return imgIdAndTileIdxPairs.Count;
	}

	IEnumerator DownloadImgTiles(List<KeyValuePair<string, int>> imgIdAndTileIdxPairs, List<ImgTile> appendHere)
	{
		// Pairs are processed one after another. Each tile is fully downloaded before the next
		// request starts, so appendHere keeps the order of the input pairs.
		foreach(KeyValuePair<string, int> pair in imgIdAndTileIdxPairs)
		{
			// can assume that we need this image

			GetImgRequestHelper reqHelper = new GetImgRequestHelper();

			// luBilder unterstuetzt nur deutsch, bing übersetzt den request automatisch auf die jeweilige sprache
			string imgId = pair.Key;
			reqHelper.id = imgId;
			reqHelper.lang = "de-DE";
			reqHelper.training = GlobalConst.HA_TrainModule.APH0.ToString(); // need to have a string "training" for request to pass authentification
			reqHelper.clientVer = ClientVer.v;
			reqHelper.tiles = new int[]{pair.Value};

			JsonData responseJSON = null;
			// response callback

			// repeat until successful
			bool wwwFailed = false;
			do {

				// build hello hash
				DateTime now = DateTime.Now;
				TimeSpan hashExpirationInterval = new TimeSpan(0, 17, 0); // 17 minutes expiration, expire hash earlier to be save -- needs to match up with value in helperimagepool.js (script) on server

				// The token in ImgHelper.at is shared by all instances and counts as fresh for 17
				// minutes, measured from the start of the refresh that fetched it.
				if ((now - ImgHelper.atAge) > hashExpirationInterval) {
					bool helloWWWFailed = false;
					do {
						uint locCode = (uint)GlobalConst.GetSystemUnityLCID(SystemLanguage.ChineseTraditional);

						// get hash code
						uint v1 = locCode % 10;locCode /= 10;
						uint y1 = locCode % 10;locCode /= 10;
						uint yy = locCode % 10;locCode /= 20;

						DateTime d = System.DateTime.UtcNow;
						uint x1 = (uint)d.Day;
						uint x2 = (uint)d.Month;
						uint x3 = (uint)d.Year;
						uint x4 = (uint)d.Hour;
						uint x5 = (uint)d.Minute;

						// Minutes are formatted as two digits, so the index below is always 1. For
						// example, minute 47 becomes "47", then "40", and x5 becomes 40.
						ImgHelper.at = string.Format ("{0:D2}", x5);
						StringBuilder sb = new StringBuilder (ImgHelper.at);
						sb [3 - ImgHelper.at.Length] = '0';
						x5 = uint.Parse (sb.ToString ());

						// x1
						string x1_ = "";
						while (x1 > 0) {
							if (x1 > 8) {
								x1_ += "0x12ABFF";
								x1 -= 8;
							}
							if (x1 % 3 == 0 && !string.IsNullOrEmpty (x1_)) {
								x1_ += "s+s";
								x1 -= 3;
							}
							if (x1 > 0) {
								x1_ += ' ';
								--x1;
							}
						}

						uint n1 = 0;
						foreach (uint i in new uint[] {
							(uint)x1_.Length,
							x4,
							x2,
							x5,
							x3
						}) {
							n1 = (n1 << 5) |(n1 >> (32 - 5));
							n1 ^= ((((y1 * i + v1) * i + yy) * i + locCode) * i - 5);
							n1 &= 2147483647;
						}

						// The mixed value is kept to 31 bits, then sent in hexadecimal as the
						// "hat" header.
						ImgHelper.at = string.Format ("{0:X}", n1);

						// get "hello"
						var headers = new Dictionary<string, string>();
						headers.Add("hat", ImgHelper.at);
						headers.Add("hacv", ClientVer.v);
						// Cleared before the hello request, so a failed attempt leaves no stale
						// token; only a successful reply sets it again.
						ImgHelper.at = "";
						yield return JSON.wwwJSONRequestTxtResponse(APIServerAddrs.ImageServer() + "hello", null,
							(string respTxt) =>
							{
								helloWWWFailed = false;
								ImgHelper.at = respTxt;
							}, (ConnectionError connError) =>
							{
								helloWWWFailed = true;
								Debug.LogError("error: WWW(/hello) failed, retrying");
							}, "GET", headers);

						// retry again after 2 sec
						if (helloWWWFailed) {
							yield return new WaitForSeconds(2);
						}
					}
					while (helloWWWFailed);

					// Uses the time captured before the hello loop, so retries within that loop do
					// not extend the token's lifetime.
					ImgHelper.atAge = now;
				}

				reqHelper.at = ImgHelper.at;

				// Sends the pair's single tile index together with the current token, repeating
				// every two seconds until the server answers.
				yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.ImageServer() + "api/getImg", reqHelper,
					(JsonData jsonResp) =>
					{
						wwwFailed = false;
						responseJSON = jsonResp;
					}, (ConnectionError connError) =>
					{
						wwwFailed = true;
						Debug.LogError("error: WWW(/api/getImg) failed, retrying");
					});


				// retry again after 2 sec
				if (wwwFailed) {
					yield return new WaitForSeconds(2);
				}
			}
			while (wwwFailed);

			// Only the first URL is used, which matches the single tile index sent in the request.
			string url = (string)responseJSON["urls"][0];

			ImgTile tile = new ImgTileOnline(new ImgSet_APHA(imgId), string.Empty, url, reqHelper.tiles[0]);
			yield return tile.Download();

			appendHere.Add(tile);
		}
	}

	public IEnumerator GetImageTiles(int numTilesToGet, System.Action<List<ImgTile>> successCallback)
	{
		// Ends without calling successCallback, so callers get no callback at all when zero or
		// fewer tiles are requested.
		if (numTilesToGet <= 0) // it happens, we filter also the number of tiles for difficulty on server (different implementation)
		{
			yield break;
		}

		List<ImgTile> resultList = new List<ImgTile>();

		List<KeyValuePair<string, int>> pairsToLoad = new List<KeyValuePair<string, int>>();
		for(int i=0; i<numTilesToGet; i++)
		{
			// The constructor already called MoveNext, so Current is valid for the first item.
			// Each loop step takes Current and then advances.
			pairsToLoad.Add(imgIdAndTileIdxPairsEnum.Current);
			imgIdAndTileIdxPairsEnum.MoveNext();
		}
		yield return DownloadImgTiles(pairsToLoad, resultList);

		// do stuff with imgs
		successCallback(resultList);
	}

	public
	ImgTilesForWordOnline(List<KeyValuePair<string, int>> _imgIdAndTileIdxPairs)
	{
		imgIdAndTileIdxPairs = _imgIdAndTileIdxPairs;
		imgIdAndTileIdxPairsEnum = imgIdAndTileIdxPairs.GetEnumerator();
		// Positions the cursor on the first pair so GetImageTiles can read Current right away.
		imgIdAndTileIdxPairsEnum.MoveNext();
	}

	class GetImgRequestHelper
	{
		public string id;
		public string lang;
		public Int32[] tiles;
		public string at;
		public string training;
		public string clientVer;
	}
}

public class ImgPool_APHAOnline: ImgPool_APHA
{
	/// <summary>
	/// Words that were missing from the server reply have no entry. Callers should check
	/// hasImgsForWord before forWord, because forWord uses the indexer and throws on a missing key.
	/// </summary>
	private Dictionary<string, ImgTilesForWord> tilesForAphasiaWord;

	public ImgTilesForWord forWord(string aphasiaWord)
	{
		return tilesForAphasiaWord[aphasiaWord];
	}

	public bool hasImgsForWord(string aphasiaWord)
	{
		return tilesForAphasiaWord.ContainsKey(aphasiaWord);
	}

	// mapping from AphasiaWord -> ActualWord, ImgName, TileIdx, [ImgLink]
	private ImgPool_APHAOnline(string jsonInput, List<string> aphasiaWords)
	{
		// Created before parsing, so if the JSON is unreadable the constructor returns an empty
		// pool rather than a null map.
		tilesForAphasiaWord = new Dictionary<string, ImgTilesForWord>();

		JsonData imgMapping = null;
		try
		{
			imgMapping = JsonMapper.ToObject(jsonInput);
		}
		catch(Exception ex)
		{
			Debug.LogError("error: DeJSON failed, retrying: " + ex.Message);
			return;
		}

		// shall we shuffle lists of images?
		bool doKeepListOrdering = (bool)imgMapping["doKeepListOrdering"];

		// iterate over our aphasia words
		foreach (string aphasiaWord in aphasiaWords)
		{
			// Request words the server did not include are skipped, so they get no tiles.
			if(((IDictionary)imgMapping["imgs4words"]).Contains(aphasiaWord))
			{
				// get the image infos for this word
				JsonData _imgMapping = imgMapping["imgs4words"][aphasiaWord];

				List<KeyValuePair<string, int>> pairs = new List<KeyValuePair<string, int>>();

				for(int i=0; i<_imgMapping.Count; i++)
				{
					JsonData pair = _imgMapping[i];
					pairs.Add(new KeyValuePair<string, int>((string)pair["id"], (int)pair["idx"]));
				}

				if(!doKeepListOrdering)
				{
					pairs.MultiListShuffle();
				}

				// Each word's pairs go into their own ImgTilesForWordOnline, whose cursor starts
				// at the first pair.
				tilesForAphasiaWord.Add(aphasiaWord, new ImgTilesForWordOnline(pairs));
			}
		}
	}

	public static IEnumerator BuildImagePool(BuildImagePoolParams_APHA param, GetImgListRequestHelper_APHA request, Action<ImgPool_APHA> callback)
	{
		// load imgs list
		request.words = param.aphasiaWords.ToArray();
		request.region = string.Empty;
		request.clientVer = ClientVer.v;

		HA_User user = param.user;
		// Language and child flag come from the patient when one exists; otherwise the system
		// locale is used and the child flag is false.
		if (user.patient != null) {
			request.lang = param.user.patient.speech;
			request.child = param.user.patient.isChild();
		} else {
			request.lang = GlobalConst.GetSystemUnityLocale ();
			request.child = false;
		}

		// make sure server gets an email address which is not identical with our user id
		if (user.userEmail == user.userID.ToJsonValue ()) {
			request.usrEmail = string.Empty;
		} else {
			request.usrEmail = ((user.userEmail.EndsWith ("@firstvendor.example") ||
				user.userEmail.EndsWith ("@secondvendor.example")) ? user.userEmail : string.Empty);
		}

		yield return null;

		bool wwwFailed = false;
		String imgToWordMapping = "";

		// Retries every two seconds with no limit, so the callback runs only after a successful
		// reply.
		do {
			yield return JSON.wwwJSONRequestTxtResponse(APIServerAddrs.ImageServer() + "api/imgListAPHA", request,
				(string respTxt) =>
				{
					wwwFailed = false;
					imgToWordMapping = respTxt;
				}, (ConnectionError connError) =>
				{
					wwwFailed = true;
					Debug.LogError("error: WWW(/api/imgListAPHA) failed, retrying");
				}, "POST", null);

			// retry again after 2 sec
			if (wwwFailed) {
				yield return new WaitForSeconds(2);
			}
		}
		while (wwwFailed);
		callback(new ImgPool_APHAOnline(imgToWordMapping, param.aphasiaWords));
	}
}

}
