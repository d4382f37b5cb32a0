/*
 * Holds one album's texts, settings and photo list, and uses DatasetChanged to track whether the
 * album's own fields differ from what was last saved. Each setter sets the flag only when the
 * value really changes. The constructors decide the start state: a new empty album is unchanged, a
 * copy for saving is changed, and an album read from server JSON is unchanged, as are its photos.
 * ElementCanBeUsed combines the usage bit mask with the photo and question counts.
 * SetToUnchangedAfterSaving clears the flags of the album and its photos, optionally taking a new
 * ID.
 */
using System.Collections.Generic;
using LitJson;

namespace MEMODataStructures
{
    // an album: title, description, the question texts of the trainings, icon, allowed trainings and its photos
    public class MEMOImageContainer
    {
        /// <summary>
        /// Texts start empty, and Set turns null into empty, so the getters never return null.
        /// </summary>
        string title = string.Empty, description = string.Empty, findImageQuestion = string.Empty, findTitleQuestion = string.Empty, sortImagesInstruction = string.Empty;
        bool patientCanEdit = true;
        int iconID;
        /// <summary>
        /// A new album allows only the slide show; other trainings' bits can be OR-ed in with
        /// AddContainerUse.
        /// </summary>
        uint usage = (uint)MEMOConst.ContainerUsageElement.UsageSlideShow;

        public HA_DataID ImageContainerID { get; private set; }
        public string Language { get; private set; }
        public ContainerOwnerKind Owner { get; set; }
        public bool DatasetChanged { get; private set; }
        public List<MEMOImageData> MEMOImageDatas { get; private set; }

        public string ImageContainerTitle { get { return title; } set { Set(ref title, value); } }
        public string ImageContainerDescription { get { return description; } set { Set(ref description, value); } }
        public string FindImageQuestion { get { return findImageQuestion; } set { Set(ref findImageQuestion, value); } }
        public string FindTitleQuestion { get { return findTitleQuestion; } set { Set(ref findTitleQuestion, value); } }
        public string SortImagesInstruction { get { return sortImagesInstruction; } set { Set(ref sortImagesInstruction, value); } }
        public bool PatientCanEdit { get { return patientCanEdit; } set { if (patientCanEdit != value) { patientCanEdit = value; DatasetChanged = true; } } }
        public int ContainerIconID { get { return iconID; } set { if (iconID != value) { iconID = value; DatasetChanged = true; } } }
        public uint ContainerUsage { get { return usage; } set { if (usage != value) { usage = value; DatasetChanged = true; } } }

        void Set(ref string field, string value)
        {
            // Because null is stored as empty, assigning null to an empty text does not mark the
            // album as changed.
            value = value ?? string.Empty;
            if (field != value) { field = value; DatasetChanged = true; }
        }

        public int ImageCount { get { return MEMOImageDatas.Count; } }
        /// <summary>
        /// These sum each photo's askable questions, so blank questions and those marked to delete
        /// do not count, and the easy count also leaves out difficult ones.
        /// </summary>
        public int EasyQuestionCount { get { int n = 0; foreach (MEMOImageData d in MEMOImageDatas) n += d.EasyQuestionCount; return n; } }
        public int AllQuestionCount { get { int n = 0; foreach (MEMOImageData d in MEMOImageDatas) n += d.AllQuestionCount; return n; } }

        // a new, empty album in the patient's language (unchanged: the editor saves it only once it has a title)
        public MEMOImageContainer(string language)
        {
            ImageContainerID = new HA_DataID();
            Language = language;
            Owner = ContainerOwnerKind.Unknown;
            MEMOImageDatas = new List<MEMOImageData>();
            DatasetChanged = false;
        }

        // forEdit: the same album (same ID) to edit; else a copy that is saved as a new album
        public MEMOImageContainer(MEMOImageContainer src, bool forEdit)
        {
            // Without forEdit the copy gets a fresh ID and Unknown owner, and its DatasetChanged
            // is forced true so it is saved as a new album.
            ImageContainerID = forEdit ? src.ImageContainerID : new HA_DataID();
            Language = src.Language;
            Owner = forEdit ? src.Owner : ContainerOwnerKind.Unknown;
            title = src.title; description = src.description;
            findImageQuestion = src.findImageQuestion; findTitleQuestion = src.findTitleQuestion; sortImagesInstruction = src.sortImagesInstruction;
            patientCanEdit = src.patientCanEdit; iconID = src.iconID; usage = src.usage;
            // Each photo is copied with its own question copies, so edits to this album's photos
            // leave the source's photos alone; the session sprite is still shared.
            MEMOImageDatas = src.MEMOImageDatas.ConvertAll(d => new MEMOImageData(d));
            DatasetChanged = forEdit ? src.DatasetChanged : true;
        }

        // an album as the server sends it (the ContainerData the client saved)
        public MEMOImageContainer(JsonData container, JsonData id, ContainerOwnerKind owner)
        {
            // Missing text keys give empty strings through Str. A missing IconID gives 0, a
            // missing PatCanEdit gives false (unlike the true of a new album), and a missing Usage
            // gives slide show only.
            ImageContainerID = new HA_DataID(id);
            Owner = owner;
            title = MEMOImageData.Str(container, "Title");
            description = MEMOImageData.Str(container, "Description");
            findImageQuestion = MEMOImageData.Str(container, "FindImageQuestion");
            findTitleQuestion = MEMOImageData.Str(container, "FindTitleQuestion");
            sortImagesInstruction = MEMOImageData.Str(container, "SortImagesInstruction");
            Language = MEMOImageData.Str(container, "Language");
            iconID = container.Keys.Contains("IconID") ? (int)container["IconID"] : 0;
            patientCanEdit = container.Keys.Contains("PatCanEdit") && (bool)container["PatCanEdit"];
            usage = container.Keys.Contains("Usage") ? (uint)(long)container["Usage"] : (uint)MEMOConst.ContainerUsageElement.UsageSlideShow;
            MEMOImageDatas = new List<MEMOImageData>();
            if (container.Keys.Contains("MetadataAndQuestions") && container["MetadataAndQuestions"].IsArray)
                for (int i = 0; i < container["MetadataAndQuestions"].Count; i++)
                {
                    var d = new MEMOImageData(container["MetadataAndQuestions"][i]);
                    // Each loaded photo is marked unchanged, and the album's own flag keeps its
                    // default false, so a freshly loaded album needs no save.
                    d.SetToUnchangedAfterSaving();
                    MEMOImageDatas.Add(d);
                }
        }

        public MEMOImageData GetMEMOImageData(int idx)
        {
            // An index out of range returns null instead of throwing.
            return idx >= 0 && idx < MEMOImageDatas.Count ? MEMOImageDatas[idx] : null;
        }

        // whether the album's photos and questions allow the training (and, if checkUsage, whether the album allows it)
        public bool ElementCanBeUsed(MEMOConst.ContainerUsageElement element, bool checkUsage)
        {
            // Example: if usage holds only the slide show bit and checkUsage is true, every other
            // element returns false even with enough photos; with checkUsage false, only the
            // counts decide.
            if (checkUsage && (usage & (uint)element) == 0)
                return false;
            switch (element)
            {
                case MEMOConst.ContainerUsageElement.UsageSlideShow: return ImageCount > 0;
                case MEMOConst.ContainerUsageElement.UsageAskEasyQuestions: return EasyQuestionCount > 0;
                case MEMOConst.ContainerUsageElement.UsageAskAllQuestions: return AllQuestionCount > 0;
                // Any other training needs at least two photos.
                default: return ImageCount > 1;
            }
        }

        public static uint AddContainerUse(uint usage, MEMOConst.ContainerUsageElement element)
        {
            return usage | (uint)element;
        }

        public void SetToUnchangedAfterSaving(HA_DataID newID)
        {
            // A null newID keeps the current ID; the flags are cleared either way.
            if (newID != null)
                ImageContainerID = newID;
            DatasetChanged = false;
            foreach (MEMOImageData d in MEMOImageDatas)
                d.SetToUnchangedAfterSaving();
        }

        public void ReplaceMEMOImageDatasAndMarkAsChanged(List<MEMOImageData> imageDatas)
        {
            // The list is copied, so later changes to the caller's list do not reach the album,
            // but the photo objects themselves are shared.
            MEMOImageDatas = new List<MEMOImageData>(imageDatas);
            DatasetChanged = true;
        }

        public void DeleteAllMarkedToDelete()
        {
            // Photos marked to delete go first, then marked questions of the remaining photos. The
            // album flag is set only if something was removed, and the photo's own flag is left as
            // it is.
            if (MEMOImageDatas.RemoveAll(d => d.markedToDelete) > 0)
                DatasetChanged = true;
            foreach (MEMOImageData d in MEMOImageDatas)
                if (d.Questions.RemoveAll(q => q.markedToDelete) > 0)
                    DatasetChanged = true;
        }
    }
}
