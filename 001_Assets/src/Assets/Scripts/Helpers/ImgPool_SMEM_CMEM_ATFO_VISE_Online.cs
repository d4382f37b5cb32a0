/*
 * Keeps a shuffled pool of pictures for one training module and hands them out a few at a time.
 * BuildImagePool posts the list request to the image server, retrying every two seconds until it
 * succeeds, and passes the parsed pool to its callback. GetImageTiles picks pictures by rotating
 * through the shuffled list, gets each picture's URL and then its image, and frees the images of
 * earlier picks that are not shown again. It then downloads the next pick ahead of time.
 * DownloadNeededForGetImageTiles previews that same pick without moving the rotation, so a caller
 * can tell whether the next call will have to wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;

namespace ObdaRo
{
    // Picture pool of SMEM/CMEM, ATFO and VISE, filled from the image server's "api/imgList" list:
    // {"imgs":[{"id":"..","difficulty":0.3,"label":"..","props":["real",..],"tiles":1}]}; each picture is fetched with "api/getImg".
    public class ImgPool_SMEM_CMEM_ATFO_VISE_Online : ImgPool_SMEM_CMEM_ATFO_VISE
    {
        /// <summary>
        /// One picture from the list; tile stays null until DownloadTile has fetched its image, and
        /// goes back to null when GetImageTiles frees it.
        /// </summary>
        class ImgSet_Online : ImgSet_Base
        {
            public readonly string id;
            public readonly float diffi;
            public readonly string label;
            public readonly bool real;
            readonly GlobalConst.HA_TrainModule module;
            public ImgTileOnline tile;

            public ImgSet_Online(string id, float diffi, string label, bool real, GlobalConst.HA_TrainModule module)
            {
                this.id = id; this.diffi = diffi; this.label = label; this.real = real; this.module = module;
            }
            public override string GetId() { return id; }
            // inverse of ImgSet_Base.setImgDifficulty: ATFO stores (idx+1)/10, the others (idx+1)/5
            public override int GetDifficultyIdx()
            {
                int tenth = Mathf.RoundToInt(diffi * 10f);
                // Example: ATFO with difficulty 0.3 gives tenth 3 and index 2; another module with
                // 0.6 gives 6 / 2 - 1 = 2; a missing difficulty (0) would give -1, which is held
                // at 0.
                return Math.Max(0, module == GlobalConst.HA_TrainModule.ATFO ? tenth - 1 : tenth / 2 - 1);
            }
            protected override GlobalConst.HA_TrainModule GetTrainModule() { return module; }
        }

        /// <summary>
        /// Body of the api/getImg request; tiles asks for the first tile only, and at is filled
        /// with a fresh access token before each attempt.
        /// </summary>
        class GetImgRequestHelper
        {
            public string id;
            public string lang;
            public int[] tiles;
            public string at;
            public string training;
            public string clientVer;
        }

        readonly GlobalConst.HA_TrainModule module;
        readonly List<ImgSet_Online> imgs = new List<ImgSet_Online>();
        /// <summary>
        /// Pictures whose tiles are shown now or were downloaded ahead; their images are freed once
        /// a later pick no longer contains them.
        /// </summary>
        readonly List<ImgSet_Online> prepared = new List<ImgSet_Online>();
        /// <summary>
        /// Rotation offset into the candidate list; only Pick with markUsed moves it, and Pick
        /// takes it modulo the candidate count, so it stays usable when the filters change the
        /// list's length.
        /// </summary>
        int nextIdx;

        ImgPool_SMEM_CMEM_ATFO_VISE_Online(GlobalConst.HA_TrainModule module, JsonData json)
        {
            this.module = module;
            // A null response, or one without imgs, leaves the pool empty, so every later Pick
            // returns null and GetImageTiles reports failure.
            JsonData list = json != null && json.Keys.Contains("imgs") ? json["imgs"] : null;
            if (list == null)
                return;
            for (int i = 0; i < list.Count; i++)
            {
                JsonData img = list[i];
                bool real = false;
                // A picture counts as real when any entry of props equals "real"; without a props
                // array it is not real.
                if (img.Keys.Contains("props") && img["props"] != null && img["props"].IsArray)
                    for (int p = 0; p < img["props"].Count; p++)
                        real |= (string)img["props"][p] == "real";
                // A missing difficulty becomes 0, the easiest index, and a missing label becomes
                // empty, which Fits rejects for WithLabels and NoImage.
                imgs.Add(new ImgSet_Online((string)img["id"],
                    img.Keys.Contains("difficulty") && img["difficulty"] != null ? (float)JSON.GetDouble(img, "difficulty") : 0f,
                    img.Keys.Contains("label") && img["label"] != null ? (string)img["label"] : "",
                    real, module));
            }
            // The list is shuffled once per pool, so the rotation order differs between pools
            // built from the same list.
            Shuffle(imgs);
        }

        static void Shuffle(List<ImgSet_Online> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                // Unity's integer Range excludes its upper bound, so j lies in 0..i, as the
                // Fisher–Yates shuffle needs.
                int j = UnityEngine.Random.Range(0, i + 1);
                var t = list[i]; list[i] = list[j]; list[j] = t;
            }
        }

        bool Fits(ImgSet_Online img, int recgLevel, ImageLabelStatus labelStatus)
        {
            // WithLabels and NoImage need a label, and NoReal excludes real photos; a recgLevel
            // below 0 lifts the difficulty limit.
            if ((labelStatus == ImageLabelStatus.WithLabels || labelStatus == ImageLabelStatus.NoImage) && string.IsNullOrEmpty(img.label))
                return false;
            if (labelStatus == ImageLabelStatus.NoReal && img.real)
                return false;
            return recgLevel < 0 || img.GetDifficultyIdx() <= recgLevel;
        }

        List<ImgSet_Online> Pick(int num, int recgLevel, ImageLabelStatus labelStatus, bool markUsed)
        {
            var candidates = imgs.Where(i => Fits(i, recgLevel, labelStatus)).ToList();
            // If too few pictures fit the difficulty, the limit is dropped but the label rule is
            // kept; if that still gives too few, or num is not positive, no pick is made.
            if (candidates.Count < num)
                candidates = imgs.Where(i => Fits(i, -1, labelStatus)).ToList();
            if (candidates.Count < num || num <= 0)
                return null;
            var picked = new List<ImgSet_Online>();
            // Example: with 5 candidates, nextIdx 4 and num 3, this picks indices 4, 0 and 1 and
            // sets nextIdx to 7, so the next pick starts at 2.
            int start = nextIdx % candidates.Count;
            for (int k = 0; k < num; k++)
                picked.Add(candidates[(start + k) % candidates.Count]);
            if (markUsed)
                nextIdx = start + num;
            return picked;
        }

        public bool DownloadNeededForGetImageTiles(int numToShow, int recgLevel, ImageLabelStatus labelStatus, string speech)
        {
            // Passing markUsed false leaves nextIdx alone, so this is the pick that the next
            // GetImageTiles call with the same arguments will make.
            var picked = Pick(numToShow, recgLevel, labelStatus, false);
            return picked != null && picked.Any(i => i.tile == null);
        }

        IEnumerator DownloadTile(ImgSet_Online img, string speech)
        {
            // A picture whose image is already held is not fetched again.
            if (img.tile != null)
                yield break;
            var req = new GetImgRequestHelper { id = img.id, lang = string.IsNullOrEmpty(speech) ? "de-DE" : speech,
                tiles = new int[] { 0 }, training = module.ToString(), clientVer = ClientVer.v };
            string url = null;
            // Up to five attempts; each one refreshes the access token first, and a connection
            // error waits two seconds before the next try. Only the first returned URL is used.
            for (int attempt = 0; attempt < 5 && url == null; attempt++)
            {
                yield return ImgHelper.refreshAt();
                req.at = ImgHelper.at;
                bool failed = false;
                yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.ImageServer() + "api/getImg", req,
                    (JsonData resp) => { url = (string)resp["urls"][0]; },
                    (ConnectionError err) => { failed = true; Debug.LogError("error: WWW(/api/getImg) failed, retrying"); });
                if (failed)
                    yield return new WaitForSeconds(2);
            }
            // After five failed attempts the picture keeps no tile, which GetImageTiles treats as
            // failure.
            if (url == null)
                yield break;
            var tile = new ImgTileOnline(img, img.label, url, 0);
            yield return tile.Download();
            if (tile.GetSprite() != null)
                tile.GetSprite().name = img.label; // the trainings tell pictures apart by their sprite's name
            img.tile = tile;
        }

        public IEnumerator GetImageTiles(int numToShow, int numToPrepare, int recgLevel, ImageLabelStatus labelStatus, string speech,
            Action<List<ImgTile>> successCallback, Action failCallback)
        {
            // The rotation moves here, before any download, so a call that fails still advances to
            // other pictures the next time.
            var picked = Pick(numToShow, recgLevel, labelStatus, true);
            if (picked == null)
            {
                failCallback?.Invoke();
                yield break;
            }
            foreach (var img in picked)
                yield return DownloadTile(img, speech);
            // One picture without an image fails the whole call; tiles that did download stay on
            // their pictures and are reused later.
            if (picked.Any(i => i.tile == null))
            {
                failCallback?.Invoke();
                yield break;
            }
            // free what was shown before, keep what is shown now
            foreach (var old in prepared.Where(p => !picked.Contains(p)).ToList())
            {
                if (old.tile != null)
                    yield return old.tile.FreeDownloadedImage();
                old.tile = null;
            }
            // prepared now holds exactly the shown pictures; the pictures downloaded ahead below
            // are added to it.
            prepared.Clear();
            prepared.AddRange(picked);
            successCallback(picked.Select(i => (ImgTile)i.tile).ToList());
            // download ahead for the next task
            var ahead = Pick(numToPrepare, recgLevel, labelStatus, false);
            if (ahead != null)
                foreach (var img in ahead)
                {
                    yield return DownloadTile(img, speech);
                    if (!prepared.Contains(img))
                        prepared.Add(img);
                }
        }

        /// <summary>
        /// Fills the request from the module and the patient (language, child flag, chosen themes);
        /// without a patient the language comes from GlobalConst.GetSystemUnityLocale.
        /// </summary>
        public static IEnumerator BuildImagePool(BuildImagePoolParams_SMEM_CMEM_ATFO_VISE param, GetImgListRequestHelper_SMEM_CMEM_ATFO_VISE request,
            Action<ImgPool_SMEM_CMEM_ATFO_VISE> callback)
        {
            request.clientVer = ClientVer.v;
            request.training = param.trainModule.ToString();
            HA_Patient patient = param.user != null ? param.user.patient : null;
            request.lang = patient != null ? patient.speech : GlobalConst.GetSystemUnityLocale();
            request.child = patient != null && patient.isChild();
            request.requiredFreeTextImageProps = param.requiredFreeTextImageProps != null ? param.requiredFreeTextImageProps.ToArray() : new string[0];
            request.disallowedFreeTextImageProps = param.disallowedFreeTextImageProps != null ? param.disallowedFreeTextImageProps.ToArray() : new string[0];
            // The indices from 0 to NUM_THEMES - 1 that the patient has chosen; null when there is
            // no patient.
            request.themes = patient != null ? Enumerable.Range(0, HA_Patient.NUM_THEMES).Where(patient.GetThemeChoice).ToArray() : null;
            JsonData list = null;
            bool failed;
            // Retries without a limit: after a connection error it waits two seconds and refreshes
            // the access token before sending the request again.
            do
            {
                failed = false;
                yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.ImageServer() + "api/imgList", request,
                    (JsonData resp) => { list = resp; },
                    (ConnectionError err) => { failed = true; Debug.LogError("error: WWW(/api/imgList) failed, retrying"); });
                if (failed)
                {
                    yield return new WaitForSeconds(2);
                    yield return ImgHelper.refreshAt();
                    request.at = ImgHelper.at;
                }
            }
            while (failed);
            callback(new ImgPool_SMEM_CMEM_ATFO_VISE_Online(param.trainModule, list));
        }
    }
}
