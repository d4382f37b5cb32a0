/*
 * Sends per-image requests to the image server: changing an image's difficulty, flagging it as
 * critical, and excluding it as an APHA image for a word. Each coroutine fills a private request
 * class and serializes it with LitJson. It then posts the result as JSON through WWW and waits for
 * the request to end. Subclasses supply the image id, difficulty index and training module through
 * the abstract members.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ObdaRo
{
    public abstract class ImgSet_Base : IImgSet
    {
        public virtual IEnumerator setImgDifficulty(int newDiffiIdx, HA_User user, System.Action doneCallback)
        {
            // Maps the index to a step: ATFO uses index+1, and AMEM, VISE and SMEM use
            // (index+1)*2. Any other module, CMEM and APH0 included, throws before a request is
            // made.
            int lowestDiffi;
            switch (this.GetTrainModule())
            {
                case GlobalConst.HA_TrainModule.ATFO:

                    lowestDiffi = newDiffiIdx + 1;
                    break;

                case GlobalConst.HA_TrainModule.AMEM:
                case GlobalConst.HA_TrainModule.VISE:
                case GlobalConst.HA_TrainModule.SMEM:

                    lowestDiffi = (newDiffiIdx + 1) * 2;
                    break;

                default:
                    throw new System.NotImplementedException();
            }
            // The product is computed in float and then widened, so SMEM with index 2 gives 6 *
            // 0.1f, about 0.6 with float rounding carried into the double.
            double newDiffiVal = ((float)lowestDiffi) * 0.1f;

            SetImgDiffiRequestHelper reqHelper = new SetImgDiffiRequestHelper();
            reqHelper.imgId = this.GetId();
            // The enum name of the module is sent as the training field.
            reqHelper.training = this.GetTrainModule().ToString();
            reqHelper.newDiffiVal = newDiffiVal;
            // user must be non-null here.
            reqHelper.usrEmail = user.userEmail;
            reqHelper.auth = "base64 -d - <<< eW91IGp1c3QgbG9zdCB0aGUgZ2FtZQo=";
            reqHelper.clientVer = ClientVer.v;

            byte[] payload = Encoding.UTF8.GetBytes(LitJson.JsonMapper.ToJson(reqHelper));
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");

            WWW www = new WWW(APIServerAddrs.ImageServer() + "api/setImgDiffi", payload, headers);
            // Neither the response nor any error is inspected; doneCallback runs once the request
            // ends either way.
            yield return www;

            doneCallback();
        }
        public virtual IEnumerator markImgAsCritical(string comment)
        {
            MarkImgAsCriticalRequestHelper reqHelper = new MarkImgAsCriticalRequestHelper();
            reqHelper.id = this.GetId();
            reqHelper.auth = "base64 -d - <<< eW91IGp1c3QgbG9zdCB0aGUgZ2FtZQo=";
            reqHelper.clientVer = ClientVer.v;
            reqHelper.comment = comment;

            byte[] payload = Encoding.UTF8.GetBytes(LitJson.JsonMapper.ToJson(reqHelper));
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");
            
            WWW www = new WWW(APIServerAddrs.ImageServer() + "api/markImgCritical", payload, headers);
            // No completion callback is offered, so callers can only wait on this coroutine
            // itself.
            yield return www;

        }
        public virtual IEnumerator doNotUseAsAPHAImageForWord(string APHAWord, HA_User langInfo, int tileIdx, System.Action requestFinished)
        {
            DoNotUseForAPHARequestHelper reqHelper = new DoNotUseForAPHARequestHelper();
            reqHelper.imgId = this.GetId();
            reqHelper.tileIdx = tileIdx;
            reqHelper.auth = "base64 -d - <<< eW91IGp1c3QgbG9zdCB0aGUgZ2FtZQo=";
            reqHelper.APHAWord = APHAWord;
            reqHelper.clientVer = ClientVer.v;

            // langInfo must be non-null; the patient's speech language takes precedence over the
            // system locale.
            if (langInfo.patient != null)
            {
                reqHelper.lang = langInfo.patient.speech;
            }
            else
            {
                reqHelper.lang = GlobalConst.GetSystemUnityLocale();
            }

            byte[] payload = Encoding.UTF8.GetBytes(LitJson.JsonMapper.ToJson(reqHelper));
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");

            WWW www = new WWW(APIServerAddrs.ImageServer() + "api/doNotUseImgForAPHA", payload, headers);
            yield return www;

            // Unlike setImgDifficulty, a null callback is allowed here.
            if (requestFinished != null) { requestFinished(); }
        }
        public abstract int GetDifficultyIdx();

        public abstract string GetId();

        /// <summary>
        /// Drives both the difficulty formula and the training field in setImgDifficulty.
        /// </summary>
        protected abstract GlobalConst.HA_TrainModule GetTrainModule();

        /// <summary>
        /// Field names become JSON keys through JsonMapper, so renaming a field changes what the
        /// server receives.
        /// </summary>
        private class SetImgDiffiRequestHelper
        {
            public double newDiffiVal;
            public string training;
            public string imgId;
            public string usrEmail;
            public string auth;
            public string clientVer;
        }
        private class MarkImgAsCriticalRequestHelper
        {
            public string id;
            public string auth;
            public string clientVer;
            public string comment;
        }
        private class DoNotUseForAPHARequestHelper
        {
            public string imgId;
            public int tileIdx;
            public string auth;
            public string lang;
            public string APHAWord;
            public string clientVer;
        }

    }

}
