using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Which pictures a training may get: SMEM asks with/without labels, ATFO narrows by its recognition level.
public enum ImageLabelStatus { All, WithLabels, WithoutLabels, NoLabel, NoImage, NoReal }

namespace ObdaRo
{
    // One picture of the image server (its ID, difficulty, and the calls that rate it).
    public interface IImgSet
    {
        string GetId();
        int GetDifficultyIdx();
        IEnumerator setImgDifficulty(int newDiffiIdx, HA_User user, Action doneCallback);
        IEnumerator markImgAsCritical(string comment);
        IEnumerator doNotUseAsAPHAImageForWord(string APHAWord, HA_User langInfo, int tileIdx, Action requestFinished);
    }

    // One downloadable tile of a picture, with its label.
    public interface ImgTile
    {
        Sprite GetSprite();
        string GetLabel();
        IImgSet GetParent();
        IEnumerator Download();
        IEnumerator FreeDownloadedImage();
    }

    // The pictures found for one aphasia word.
    public interface ImgTilesForWord
    {
        int GetImgTileCount();
        IEnumerator GetImageTiles(int numTilesToGet, Action<List<ImgTile>> successCallback);
    }

    public interface ImgPool_APHA
    {
        bool hasImgsForWord(string aphasiaWord);
        ImgTilesForWord forWord(string aphasiaWord);
    }

    public interface ImgPool_SMEM_CMEM_ATFO_VISE
    {
        bool DownloadNeededForGetImageTiles(int numToShow, int recgLevel, ImageLabelStatus labelStatus, string speech);
        IEnumerator GetImageTiles(int numToShow, int numToPrepare, int recgLevel, ImageLabelStatus labelStatus, string speech,
            Action<List<ImgTile>> successCallback, Action failCallback);
    }

    public class BuildImagePoolParams_SMEM_CMEM_ATFO_VISE
    {
        public HA_User user;
        public GlobalConst.HA_TrainModule trainModule;
        public List<string> requiredFreeTextImageProps;
        public List<string> disallowedFreeTextImageProps;
    }

    // Body of "api/imgList" on the image server: the picture list of one training.
    public class GetImgListRequestHelper_SMEM_CMEM_ATFO_VISE
    {
        public string at;
        public string clientVer;
        public string training;
        public string lang;
        public bool child;
        public string[] requiredFreeTextImageProps;
        public string[] disallowedFreeTextImageProps;
        public int[] themes; // the patient's chosen themes (HA_Patient.GetThemeChoice), none without a patient
    }
}
