using System;
using System.Collections.Generic;
using MEMODataStructures;

// MEMO album state of the scenes: the chosen patient's albums and black list, and what is shown or edited
public partial class MEMODataSaver
{
    public MEMOImageContainerList imageContainerList = new MEMOImageContainerList();
    public MEMOConatinerBlackList ImageContainerBlackist;

    public MEMOImageContainer currentImageContainer;
    public MEMOImageContainer editImageContainer { get; set; }
    public MEMOImageData currentImageData;
    public MEMOImageData editImageData;
    public MEMOQuestion currentQuestion;
    public MEMOQuestion editQuestion;

    public List<MEMOImageContainer> MEMOImageContainers { get { return imageContainerList.MEMOImageContainers; } }

    // (re)loads the albums and the black list of the chosen patient from the server
    public void InitImageContainerList(Action doneCallback)
    {
        StartCoroutine(ObdaRo.Images_MEMO.GetMEMOImageContainersOfPatient(UserDataSaver.instance.choosenUser, (list, blackList) =>
        {
            imageContainerList = new MEMOImageContainerList { MEMOImageContainers = list };
            ImageContainerBlackist = blackList;
            if (doneCallback != null)
                doneCallback();
        }));
    }

    public bool IsNewImageContainer(MEMOImageContainer container)
    {
        return container == null || container.ImageContainerID == null || container.ImageContainerID.IsUnset();
    }

    partial void HandleLogoutAlbums()
    {
        imageContainerList = new MEMOImageContainerList();
        ImageContainerBlackist = null;
        currentImageContainer = editImageContainer = null;
        currentImageData = editImageData = null;
        currentQuestion = editQuestion = null;
    }
}
