/*
 * Picks random pause images by category and resolves their URLs from the image server. getImgURL
 * first loads the category list into three static caches, once, and reuses them afterwards.
 * chooseRandomImg then walks each category through a stored enumerator over its shuffled list.
 * getPauseImgUrl requests the URL for the chosen name and starts the caller's coroutine with it.
 * Both requests carry the shared token from ImgHelper.refreshAt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HAExtensionMethods;
using Ubiq.WebSocketJsonTransport;
using UnityEngine;

namespace ObdaRo
{
    public static class PauseImgHelper
    {
        /// <summary>
        /// Passing this as the category picks among all non-empty categories.
        /// </summary>
        public static readonly string ALL_CATEGORY = "__ALL__";
        private static List<string> imageCats = null;
        private static Dictionary<string, List<string>> imagesInCategories = null;
        /// <summary>
        /// Holds one enumerator per category; List enumerators are structs, so every advance must
        /// be stored back here.
        /// </summary>
        private static Dictionary<string, List<string>.Enumerator> catergoryEnumerators = null;

        private static IEnumerator getPauseImgUrl(string imgName, MonoBehaviour crSarter, System.Func<string, IEnumerator> doneCallback)
        {
            GetPauseImgUrlRequestHelper reqHelper = new GetPauseImgUrlRequestHelper();
            reqHelper.clientVer = ClientVer.v;
            reqHelper.ImgName = imgName;

            yield return ImgHelper.refreshAt();
            reqHelper.at = ImgHelper.at;

            yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.ImageServer() + "api/getPauseImgUrl", reqHelper,
                response =>
                {
                    // The URL coroutine runs separately on crSarter; because no error handler is
                    // given, a failed request starts nothing.
                    crSarter.StartCoroutine(doneCallback((string)response["URL"]));
                },
                null
                );
        }
        private class GetPauseImgUrlRequestHelper
        {
            public string at;
            public string clientVer;
            public string ImgName;
        }

        private static IEnumerator downloadCategoryList(HA_User user, System.Action doneCallback)
        {
            // Once loaded, the lists are reused for every later call regardless of user or
            // language.
            if (imagesInCategories != null)
            {
                doneCallback();
                yield break;
            }

            GetImgsInCatsRequestHelper reqHelper = new GetImgsInCatsRequestHelper();
            reqHelper.clientVer = ClientVer.v;
            if (user != null && user.patient != null)
            {
                reqHelper.lang = user.patient.speech;
            }
            else
            {
                reqHelper.lang = GlobalConst.GetSystemUnityLocale();
            }

            yield return ImgHelper.refreshAt();
            reqHelper.at = ImgHelper.at;

            // No error handler is given, so on failure doneCallback never runs and the caches stay
            // null, letting the next call try again.
            yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.ImageServer() + "api/getPauseImgs", reqHelper,
                    (resp) =>
                    {
                        Dictionary<string, List<string>> catDict = new Dictionary<string, List<string>>();
                        List<string> cats = new List<string>();
                        Dictionary<string, List<string>.Enumerator> cat_enum = new Dictionary<string, List<string>.Enumerator>();

                        LitJson.JsonData catNames = resp["CatNames"];
                        LitJson.JsonData Cats = resp["Cats"];
                        for (int i = 0; i < catNames.Count; ++i)
                        {
                            string cat = (string)catNames[i];
                            cats.Add(cat);
                            List<string> thisCat = new List<string>();
                            catDict.Add(cat, thisCat);
                            LitJson.JsonData catContents = Cats[cat];
                            for (int j = 0; j < catContents.Count; ++j)
                            {
                                thisCat.Add((string)catContents[j]);
                            }
                            thisCat.MultiListShuffle();
                            cat_enum.Add(cat, thisCat.GetEnumerator());
                        }
                        // The three caches are published together, only after the whole response
                        // is parsed.
                        imagesInCategories = catDict;
                        imageCats = cats;
                        catergoryEnumerators = cat_enum;

                        doneCallback();
                    }, null
                );
        }

        private class GetImgsInCatsRequestHelper
        {
            public string at;
            public string clientVer;
            public string lang;
        }

        /// <summary>
        /// Runs only after downloadCategoryList has filled the caches, since it dereferences all
        /// three.
        /// </summary>
        private static string chooseRandomImg(string category)
        {
            List<string> opts = null;
            if (category != ALL_CATEGORY)
            {
                imagesInCategories.TryGetValue(category, out opts);
            }
            // ALL_CATEGORY, an unknown name or an empty category falls back to a uniformly chosen
            // non-empty category; null is returned when every category is empty.
            if (opts == null || opts.Count <= 0)
            {
                List<string> nonEmptyCats = imageCats.FindAll(c => imagesInCategories[c].Count > 0);
                if (nonEmptyCats.Count <= 0)
                {
                    return null;
                }
                int newCategory = UnityEngine.Random.Range(0, nonEmptyCats.Count);
                category = nonEmptyCats[newCategory];
                opts = imagesInCategories[category];
            }

            List<string>.Enumerator wrapper = catergoryEnumerators[category];
            // An exhausted category is passed through MultiListShuffle again and restarted, e.g.
            // with two images the third call begins a new pass.
            if (!wrapper.MoveNext())
            {
                opts = imagesInCategories[category];
                opts.MultiListShuffle();
                wrapper = opts.GetEnumerator();
                wrapper.MoveNext();
            }
            // Stores the advanced struct copy back; without this step, every call would return the
            // category's first image.
            catergoryEnumerators[category] = wrapper;
            return wrapper.Current;
        }

        public static IEnumerator getImgURL(string category, HA_User user, MonoBehaviour coroutineStarter, Func<string, IEnumerator> callback)
        {
            yield return downloadCategoryList(user, () =>
            {
                string imgName = chooseRandomImg(category);
                // With no image available, the callback is never invoked.
                if (imgName == null)
                {
                    return;
                }
                coroutineStarter.StartCoroutine(getPauseImgUrl(imgName, coroutineStarter, callback));
            });
        }

    }
}
