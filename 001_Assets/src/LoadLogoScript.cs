/*
 * Lets the logged-in user pick a clinic logo image, upload it and preview it on a paper-shaped
 * panel beside an address block. Start and OnLogoButtonClicked take the user from UserDataSaver,
 * fetch the stored logo through DownloadLogoFromWebserver, and fill the size slider and the
 * address text. OpenLoadLogoPanel fades the panel in or out. Update lays out the paper and logo
 * only when the measured panel size differs from paperPanelSize. Code that changes the logo or its
 * width therefore sets paperPanelSize to zero, forcing one relayout on the next frame. Paper shape
 * and margins follow A4 or US Letter, depending on whether the current region uses the metric
 * system.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;
using HAExtensionMethods;
using System.IO;
using System;
using DG.Tweening;

public class LoadLogoScript : MonoBehaviour {

    [SerializeField]
    GameObject canvas;

    [SerializeField]
    CanvasGroup loadLogoPanel;
    [SerializeField]
    RectTransform logoLeftSide;
    [SerializeField]
    RectTransform logoPaperImage;
    [SerializeField]
    Image logoImage;
    [SerializeField]
    Slider logoSizeSlider;
    [SerializeField]
    TMP_InputField facilityInputField;
    [SerializeField]
    TMP_InputField therapistNameInputField;
    [SerializeField]
    TMP_InputField therapistStreetInputField;
    [SerializeField]
    TMP_InputField therapistZipInputField;
    [SerializeField]
    TMP_InputField therapistCityInputField;
    [SerializeField]
    TMP_Text logoAddressField;
    [SerializeField]
    TMP_Text logoImageIdText;

    [SerializeField]
    GameObject loadLogoButton;

    /// <summary>
    /// User whose TherapistLogoImageID, display name and width percent are read and written. It is
    /// reassigned on every panel open.
    /// </summary>
    HA_User logoUser;
    /// <summary>
    /// Id of the logo most recently requested. It is set before the download completes, so it holds
    /// the id even when that download fails.
    /// </summary>
    string lastDrawnLogo = null;
    /// <summary>
    /// Texture kept from the last successful download. It is handed to the callback when the
    /// requested id is already the last one.
    /// </summary>
    Texture2D lastDrawnLogoTex = null;

    /// <summary>
    /// Paper sizes in millimetres: A4 is 210 x 297, US Letter is 215.9 x 279.4.
    /// </summary>
    const float A4Width=210f;
    const float A4Height=297f;
    const float LetterWidth=215.9f;
    const float LetterHeight=279.4f;
    /// <summary>
    /// Page margins in millimetres. Update scales them by the paper's on-screen width.
    /// </summary>
    const float paperMarginTop=25;
    const float paperMarginLeft=25;
    const float paperMarginRight=25;

    // Use this for initialization
    void Start ()
    {
        logoUser = UserDataSaver.instance.loggedinUser;
        SetLogoSprite();
        // The slider is loaded from the user, and OnLogoSizeSliderChanged writes it back, so the
        // user object holds the current width percent.
        logoSizeSlider.value = logoUser.TherapistLogoWidthPercent;
        logoAddressField.text = ReassignAddressField();
    }

    /// <summary>
    /// Panel size used for the last layout. Vector2.zero means no layout has been done yet, which
    /// forces Update to recompute.
    /// </summary>
    Vector2 paperPanelSize = Vector2.zero;

    public void OnLogoButtonClicked()
    {
        logoUser = UserDataSaver.instance.loggedinUser;
        // The panel starts fully transparent and active, so the fade in OpenLoadLogoPanel begins
        // from invisible.
        loadLogoPanel.alpha = 0;
        loadLogoPanel.gameObject.SetActive(true);
        SetLogoSprite();
        if (string.IsNullOrEmpty(logoImageIdText.text)) logoImageIdText.text = logoUser.TherapistLogoImageID;
        // The image id or file name is shown only in debug builds.
        logoImageIdText.gameObject.SetActive(Debug.isDebugBuild);
        logoSizeSlider.value = logoUser.TherapistLogoWidthPercent;
        StartCoroutine(OpenLoadLogoPanel(true));
        logoAddressField.text = ReassignAddressField();
    }

    public void OnLogoFinishedButtonClicked()
    {
        StartCoroutine(OpenLoadLogoPanel(false));
    }

    private IEnumerator OpenLoadLogoPanel(bool open)
    {
        float openDuration = 0.4f;
        if (open)
        {
            // Waits briefly before clearing paperPanelSize, so the layout is measured after the
            // just-activated panel has been laid out.
            yield return new WaitForSecondsRealtime(0.01f);
            paperPanelSize = Vector2.zero;
            loadLogoPanel.CrossFadeAlpha(1, openDuration, true, this, 0f);
            yield return new WaitForSecondsRealtime(openDuration);
        }
        else
        {        
            loadLogoPanel.CrossFadeAlpha(0, openDuration, true, this, 1f);
            // Waits the fade time plus 0.3 s before deactivating, so the fade finishes while the
            // panel is still active.
            yield return new WaitForSecondsRealtime(openDuration + 0.3f);
            loadLogoPanel.gameObject.SetActive(false);
        }
    }

    public void OnLogoSizeSliderChanged(float value)
    {
        // Stores the width as a whole percent, then forces a relayout so the logo resizes on the
        // next frame.
        logoUser.TherapistLogoWidthPercent = Mathf.RoundToInt(value);
        paperPanelSize = Vector2.zero;
    }

    TextParser TP { get { return TextParser.Instance; } }

    /// <summary>
    /// Builds the four-line address block from the localized "Logo Address Field" template. If the
    /// template does not split into exactly four lines, a fixed English placeholder is used
    /// instead. Otherwise each non-empty input replaces its line. For template "A\nB\nC\nD", name
    /// "X", zip "123" and an empty city, the result is "A\nX\nC\nD".
    /// </summary>
    string ReassignAddressField()
    {
        string logoAddress = TP.GetValue("Logo Address Field", -1);
        string[] fields = logoAddress.Split('\n');
        if (fields.Length != 4) logoAddress = "Office\nName\nStreet\nCity";
        else
        {
            if (!string.IsNullOrEmpty(facilityInputField.text)) fields[0] = facilityInputField.text;
            if (!string.IsNullOrEmpty(therapistNameInputField.text)) fields[1] = therapistNameInputField.text;
            if (!string.IsNullOrEmpty(therapistStreetInputField.text)) fields[2] = therapistStreetInputField.text;
            // The last line is replaced only when both zip and city are filled, joined with a
            // space.
            if (!string.IsNullOrEmpty(therapistZipInputField.text) && !string.IsNullOrEmpty(therapistCityInputField.text)) fields[3] = therapistZipInputField.text + " " + therapistCityInputField.text;
            logoAddress = fields[0] + "\n" + fields[1] + "\n" + fields[2] + "\n" + fields[3];
        }
        return logoAddress;
    }

    void SetLogoSprite()
    {
        // Passes lastDrawnLogo as the skip criterion, so an id that was already requested is not
        // fetched again. With no texture, the image gets the brand colour instead of a sprite.
        StartCoroutine(DownloadLogoFromWebserver(logoUser, lastDrawnLogo, (Texture2D texture, string logoId) =>
        {
            Sprite tmpSprite = LoadNewSprite(texture, 100.0f);
            logoImageIdText.text = logoUser.TherapistLogoImageDisplayName;
            
             if(tmpSprite != null)
             {
                logoImage.sprite = tmpSprite;
                logoImage.color = Color.white;
             }
             else
             {
                logoImage.color = HABranding.mainColor;
             }
             
            paperPanelSize = Vector2.zero;
        }));

    }

    void UploadLogoToWebserver(string fullFilePath, HA_User userWithLogo) 
    {
        // A null or empty path makes the whole method return without uploading or showing the
        // loading panel.
        if (string.IsNullOrEmpty(fullFilePath))
            return;

        // The loading panel is hidden again inside the upload callback.
        SceneFader.instance.ShowLoadingPanel();
        StartCoroutine(ObdaRo.General.UploadClinicLogo(fullFilePath, (string logoID, Texture2D irgnoredTxt) =>
        {
            SceneFader.instance.HideLoadingPanel();
            userWithLogo.TherapistLogoImageID = logoID;
            if (fullFilePath.Contains("file://")) fullFilePath = fullFilePath.Remove(0, "file://".Length);
            string imageDisplayName = Path.GetFileName(fullFilePath);
            userWithLogo.TherapistLogoImageDisplayName = imageDisplayName;
            logoImageIdText.text = imageDisplayName;
            logoImage.sprite = TextureFunctions.GetSprite(fullFilePath);
            paperPanelSize = Vector2.zero;
        }));
    }

    IEnumerator DownloadLogoFromWebserver(HA_User userWithLogo, string downloadSkipCriteria, Action<Texture2D, string> callback)
    {
        // Every early exit hides the loading panel, because callers may have shown it.
        if(userWithLogo == null || callback == null) { SceneFader.instance.HideLoadingPanel(); yield break;}

        string logoId = userWithLogo.TherapistLogoImageID;
        if (string.IsNullOrEmpty(logoId) || logoId == downloadSkipCriteria) { SceneFader.instance.HideLoadingPanel(); yield break; }

        SceneFader.instance.ShowLoadingPanel();
        // Downloads only when the id differs from the last requested one. Otherwise it waits one
        // frame and reuses lastDrawnLogoTex.
        if (lastDrawnLogo != logoId)
        {
            lastDrawnLogo = logoId;
            WWW www = new WWW(ObdaRo.General.TherapistLogoImageBaseURL + logoId);
            yield return www;
            SceneFader.instance.HideLoadingPanel();
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(String.Format("error: while downloading clinic logo {0}:{1}", logoId, www.error));
                // On a download error the callback is skipped, so the current sprite stays
                // unchanged.
                yield break;
            }

            lastDrawnLogoTex = www.texture;
        }
        else
        {
            yield return null;
        }

        callback(lastDrawnLogoTex, logoId);
    }

    public void OnLoadLogoButtonClicked()
    {
        // Restricts the file dialog to png, jpg and jpeg images, then uploads the chosen file for
        // the currently logged-in user.
        Crosstales.FB.ExtensionFilter[] extensions = new Crosstales.FB.ExtensionFilter[]{new Crosstales.FB.ExtensionFilter("Images", "png", "jpg", "jpeg")};
        string path = Crosstales.FB.FileBrowser.Instance.OpenSingleFile("Open Logo File","","", extensions);
        Debug.Log("OpenSingleFile: '" + path + "'", this);
        UploadLogoToWebserver(path, UserDataSaver.instance.loggedinUser);
    }

    /// <summary>
    /// Returns null for a null texture. Otherwise the sprite covers the whole texture, with its
    /// pivot at the bottom-left corner.
    /// </summary>
    Sprite LoadNewSprite(Texture2D SpriteTexture, float pixelsPerUnit = 100.0f)
    {
        Sprite NewSprite = null;
        if(SpriteTexture != null)
        {
            NewSprite = Sprite.Create(SpriteTexture,new Rect(0,0,SpriteTexture.width, SpriteTexture.height), Vector2.zero, pixelsPerUnit);
        } 

        return NewSprite;
    }

    /// <summary>
    /// Returns null when the file is missing, when reading throws, or when LoadImage cannot decode
    /// the bytes. The 2x2 texture is resized by LoadImage.
    /// </summary>
    Texture2D LoadTexture(string filePath) {
        if(File.Exists(filePath)) {
            try {
                byte[] data = File.ReadAllBytes(filePath);

                Texture2D tex = new Texture2D(2, 2);
                if(tex.LoadImage(data)) {
                    return tex;
                }
            } catch(Exception exc) {
                Debug.LogError(exc.Message + "; exception loading texture file: " + filePath);
                return null;
            }
        } else {
            Debug.LogError("missing texture file: " + filePath);
        }

        return null;
    }

    public void SetpaperPanelSizeToZero() { paperPanelSize = Vector2.zero; }

    void Update () 
    {

        // Runs only when the left-side panel's size has changed or paperPanelSize was reset to
        // zero.
        Vector2 newSize = logoLeftSide.GetSize();
        if (paperPanelSize != newSize)
        {
            paperPanelSize = newSize;
            bool metricSystem = System.Globalization.RegionInfo.CurrentRegion.IsMetric;
            float aspectRatio = metricSystem ? A4Width / A4Height: LetterWidth / LetterHeight;
            // Fits the paper inside the panel at the chosen aspect ratio. In a metric region with
            // an 800x600 panel, 800/600 > 210/297, so height limits it and the paper is about
            // 424.2 x 600.
            Vector2 paperSize = paperPanelSize.x / paperPanelSize.y > aspectRatio ? new Vector2(paperPanelSize.y * aspectRatio, paperPanelSize.y) : new Vector2(paperPanelSize.x, paperPanelSize.x / aspectRatio);
            logoPaperImage.CenterAndSetSize(paperSize, Vector2.zero);
            // The paper's pixels per millimetre come from its width and also scale the top margin.
            // For 424.2 px of A4 width, each 25 mm margin is about 50.5 px.
            float paperMarginLeftInScene = metricSystem ? paperSize.x * paperMarginLeft / A4Width : paperSize.x * paperMarginLeft / LetterWidth;
            float paperMarginRightInScene = metricSystem ? paperSize.x * paperMarginRight / A4Width : paperSize.x * paperMarginRight / LetterWidth;
            float paperMarginTopInScene = metricSystem ? paperSize.x * paperMarginTop / A4Width: paperSize.x * paperMarginTop / LetterWidth;
            // The logo takes the slider's percentage of the width between the margins. At 50,
            // (424.2 - 101) * 0.5 gives about 161.6 px, and the height keeps the texture's aspect
            // ratio.
            float logoWidthInScene = (paperSize.x - paperMarginLeftInScene - paperMarginRightInScene) * logoSizeSlider.value / 100.0f;
            float logoHeightInScene = logoWidthInScene * logoImage.sprite.texture.height / logoImage.sprite.texture.width;
            RectTransform logoImageRectTransform = logoImage.gameObject.GetComponent<RectTransform>();
            logoImageRectTransform.SetSize(new Vector2(logoWidthInScene, logoHeightInScene));
            // The position is measured from the paper's centre: one left margin in from the left
            // edge and one top margin down from the top edge. In the example that is (-161.6,
            // 249.5).
            logoImageRectTransform.localPosition = new Vector3(paperMarginLeftInScene - paperSize.x / 2.0f, paperSize.y / 2.0f - paperMarginTopInScene);
        }
    }
}
