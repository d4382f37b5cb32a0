/*
 * Represents one album photo with its questions, tracks edits through DatasetChanged, and loads or
 * uploads the picture for Unity UI images. DownloadImage looks for a picture in this order: the
 * sprite set in this session, a static cache keyed by file ID and size and shared by all photos,
 * the PNG under persistentDataPath, and finally the server. A file found on disk or downloaded is
 * then loaded, made into a sprite and cached. UploadImage keeps the shown sprite as this photo's
 * picture right away, and takes the returned file ID when the upload finishes.
 * EmptyMEMOSpriteCache clears the shared cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

namespace MEMODataStructures
{
    // one photo of an album: title, description, place in the sequence, the uploaded image file and its questions
    public class MEMOImageData : IEquatable<MEMOImageData>
    {
        /// <summary>
        /// Ordered from small to large; GetSizeForAPI maps them to 256, 512 and 1024.
        /// </summary>
        public enum ImageFormat { IFsmall, IFmedium, IFlarge }

        string imageTitle = string.Empty;
        string imageDescription = string.Empty;
        /// <summary>
        /// Stays -1 when no sequence was set or the JSON has none.
        /// </summary>
        int imageSequence = -1;
        /// <summary>
        /// While this ID is unset, HasPhoto is false.
        /// </summary>
        HA_DataID imageFileID = new HA_DataID();
        bool photoUsePermission;

        public bool DatasetChanged { get; set; }
        /// <summary>
        /// Only a flag: the photo stays in the album's list until DeleteAllMarkedToDelete of the
        /// container removes it. Equals also compares it.
        /// </summary>
        public bool markedToDelete;
        public List<MEMOQuestion> Questions { get; private set; }

        // the picture set in this session (file, clipboard, camera, rotation), shown without download
        Sprite photoSprite;

        /// <summary>
        /// Null is stored as an empty string, so the getters never return null.
        /// </summary>
        public string ImageTitle { get { return imageTitle; } set { Set(ref imageTitle, value ?? string.Empty); } }
        public string ImageDescription { get { return imageDescription; } set { Set(ref imageDescription, value ?? string.Empty); } }
        public int ImageSequence { get { return imageSequence; } set { if (imageSequence != value) { imageSequence = value; DatasetChanged = true; } } }
        public bool PhotoUsePermission { get { return photoUsePermission; } set { if (photoUsePermission != value) { photoUsePermission = value; DatasetChanged = true; } } }
        public HA_DataID ImageFileID { get { return imageFileID; } }
        public bool HasPhoto { get { return imageFileID.IsSet(); } }

        void Set(ref string field, string value)
        {
            if (field != value) { field = value; DatasetChanged = true; }
        }

        // the questions a training can ask: written and not marked to delete
        List<MEMOQuestion> AskableQuestions(bool easy)
        {
            // Example: with one blank question, one difficult one and one normal one,
            // AllQuestionCount is 2 and EasyQuestionCount is 1.
            return Questions.FindAll(q => !q.markedToDelete && !string.IsNullOrEmpty(q.TheQuestion) && !(easy && q.IsDifficult));
        }

        public int AllQuestionCount { get { return AskableQuestions(false).Count; } }
        public int EasyQuestionCount { get { return AskableQuestions(true).Count; } }

        // a new photo starts with one empty question to fill in
        public MEMOImageData()
        {
            // Both the photo and its first question start as changed, so a new photo gets saved.
            Questions = new List<MEMOQuestion> { new MEMOQuestion() };
            DatasetChanged = true;
        }

        /// <summary>
        /// Through CopyFrom the copy also takes over DatasetChanged and markedToDelete from src.
        /// </summary>
        public MEMOImageData(MEMOImageData src) { CopyFrom(src); }

        /// <summary>
        /// Missing keys fall back to empty texts, false flags, sequence -1 and an unset file ID.
        /// The photo's DatasetChanged keeps its default false, and every question is marked
        /// unchanged.
        /// </summary>
        public MEMOImageData(JsonData json)
        {
            Questions = new List<MEMOQuestion>();
            imageTitle = Str(json, "ImageTitle");
            imageDescription = Str(json, "ImageDescr");
            photoUsePermission = json.Keys.Contains("PhotoUsePermission") && (bool)json["PhotoUsePermission"];
            imageSequence = json.Keys.Contains("ImageSequence") ? (int)json["ImageSequence"] : -1;
            string id = Str(json, "ImageID");
            // An empty ImageID leaves the file ID unset, so HasPhoto is false.
            imageFileID = id.Length > 0 ? new HA_DataID(id) : new HA_DataID();
            if (json.Keys.Contains("Questions") && json["Questions"].IsArray)
                for (int i = 0; i < json["Questions"].Count; i++)
                {
                    JsonData jq = json["Questions"][i];
                    var q = new MEMOQuestion();
                    q.TheQuestion = Str(jq, "Question");
                    MEMOQuestion.QuestionFormat f;
                    // An unknown or missing QFormat keeps the multiple-choice default of a new
                    // question.
                    if (Enum.TryParse(Str(jq, "QFormat"), out f))
                        q.QFormat = f;
                    // The two empty answers from the question's constructor are replaced by
                    // exactly the JSON's answers, so a multiple-choice question with fewer than
                    // two answers is IsEmpty.
                    q.Answers = new List<string>();
                    if (jq.Keys.Contains("Answers") && jq["Answers"].IsArray)
                        for (int a = 0; a < jq["Answers"].Count; a++)
                            q.Answers.Add((string)jq["Answers"][a] ?? string.Empty);
                    q.YesIsCorrect = jq.Keys.Contains("YesIsCorrect") && (bool)jq["YesIsCorrect"];
                    q.IsDifficult = jq.Keys.Contains("IsDifficult") && (bool)jq["IsDifficult"];
                    q.datasetChanged = false;
                    Questions.Add(q);
                }
        }

        /// <summary>
        /// Returns empty when the key is absent, null or not a string, so a number stored under a
        /// text key reads as empty.
        /// </summary>
        internal static string Str(JsonData json, string key)
        {
            if (!json.Keys.Contains(key) || json[key] == null || !json[key].IsString)
                return string.Empty;
            return (string)json[key];
        }

        // copies the data and the questions (as own copies) but keeps the picture reference
        public void CopyFrom(MEMOImageData src)
        {
            imageTitle = src.imageTitle;
            imageDescription = src.imageDescription;
            imageSequence = src.imageSequence;
            imageFileID = src.imageFileID;
            photoUsePermission = src.photoUsePermission;
            photoSprite = src.photoSprite;
            DatasetChanged = src.DatasetChanged;
            markedToDelete = src.markedToDelete;
            // Each question is copied too, so editing a question of the copy does not change the
            // source.
            Questions = src.Questions.ConvertAll(q => new MEMOQuestion(q));
        }

        // the idx-th question, counting only the easy ones if asked
        public MEMOQuestion GetMEMOQuestion(int idx, bool easy)
        {
            // Indexes into the askable list, not into Questions, so idx 0 is the first question a
            // training could ask; out of range gives null.
            List<MEMOQuestion> list = AskableQuestions(easy);
            return idx >= 0 && idx < list.Count ? list[idx] : null;
        }

        public bool IsNewQuestion(MEMOQuestion question)
        {
            // Contains uses MEMOQuestion.Equals, so a different object with the same content
            // counts as existing, not new. Null counts as new.
            return question == null || !Questions.Contains(question);
        }

        public void SetToUnchangedAfterSaving()
        {
            // Clears the changed flags of the photo and each question; markedToDelete is left as
            // it is.
            DatasetChanged = false;
            foreach (MEMOQuestion q in Questions)
                q.datasetChanged = false;
        }

        /// <summary>
        /// Compares content, including the questions in order. DatasetChanged and the session
        /// sprite are not compared.
        /// </summary>
        public bool Equals(MEMOImageData other)
        {
            if (ReferenceEquals(other, null))
                return false;
            return imageTitle == other.imageTitle && imageDescription == other.imageDescription && imageSequence == other.imageSequence
                && imageFileID == other.imageFileID && photoUsePermission == other.photoUsePermission && markedToDelete == other.markedToDelete
                && System.Linq.Enumerable.SequenceEqual(Questions, other.Questions);
        }

        // ------------------------------ pictures ------------------------------

        static readonly Dictionary<string, Sprite> spriteCache = new Dictionary<string, Sprite>();

        /// <summary>
        /// The cache is cleared at once, and doneCallback runs one frame later. Images that already
        /// show a cached sprite keep it.
        /// </summary>
        public static IEnumerator EmptyMEMOSpriteCache(Action doneCallback)
        {
            spriteCache.Clear();
            yield return null;
            if (doneCallback != null)
                doneCallback();
        }

        // the biggest size this device loads
        public static ImageFormat LimitImageFormat(ImageFormat format)
        {
            // Caps the format at IFlarge, so the three named formats pass through unchanged.
            return format > ImageFormat.IFlarge ? ImageFormat.IFlarge : format;
        }

        public static string LocalImgFilePath(string idPart, ImageFormat format)
        {
            // Example: ID part x with IFmedium gives persistentDataPath/MEMOImages/x_512.png.
            return Path.Combine(Path.Combine(Application.persistentDataPath, "MEMOImages"), idPart + "_" + format.GetSizeForAPI() + ".png");
        }

        /// <summary>
        /// The size is part of the key, so each size of one file has its own cache entry.
        /// </summary>
        static string CacheKey(HA_DataID id, ImageFormat format) { return id.ToFilenamePart() + "_" + format.GetSizeForAPI(); }

        // shows the photo in image (from this session, the cache, the local file or the server); errorCallback when there is none
        public void DownloadImage(MonoBehaviour owner, ImageFormat format, Image image, Action doneCallback, Action errorCallback, GameObject silhouette = null, float fadeDuration = 0f)
        {
            // With neither a file nor a session picture, the silhouette is shown and errorCallback
            // runs.
            if (!HasPhoto && photoSprite == null)
            {
                ShowSprite(image, null, silhouette);
                if (errorCallback != null)
                    errorCallback();
                return;
            }
            Sprite sprite;
            // The session picture comes before the cache, so a picture replaced in this session
            // shows even before its upload finishes.
            if (photoSprite != null || spriteCache.TryGetValue(CacheKey(imageFileID, format), out sprite))
            {
                ShowSprite(image, photoSprite ?? spriteCache[CacheKey(imageFileID, format)], silhouette);
                if (doneCallback != null)
                    doneCallback();
                return;
            }
            // The load runs as a coroutine on owner, so it stops if owner is destroyed or its
            // GameObject deactivated.
            owner.StartCoroutine(LoadAndShow(format, image, doneCallback, errorCallback, silhouette));
        }

        IEnumerator LoadAndShow(ImageFormat format, Image image, Action doneCallback, Action errorCallback, GameObject silhouette)
        {
            // The ID is captured first, so if an upload changes imageFileID meanwhile, the old
            // picture is still cached under the old ID.
            HA_DataID id = imageFileID;
            format = LimitImageFormat(format);
            string path = LocalImgFilePath(id.ToFilenamePart(), format);
            if (!File.Exists(path))
                yield return ObdaRo.Images_MEMO.DownloadAndSave(id, format, () => { });
            Texture2D tex = TextureFunctions.LoadFromFile(path);
            // A missing or unreadable file shows the silhouette and calls errorCallback.
            if (tex == null)
            {
                ShowSprite(image, null, silhouette);
                if (errorCallback != null)
                    errorCallback();
                yield break;
            }
            Sprite sprite = TextureFunctions.GetSprite(tex);
            sprite.name = "MEMO photo " + id.ToFilenamePart();
            spriteCache[CacheKey(id, format)] = sprite;
            // The picture is shown only if the photo still has the same file ID; otherwise it is
            // just cached, and doneCallback still runs.
            if (id == imageFileID)
                ShowSprite(image, sprite, silhouette);
            if (doneCallback != null)
                doneCallback();
        }

        static void ShowSprite(Image image, Sprite sprite, GameObject silhouette)
        {
            // With a silhouette, exactly one of it and the image is active. Without one, only the
            // sprite is set, and null clears it.
            if (silhouette != null)
            {
                silhouette.SetActive(sprite == null);
                if (image != null)
                    image.gameObject.SetActive(sprite != null);
            }
            if (image != null)
                image.sprite = sprite;
        }

        // uploads the picture shown in image as this photo's file
        public void UploadImage(MonoBehaviour owner, Image image, Action doneCallback)
        {
            // Without a picture nothing is sent, and doneCallback is never called.
            if (image == null || image.sprite == null || image.sprite.texture == null)
                return;
            Sprite sprite = image.sprite;
            // The sprite becomes this photo's picture at once, so DownloadImage shows it while the
            // upload runs.
            photoSprite = sprite;
            owner.StartCoroutine(ObdaRo.Images_MEMO.UploadUserImage("MEMOPhoto.jpg", sprite.texture, id =>
            {
                // When the upload returns, the new file ID replaces the old one and the photo is
                // marked changed.
                imageFileID = id;
                DatasetChanged = true;
                sprite.name = "MEMO photo " + id.ToFilenamePart();
                if (doneCallback != null)
                    doneCallback();
            }));
        }
    }

    public static class MEMOImageFormatExtensions
    {
        // the edge length in pixels the server scales the image to
        public static int GetSizeForAPI(this MEMOImageData.ImageFormat format)
        {
            // Any value other than small and medium, IFlarge included, gives 1024.
            switch (format)
            {
                case MEMOImageData.ImageFormat.IFsmall: return 256;
                case MEMOImageData.ImageFormat.IFmedium: return 512;
                default: return 1024;
            }
        }
    }
}
