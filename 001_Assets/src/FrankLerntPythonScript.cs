/*
 * Drives a test scene that talks to the translations server. Button handlers start coroutines.
 * Each coroutine builds an endpoint URL from ObdaRo.APIServerAddrs.TranslationsServer(), wraps its
 * arguments in a small adapter object for the request, and gives an ObdaRo.JSON request helper a
 * success lambda. Each success lambda pulls a field out of the response and passes it to the
 * caller's callback, which writes to resultText or the log. The caller's callback runs only from
 * that success lambda, so on failure only ObdaRo.JSON.DefaultErrorHandler runs, except in
 * DownloadPool and UploadPoolDebug. Because the coroutines are static, any MonoBehaviour can start
 * them.
 */
using System.Collections;
using UnityEngine;
using LitJson;
using System;
using System.IO;

using TMPro;

public class FrankLerntPythonScript : MonoBehaviour
{
    /// <summary>
    /// Target for answers shown to the user: the age check, the translation, the downloaded pool or
    /// the not-found message.
    /// </summary>
    public TextMeshProUGUI resultText;
    /// <summary>
    /// Source text for OnTranslateButtonClicked, always translated from "de" to "en".
    /// </summary>
    public TMP_InputField translateSourceText;

    private void Start()
    {
        // Sets up the text parser for the training scene before any request runs, then fetches the
        // "ATFO" results and only logs their count.
        TextParser.Instance.InitalizeScene("APHATrainingScene", true, TextParser.TTSButtonKind.Visible);

        StartCoroutine(DownloadTrainingResults("ATFO", (int i) => { Debug.LogFormat("{0} results downloaded", i); }));
    }

    /// <summary>
    /// The training name is appended directly to "api/trainingResults". The callback receives the
    /// number of elements in the response's "Beispielergebnisse" array.
    /// </summary>
    public static IEnumerator DownloadTrainingResults(string training, Action<int> callback)
    {
        yield return ObdaRo.JSON.wwwJSONRequestJSONResponse(ObdaRo.APIServerAddrs.TranslationsServer()+ "api/trainingResults" + training, new System.Object(), 
            (JsonData jsonData) => {
                int countResults = jsonData["Beispielergebnisse"].Count;
                callback(countResults);
            }, ObdaRo.JSON.DefaultErrorHandler);
    }

    public static IEnumerator CheckAge(string name, int yob, Action<bool> callback)
    {
        yield return ObdaRo.JSON.wwwJSONRequestJSONResponse( ObdaRo.APIServerAddrs.TranslationsServer() + "api/checkAge", new CheckAgeAdapter(name, yob),
                        (JsonData jsonData) => { 
                            // The explicit LitJson cast requires "IsAdult" to hold a JSON boolean.
                            bool annotatorIsAdult = (bool)jsonData["IsAdult"];
                            callback(annotatorIsAdult); 
                            },
                        ObdaRo.JSON.DefaultErrorHandler);
    }

    /// <summary>
    /// The response body is ignored. The callback takes no arguments and only signals that the
    /// request succeeded.
    /// </summary>
    public static IEnumerator AddMarker(string scene, string marker, string lang, string[] txt, Action callback) 
    {
        yield return ObdaRo.JSON.wwwJSONRequestJSONResponse( ObdaRo.APIServerAddrs.TranslationsServer() + "api/addMarker", new AddMarkerAdapter(scene, marker, lang, txt),
            (JsonData jsonData) => {
                callback();
            }, ObdaRo.JSON.DefaultErrorHandler);
    }

    /// <summary>
    /// Request body for api/checkAge. Its public fields become the JSON keys the server receives.
    /// </summary>
    public class CheckAgeAdapter
    {
        public string Name;
        public int YoB;

        public CheckAgeAdapter(string _Name, int _YoB)
        {
            Name = _Name;
            YoB = _YoB;
        }
    }

    /// <summary>
    /// Request body for api/addMarker. Txt holds one string per entry stored under the marker.
    /// </summary>
    public class AddMarkerAdapter
    {
        public string Scene;
        public string Marker;
        public string Lang;
        public string[] Txt;

        public AddMarkerAdapter(string _Scene, string _Marker, string _Lang, string[] _Txt)
        {
            Scene = _Scene;
            Marker = _Marker;
            Lang = _Lang;
            Txt = _Txt;
        }
    }

    public void OnPostButtonClicked()
    {
        // Checks a fixed name and birth year and shows one of two fixed sentences depending on the
        // boolean returned.
        StartCoroutine(CheckAge("Jonas", 2013, (bool b) =>
        {
            if (b)
            {
                resultText.text = "Jonas ist erwachsen";
            }
            else
            {
                resultText.text = "Jonas ist Kind";
            }
        }));
    }

    public void OnWriteDBButtonClicked()
    {
        // Two sample strings stored together under one marker, scene "ATFO" and locale "en-US".
        string[] s = new string[] { "Hällo Lena, schön dass Du da bist!", "Möin Lena, schön dich zu sehen!" };
        StartCoroutine(AddMarker("ATFO", "Textmarker2", "en-US", s, () => { Debug.Log("data written"); }));
    }

    /// <summary>
    /// The callback receives the string in the response's "translationResult" field.
    /// </summary>
    public static IEnumerator TranslateText(string sourceLang, string destLang, string txt, Action<string> callback)
    {
        yield return ObdaRo.JSON.wwwJSONRequestJSONResponse(ObdaRo.APIServerAddrs.TranslationsServer() + "api/googleTranslate", new TranslateTextAdapter(sourceLang, destLang, txt),
            (JsonData jsonData) => { callback((string)jsonData["translationResult"]); }, ObdaRo.JSON.DefaultErrorHandler);
    }

    public void OnTranslateButtonClicked()
    {
        StartCoroutine(TranslateText("de", "en", translateSourceText.text, (string s) =>
        {
            Debug.Log("translation: " + s);
            resultText.text = s;
        }));
    }

    /// <summary>
    /// Uses the defaults of DownloadPoolRequestData only to choose which scene and locale to
    /// upload. The pool is reduced to a MinimumTextPool stamped with the pool's translator.
    /// </summary>
    public void OnUploadPoolButtonClicked()
    {
        DownloadPoolRequestData rd = new DownloadPoolRequestData();
        TextPool DB_pool = TextParser.Instance.GetTextPool(rd.sceneFile, rd.locale);
        MinimumTextPool uploadPool = new MinimumTextPool(DB_pool,DB_pool.translator);
        string jsonStr = LitJson.JsonMapper.ToJson(uploadPool);

        // Writes the same JSON to <persistentDataPath>/<sceneName>.json before the upload starts,
        // so a local copy exists even if the request fails.
        string jsonFileName = Path.Combine(Application.persistentDataPath, DB_pool.sceneName + ".json");
        StreamWriter writer = File.CreateText(jsonFileName); writer.Write(jsonStr); writer.Close();
        Debug.Log("JsonUtility saved to file " + jsonFileName);

        StartCoroutine(UploadPool(uploadPool,
            (JsonData jsonData) =>
            { 
                // The server returns a "missingMarkers" array. An empty array means every marker
                // was matched.
                if (jsonData["missingMarkers"].Count == 0)
                {
                    Debug.Log("upload finished, no missing markers");
                }
                else
                {
                    string s = string.Empty;
                    // Joins each entry as "sN->mN;". Two entries {sN:"A",mN:"m1"} and
                    // {sN:"B",mN:"m2"} log "A->m1;B->m2;".
                    for(int i = 0; i < jsonData["missingMarkers"].Count; i++)
                    {
                        s += (string)jsonData["missingMarkers"][i]["sN"] + "->" +  (string)jsonData["missingMarkers"][i]["mN"] + ";";
                    }
                    Debug.Log("upload finished, missing markers: " + s);
                }
            }
            )
        );
    }

    /// <summary>
    /// Passes the whole parsed response through unchanged, so the caller decides which fields to
    /// read.
    /// </summary>
    public static IEnumerator UploadPool(MinimumTextPool thePool, Action<JsonData> callback)
    {
        yield return ObdaRo.JSON.wwwJSONRequestJSONResponse(ObdaRo.APIServerAddrs.TranslationsServer() + "api/uploadPool", thePool,
            (JsonData jsonData) => { callback(jsonData); }, ObdaRo.JSON.DefaultErrorHandler);
    }
 
    /// <summary>
    /// Request body for the translation endpoint. clientVer is copied from ClientVer.v on every
    /// request.
    /// </summary>
    public class TranslateTextAdapter
    {
        public string sourceLang;
        public string destLang;
        public string sourceText;
        public string clientVer;

        public TranslateTextAdapter(string _sourceLang, string _destLang, string _sourceText)
        {
            sourceLang = _sourceLang;
            destLang = _destLang;
            sourceText = _sourceText;
            clientVer = ClientVer.v;
        }
    }

    /// <summary>
    /// Request body for api/downloadPool. The constructor fixes the module, scene and locale.
    /// OnUploadPoolButtonClicked reuses these defaults.
    /// </summary>
    public class DownloadPoolRequestData
    {
        public string moduleDir;
        public string sceneFile;
        public string locale;
        public string clientVer;

        public DownloadPoolRequestData()          
        {
            moduleDir = "APHA";
            sceneFile = "APHATrainingScene";
            locale = "de-DE";
            clientVer = ClientVer.v;
        }
    }
    
    public void OnDownloadPoolButtonClicked()
    {
        StartCoroutine(DownloadPool(new DownloadPoolRequestData(), (string poolJson) => {
            // The sentinel check must come before parsing, because the sentinel is not JSON and
            // would make the parse below fail.
            if (poolJson == "Textpool not found") { Debug.Log(poolJson); resultText.text = poolJson; return; }
            MinimumTextPool Pool = LitJson.JsonMapper.ToObject<MinimumTextPool>(new LitJson.JsonReader(poolJson));
            Debug.Log("download finished, sceneFile: " + Pool.sceneFile);
            resultText.text = LitJson.JsonMapper.ToJson(Pool);
            })
        );
    }

    /// <summary>
    /// Uses the text-response helper, so the callback gets the raw pool JSON to parse. A 404 is
    /// turned into the "Textpool not found" sentinel. Any other error reaches this handler but does
    /// not invoke the callback.
    /// </summary>
    public static IEnumerator DownloadPool(DownloadPoolRequestData requestData, Action<String> callback)
    {
        yield return ObdaRo.JSON.wwwJSONRequestTxtResponse(ObdaRo.APIServerAddrs.TranslationsServer()+"api/downloadPool", requestData,
            (string jsonData) => { callback(jsonData); },
            (ObdaRo.ConnectionError err) => { if (err.failedReq.responseCode == 404) callback("Textpool not found"); }
            );
    }

    /// <summary>
    /// Debug upload body that carries the pool as one exported string. With no logged-in user, both
    /// user fields are sent as empty strings.
    /// </summary>
    class UploadPoolDebugStrRequestData
    {
        public string ModuleDir;
        public string SceneFile;
        public string Locale;
        public string UserEmail;
        public string UserID;
        public string Pool;
        public string clientVer;

        public UploadPoolDebugStrRequestData(HA_User loggedinUser, TextPool pool)
        {
            ModuleDir = pool.directoryName;
            SceneFile = pool.sceneName;
            Locale = pool.locale;
            UserEmail = loggedinUser == null ? "" : loggedinUser.userEmail;
            UserID = loggedinUser == null ? "" : loggedinUser.userID.ToJsonValue();
            Pool = pool.ExportToString();
            clientVer = ClientVer.v;
        }
    }

    /// <summary>
    /// Debug upload body that carries the pool as a MinimumTextPool object. Here the user's email,
    /// or "", is passed where OnUploadPoolButtonClicked passes the translator.
    /// </summary>
    class UploadPoolDebugJsonRequestData
    {
        public string UserEmail;
        public string UserID;
        public MinimumTextPool Pool;
        public string clientVer;

        public UploadPoolDebugJsonRequestData(HA_User loggedinUser, TextPool pool)
        {
            UserEmail = loggedinUser == null ? "" : loggedinUser.userEmail;
            UserID = loggedinUser == null ? "" : loggedinUser.userID.ToJsonValue();
            Pool = new MinimumTextPool(pool, UserEmail);
            clientVer = ClientVer.v;
        }
    }

    /// <summary>
    /// Sends the string form and then the JSON form. The second request starts only after the first
    /// has finished. Both ignore success and error, so doneCallback runs after both, whatever their
    /// outcome.
    /// </summary>
    public static IEnumerator UploadPoolDebug(HA_User loggedinUser, TextPool pool, Action doneCallback = null)
    {
        yield return ObdaRo.JSON.wwwJSONRequestTxtResponse(ObdaRo.APIServerAddrs.TranslationsServer() + "api/uploadPoolDebugStr", new UploadPoolDebugStrRequestData(loggedinUser, pool),
            (string jsonData) => { },
            (ObdaRo.ConnectionError err) => { }
            );

        yield return ObdaRo.JSON.wwwJSONRequestTxtResponse(ObdaRo.APIServerAddrs.TranslationsServer() + "api/uploadPoolDebugJson", new UploadPoolDebugJsonRequestData(loggedinUser, pool),
            (string jsonData) => { },
            (ObdaRo.ConnectionError err) => { }
            );

        if(doneCallback != null) doneCallback();
    }
}
