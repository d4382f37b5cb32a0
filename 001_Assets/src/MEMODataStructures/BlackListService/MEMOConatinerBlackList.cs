using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;

namespace MEMODataStructures
{
    public class MEMOConatinerBlackList
    {
        private List<HA_DataID> Payload;

        /// <summary>
        /// Constructor for the Blacklist
        /// </summary>
        public MEMOConatinerBlackList(JsonData listAsJson)
        {
            // An empty JSON array gives an empty blacklist.
            Payload = new List<HA_DataID>();
            for (int i = 0; i < listAsJson.Count; i++)
            {
                Payload.Add(new HA_DataID(listAsJson[i]));
            }
        }

        /// <summary>
        /// Used to check if a MEMOImageContainer is part of this Blacklist
        /// </summary>
        public bool IsBlacklisted(MEMOImageContainer container)
        {
            // Matching uses HA_DataID's Equals.
            return Payload.Contains(container.ImageContainerID);
        }

        /// <summary>
        /// Removes the given container from this Blacklist.
        /// </summary>
        public IEnumerator RemoveFromBlacklist(MEMOImageContainer container, Action doneCallback)
        {
            // As this is an iterator, the check and throw run on the first MoveNext, not when the
            // method is called.
            if (!Payload.Contains(container.ImageContainerID))
                throw new Exception();

            // The local list changes before the request starts, so IsBlacklisted reflects the
            // removal at once.
            Payload.Remove(container.ImageContainerID);
            yield return ObdaRo.Images_MEMO.DelImgContainerFromBlacklist(
                container,
                UserDataSaver.instance.choosenUser,
                doneCallback);
        }

        /// <summary>
        /// Adds the given container to this Blacklist
        /// </summary>
        public IEnumerator AddToBlacklist(MEMOImageContainer container, Action doneCallback)
        {
            // Adding an ID already present throws, also on the first MoveNext.
            if (Payload.Contains(container.ImageContainerID))
                throw new Exception();

            Payload.Add(container.ImageContainerID);
            yield return ObdaRo.Images_MEMO.AddImgContainerToBlacklist(
                container,
                UserDataSaver.instance.choosenUser,
                doneCallback);
        }
    }
}
