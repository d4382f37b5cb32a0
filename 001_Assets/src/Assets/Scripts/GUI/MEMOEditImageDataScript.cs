/*
 * Drives an editor screen for one image record: it fills title and description fields from the
 * shared editImageData and shows a confirmation panel when leaving with changes. It can also
 * rotate the photo, open a camera panel, or crop the photo with four draggable lines. Start
 * creates a blank record when none is being edited, so every later method can rely on
 * MEMODataSaver.instance.editImageData being non-null. Image edits reach the record through
 * SetCurrentImageTex, which sets imageHasChanged and dataHasBeenChanged. CheckInputFields then
 * writes the texts and uploads the image before either exit button leaves the scene. Cropping runs
 * in Update while the mouse is held: it clamps the grabbed line between its recorded limit and the
 * opposite line, then resizes the apertures to match.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static MiscDataStructures;
using DG.Tweening;

public class MEMOEditImageDataScript : MonoBehaviour
{
    public GameObject messagePanel;                   // 無効にしておくとよい
    public GameObject silhouetteImage;                // 「写真を撮ってください」画像
    public GameObject takePictureButton;              // 無効にしておくとよい
    public GameObject cutImagePanel;                  // 無効にしておくとよい
    public GameObject cutPreviewButton;               // 無効にしておくとよい
    public GameObject cutDoButton;                    // 無効にしておくとよい
    public GameObject webCamPanel;                    // 無効にしておくとよい
    public GameObject notSavedPanel;                  // 無効にしておくとよい

    public TMP_InputField ifTitle;
    public TMP_InputField ifDescription;

    public TextMeshProUGUI debugText;
    public TextMeshProUGUI messageText;

    /// <summary>
    /// Indexed by LineKind like cutLines; each one fills the strip between its line and the
    /// matching edge of cutImageCenterPanel.
    /// </summary>
    public RectTransform[] cutApertures;
    /// <summary>
    /// Indexed by (int)LineKind in the order Top, Right, Bottom, Left, so at least four entries in
    /// that order are needed; each entry needs a BoxCollider for the raycast grab.
    /// </summary>
    public RectTransform[] cutLines;
    public RectTransform cutImageCenterPanel;

    public Image photoImage;
    public Image cutImage;
    public Image cutPreviewImage;
    public Image rotatePictureButtonImage;

    public Sprite waitCursor;
    public Sprite eyeSprite;
    public Sprite eyeCrossedSprite;

    /// <summary>
    /// True when Start found no record being edited; saving then appends the record to the
    /// container instead of copying it back onto currentImageData.
    /// </summary>
    private bool isNewDataset;
    /// <summary>
    /// Set only by image edits; CheckInputFields uploads the image only when this is true, so
    /// text-only edits skip the upload.
    /// </summary>
    private bool imageHasChanged;
    /// <summary>
    /// Decides whether the back button asks for confirmation; it starts from the record's
    /// DatasetChanged and is raised by text, rotate or crop edits.
    /// </summary>
    private bool dataHasBeenChanged;

    private const string LOADIMGDIR = "Last_Load_Img_Dir";

    private enum LineKind { Top, Right, Bottom, Left, Unknown };

    private const float ARROWSIZE = 50.0f;              // 100%において切抜き線をつまむ矢印の大きさ
    private const float ARROWLINEWIDTH = 3.0f;          // 100%において切抜き線の幅
    /// <summary>
    /// Like the three fields below, it is a world-space coordinate recorded when the crop panel
    /// opens, so a line can never be dragged past the edge of the fitted image.
    /// </summary>
    private float limitTopPos;     // 切抜き線を動かせる上端位置
    private float limitRightPos;    // 切抜き線を動かせる右端位置
    private float limitBottomPos;   // 切抜き線を動かせる下端 
    private float limitLeftPos;     // 切抜き線を動かせる左端
    private bool  previewMode;      // 写真をカットした結果安を見てるか？
    private LineKind currentMoveKind = LineKind.Unknown;    // いま動かしてる切り取り線の種類

    /// <summary>
    /// Set on every raycast hit, even on objects that are not cut lines; dragging still happens
    /// only while currentMoveKind is known.
    /// </summary>
    private RectTransform gameObjectToDrag;
    /// <summary>
    /// World position of the grabbed line at mouse-down; it supplies the axis the line must not
    /// move along.
    /// </summary>
    private Vector3 GOcenter;
    /// <summary>
    /// Distance from the grabbed line to the cursor at mouse-down; subtracting it while dragging
    /// keeps the line from jumping under the cursor.
    /// </summary>
    private Vector3 offset;

    void Start()
    {
        // シーンフェーダーに戻った際のシーンを設定
        SceneFader.instance.ReplaceSceneToReturn("MEMOEditorScene");

        // エディターからの「新規作成」時にはデータベースに保存しないデータそのものを作成
        isNewDataset = (MEMODataSaver.instance.editImageData == null);
        if (isNewDataset)
        {
            MEMODataSaver.instance.editImageData = new MEMODataStructures.MEMOImageData();
        }

        // ウエブカムデバイスが無い場合には、「写真を撮る」ボタンを無効化する
        takePictureButton.SetActive(WebCamTexture.devices.Length != 0);

        FillEditElements();

        // Read after FillEditElements, so any flag change made while filling the fields is
        // overwritten by the stored state.
        dataHasBeenChanged = MEMODataSaver.instance.editImageData.DatasetChanged;

        debugText.gameObject.SetActive(Debug.isDebugBuild);
    }

    private void FillEditElements()
    {
        ifTitle.text = MEMODataSaver.instance.editImageData.ImageTitle;
        ifDescription.text = MEMODataSaver.instance.editImageData.ImageDescription;

        int nEasy = MEMODataSaver.instance.editImageData.EasyQuestionCount;
        // Hard questions are derived as the total minus the easy ones; for example, 7 in all with
        // 3 easy shows 4 hard.
        int nHard = MEMODataSaver.instance.editImageData.AllQuestionCount - nEasy;
        debugText.text = $"{nEasy} leichte Frage(n), {nHard} schwere Frage(n)";

        ifTitle.Select();

        // The image is loaded asynchronously through this component; silhouetteImage is passed so
        // the placeholder can be handled when the record has no picture.
        MEMODataSaver.instance.editImageData.DownloadImage(this,MEMODataStructures.MEMOImageData.ImageFormat.IFlarge, photoImage,null,null,silhouetteImage,0.2f);
        imageHasChanged = false;      // 自分が設定したのでフラグリセット
    }
    

    //////////////////////////////////////////////////////////
    // ボタン反応処理
    //

    /// <summary>
    /// 「セーブ」ボタンがクリックされた。データ保存を行うか否かの質問を行うメッセージを出す
    /// </summary>
    public void OnSaveButtonClicked()
    {
        // Hidden first because this handler is also reachable from the not-saved confirmation
        // panel.
        notSavedPanel.SetActive(false);

        if (CheckInputFields())
        {
            if (isNewDataset)
            {
                // A new record becomes part of the container only here; the Questions button and
                // the back buttons never add it.
                MEMODataSaver.instance.editImageContainer.MEMOImageDatas.Add(MEMODataSaver.instance.editImageData);
            }
            else
            {
                // 編集しているデータセットは、テキストボックスからの反映以外の、
                // 画像や問題差し替えなどの反映をコピーバックする必要がある
                MEMODataSaver.instance.currentImageData.CopyFrom(MEMODataSaver.instance.editImageData);
            }

            // ここでSAVEはしない。すべてのシーンを越えて反映されるデータが、絵に関する行為でしか反映されないため、
            // 途中の画面でセーブしてもらっても、（レベルセレクトシーンに来ないと）反映される機会が無いため。
            SceneFader.instance.LoadScene("MEMOEditorScene");       // エディターシーンに戻る
        }
    }

    /// <summary>
    /// 入力データセットのチェック。('true' なら次の処理に進む、'false' なら修正後再挑戦)
    /// </summary>
    /// <returns></returns>
    private bool CheckInputFields()
    {
        // A title of only spaces counts as empty; on this failure nothing has been written into
        // editImageData yet.
        if (ifTitle.text.Trim() == "")
        {
            ShowMessage("Der Titel des Bildes darf nicht leer sein.");
            return false;
        }

        // Trimmed texts are stored only after the title check passes, so a rejected save leaves
        // the record's texts unchanged.
        MEMODataSaver.instance.editImageData.ImageTitle = ifTitle.text.Trim();
        MEMODataSaver.instance.editImageData.ImageDescription = ifDescription.text.Trim();

        if (imageHasChanged)
        {
            MEMODataSaver.instance.editImageData.UploadImage(this, photoImage,null);
        }
        
        return true;        // 次の処理に進む
    }

    /// <summary>
    /// いわゆる「問題」ボタン。データをチェックして保存した後、問題セレクトシーンに遷移する。
    /// </summary>
    public void OnQuestionsButtonClicked()
    {
        // Validates and writes the texts and image just as Save does, but neither appends a new
        // record nor copies it back to currentImageData.
        if (CheckInputFields())
        {
            SceneFader.instance.LoadScene("MEMOQuestionListScene");        // 問題シーンに行く
        }
    }


    /// <summary>
    /// エラー等のメッセージを表示する。
    /// </summary>
    /// <param name="s"></param>
    private void ShowMessage(string s)
    {
        messagePanel.SetActive(true);

        TextParser.Instance.SetTextToValue (messageText, s, false);
    }

    /// <summary>
    /// 与えられた最大枠い収まるよう、縦横比が反映された画像サイズを返す。
    /// </summary>
    private Vector2 CalcMaxImgSize(Vector2 maxAvailSpace, Vector2 textureSize)
    {
        // The fit compares aspect ratios. For a 400x300 space (1.33) and an 800x400 texture (2.0),
        // the width limits, giving 400x200. A 300x600 texture (0.5) is height-limited instead,
        // giving 150x300.
        float panelAspect = maxAvailSpace.x / maxAvailSpace.y;              // 貼り付ける場所の縦横比
        float imgAspect = textureSize.x / textureSize.y;                    // 画像の縦横比

        Vector2 imgSize = maxAvailSpace;
        if (panelAspect < imgAspect)
        {
            imgSize.y = imgSize.x / imgAspect;
        }
        else
        {
            imgSize.x = imgSize.y * imgAspect;
        }

        return imgSize;
    }

    /// <summary>
    /// 「90度回転」ボタン
    /// </summary>
    public void OnRotatePictureButtonClicked()
    {
        // Needs a loaded texture; without one the button does nothing.
        if (photoImage == null || photoImage.sprite == null || photoImage.sprite.texture == null) return;

        StartCoroutine(CRRotatePictureButton());
    }

    private IEnumerator CRRotatePictureButton()
    {
        // The button's own sprite is kept so it can be restored after the wait cursor.
        Sprite rotateSprite = rotatePictureButtonImage.sprite;
        rotatePictureButtonImage.sprite = waitCursor;
        // Yielding lets the wait cursor be drawn before the rotation runs in this frame.
        yield return new WaitForSecondsRealtime(0.01f);          // 途中で処理が止まってしまう恐れがあるので、できるだけ確実にしたいので・・

        Texture2D tex = TextureFunctions.RotateTexture(photoImage.sprite.texture, TextureFunctions.Rotate.Right);

        rotatePictureButtonImage.sprite = rotateSprite;

        // SetCurrentImageTex also caps the rotated texture at 2048 and raises both change flags.
        SetCurrentImageTex(tex);
        imageHasChanged = true;
        dataHasBeenChanged = true;
    }

    /// <summary>
    /// カメラで写真を撮る処理を開始する
    /// </summary>
    public void OnTakePictureButtonClicked()
    {
        // Activating the panel starts the capture; any exception it throws is only logged, and the
        // editor stays as it is.
        try {
            webCamPanel.SetActive(true);
        }
        catch (System.Exception e)
        {
            Debug.LogError("TakePicture failed, error message: " + e.Message);
        }
    }

    //// 写真ファイルを読み込むためのファイルパス保存
    private string OpenFileDirectory
    { 
        // Remembered across sessions through HaPlayerPrefs under the LOADIMGDIR key.
        get { return HaPlayerPrefs.GetString(LOADIMGDIR); }
        set { HaPlayerPrefs.SetString(LOADIMGDIR,value); }
    }

    /// <summary>
    /// 画像ファイルを読み込むボタン
    /// </summary>
    public void OnLoadPictureButtonClicked()
    {
    }

    /// <summary>
    /// 写真の切り取りボタンがクリックされた。
    /// 
    /// すでに読みこまれている写真Spriteに対して、切り取りを行うための矢印を表示し、
    /// それを動かせるようにする。
    /// </summary>
    public void OnCutPictureButtonClicked()
    {
        // Cropping needs a loaded photo; with none, the panel never opens.
        if (photoImage == null || photoImage.sprite == null || photoImage.sprite.texture == null) return;

        // Each opening starts in line mode, showing the lines and apertures rather than a cropped
        // preview.
        previewMode = false;
        cutImagePanel.SetActive(true);
        EnablePreviewElements();                // プレビューボタンとその解除設定のみイネーブル（他は切り取りアロー見せているほう）

        // The crop panel works on its own sprite built from the photo texture, so photoImage stays
        // untouched until Do is pressed.
        cutImage.sprite = TextureFunctions.GetSprite(photoImage.sprite.texture);

        // The 100-unit margin leaves room for the arrow handles around the image before the aspect
        // fit is applied.
        float maxImageWidth = cutImageCenterPanel.rect.width - 100;      // 周りにタグが来るので・・
        float maxImageHeight = cutImageCenterPanel.rect.height - 100;    // 周りにタグが来るので・・
        Vector2 cutImgSize = CalcMaxImgSize(
            new Vector2(maxImageWidth, maxImageHeight),
            new Vector2(cutImage.sprite.texture.width, cutImage.sprite.texture.height)
            );

        cutImage.gameObject.GetComponent<RectTransform>().sizeDelta = cutImgSize;

        // 切抜き矢印の配置
        // まずは矢印がイラストの枠からはみ出さないサイズに・・
        for (
            LineKind kind = LineKind.Top; kind < LineKind.Unknown; kind++)
        {
            // Each line spans the whole panel along its length but stays ARROWLINEWIDTH thick. Its
            // collider is ARROWSIZE thick so it is easier to grab. The line starts on the edge of
            // the fitted image: for a 400x200 fit, Top is at y 100, Bottom at -100, Right at x 200
            // and Left at -200.
            switch (kind)
            {
                // 「切り取り線」を動かして決めるけど、
                // 外に飛んでいかないように「移動可能な上下左右の位置」を設定する。
                // 矢印の Sprite は一定幅だけど、実際のクリック位置はかなり広いほうがユーザーインターフェースの質が上がる。(ドラッグ中に矢印が中央を越える可能性もあるし）
                // 
                // 着眼点：
                // アンカーは相対位置を持っている。いま動く方向と直行方向は、フレームと同じ位置を相対位置で持っている。(top,right,bottom,left)
                // movable方向は、絶対位置とイラスト表示範囲から定める。
                //
                case LineKind.Top:
                    cutLines[(int)kind].sizeDelta = new Vector2(cutImageCenterPanel.rect.width, ARROWLINEWIDTH);
                    cutLines[(int)kind].gameObject.GetComponent<BoxCollider>().size = new Vector3(cutImageCenterPanel.rect.width, ARROWSIZE, 1f);
                    cutLines[(int)kind].localPosition = new Vector3(0.0f, cutImgSize.y / 2, 0.0f);

                    // The limit is read as a world position right after the local placement, so it
                    // matches the coordinates used while dragging.
                    limitTopPos = cutLines[(int)kind].position.y;
                    break;
                case LineKind.Right:
                    cutLines[(int)kind].sizeDelta = new Vector2(ARROWLINEWIDTH, cutImageCenterPanel.rect.height);
                    cutLines[(int)kind].gameObject.GetComponent<BoxCollider>().size = new Vector3(ARROWSIZE, cutImageCenterPanel.rect.height, 1f);
                    cutLines[(int)kind].localPosition = new Vector3(cutImgSize.x / 2, 0.0f);

                    limitRightPos = cutLines[(int)kind].position.x;
                    break;
                case LineKind.Bottom:
                    cutLines[(int)kind].sizeDelta = new Vector2(cutImageCenterPanel.rect.width, ARROWLINEWIDTH);
                    cutLines[(int)kind].gameObject.GetComponent<BoxCollider>().size = new Vector3(cutImageCenterPanel.rect.width, ARROWSIZE, 1f);
                    cutLines[(int)kind].localPosition = new Vector3(0.0f, -cutImgSize.y / 2.0f, 0.0f);

                    limitBottomPos = cutLines[(int)kind].position.y;
                    break;
                // Only Left reaches the default branch, because the loop stops before Unknown.
                default:
                    cutLines[(int)kind].sizeDelta = new Vector2(ARROWLINEWIDTH, cutImageCenterPanel.rect.height);
                    cutLines[(int)kind].gameObject.GetComponent<BoxCollider>().size = new Vector3(ARROWSIZE, cutImageCenterPanel.rect.height, 1f);
                    cutLines[(int)kind].localPosition = new Vector3(-cutImgSize.x / 2.0f, 0.0f);

                    limitLeftPos = cutLines[(int)kind].position.x;
                    break;
            }
        }

        ResizeApertures();          // 線を動かして中央を大きくする処理
    }

    /// <summary>
    /// 写真切り抜き用の矢印による枠を動かした時に、被写体の中央を大きくする処理
    /// </summary>
    private void ResizeApertures()
    {
        // Top and Bottom span the horizontal gap between Left and Right and are centred on it.
        // Right and Left span from their line to the panel's side. For a 600x400 panel with Top at
        // y 100, the top aperture is 200 - 100 = 100 high.
        for (LineKind kind = LineKind.Top; kind < LineKind.Unknown; kind++)
        {
            switch (kind)
            {
                case LineKind.Top:
                    cutApertures[(int)kind].sizeDelta = new Vector2(
                       cutLines[(int)LineKind.Right].localPosition.x - cutLines[(int)LineKind.Left].localPosition.x,
                       (cutImageCenterPanel.rect.height / 2) - cutLines[(int)kind].localPosition.y
                    );
                    Vector3 topContainerPos = cutApertures[(int)kind].localPosition;
                    topContainerPos.x = (cutLines[(int)LineKind.Right].localPosition.x + cutLines[(int)LineKind.Left].localPosition.x) / 2;
                    cutApertures[(int)kind].localPosition = topContainerPos;
                    break;
                case LineKind.Right:
                    cutApertures[(int)kind].sizeDelta = new Vector2(
                       (cutImageCenterPanel.rect.width / 2) - cutLines[(int)kind].localPosition.x,
                       cutApertures[(int)kind].sizeDelta.y);
                    break;
                case LineKind.Bottom:
                    cutApertures[(int)kind].sizeDelta = new Vector2(
                       cutLines[(int)LineKind.Right].localPosition.x - cutLines[(int)LineKind.Left].localPosition.x,
                       (cutImageCenterPanel.rect.height / 2) + cutLines[(int)kind].localPosition.y
                    );
                    Vector3 bottomContainerPos = cutApertures[(int)kind].localPosition;
                    bottomContainerPos.x = (cutLines[(int)LineKind.Right].localPosition.x + cutLines[(int)LineKind.Left].localPosition.x) / 2;
                    cutApertures[(int)kind].localPosition = bottomContainerPos;
                    break;
                default:
                    cutApertures[(int)kind].sizeDelta = new Vector2(
                        (cutImageCenterPanel.rect.width / 2) + cutLines[(int)kind].localPosition.x,
                        cutApertures[(int)kind].sizeDelta.y);
                    break;
            }
        }
    }

    /// <summary>
    /// カットに対してキャンセルボタンが指示されたので、切り取り作業パネルを破棄する
    /// </summary>
    public void OnCutUndoButtonClicked()
    {
        // Cancelling only hides the panel. The photo and change flags stay as they were, and the
        // line positions are reset the next time the panel opens.
        cutImagePanel.SetActive(false);
    }

    /// <summary>
    /// カットに対して実行ボタンが指示されたので、切り取り作業パネルを破棄し、選ばれた画像範囲で新しい画像を作る
    /// </summary>
    public void OnCutDoButtonClicked()
    {
        // In preview mode cutImage already holds the cropped texture, so it is used as is;
        // otherwise the crop is computed now. Either way, SetCurrentImageTex raises the change
        // flags.
        SetCurrentImageTex(previewMode ? cutImage.sprite.texture : CutTextureToLines(cutImage.sprite.texture));
        cutImagePanel.SetActive(false);
    }

    /// <summary>
    /// プレビューボタンがクリックされると、枠線が非表示になり、実際の切り取り結果が表示される。
    /// また、切り取り中に押された場合は、切り取った画像範囲が表示される。
    /// </summary>
    public void OnCutPreviewButtonClicked()
    {
        // Each press flips the mode; the lines are only hidden, not moved, so switching back
        // restores the same frame.
        previewMode = !previewMode;

        Texture2D previewTexture = null;

        // Leaving preview falls back to photoImage's texture, because cutImage now holds the
        // cropped one.
        if (previewMode)
            previewTexture = CutTextureToLines(cutImage.sprite.texture);
        else
            previewTexture = photoImage.sprite.texture;

        if (previewTexture != null)
        {
            cutImage.sprite = TextureFunctions.GetSprite(previewTexture);

            float maxImageWidth = cutImageCenterPanel.rect.width - 100;      // 周りにタグが来るので・・
            float maxImageHeight = cutImageCenterPanel.rect.height - 100;    // 周りにタグが来るので・・
            // The fit is redone because the cropped texture usually has a different aspect ratio
            // from the full photo.
            Vector2 cutImgSize = CalcMaxImgSize(
                new Vector2(maxImageWidth, maxImageHeight),
                new Vector2(cutImage.sprite.texture.width, cutImage.sprite.texture.height)
                );

            cutImage.gameObject.GetComponent<RectTransform>().sizeDelta = cutImgSize;
        }

        EnablePreviewElements();
    }

    /// <summary>
    /// 枠線に従って新しい画像を作る
    /// </summary>
    /// <param name="aTexture"></param>
    /// <returns></returns>
    private Texture2D CutTextureToLines(Texture2D aTexture)
    {
        // The fitted image rect is the scale, so the values below do not depend on the panel size.
        Rect rect = cutImage.rectTransform.rect;
        // 枠線の位置と、元の画像の中央から右・上にどれだけ離れているかで、画面スケールで求めた長さを、ピクセルの割合に直す
        float top = ARROWSIZE - cutLines[(int)LineKind.Top].localPosition.y * 100.0f / rect.height;
        float left = ARROWSIZE - cutLines[(int)LineKind.Right].localPosition.x * 100.0f / rect.width;
        float bottom = ARROWSIZE + cutLines[(int)LineKind.Bottom].localPosition.y * 100.0f / rect.height;
        float right = ARROWSIZE + cutLines[(int)LineKind.Left].localPosition.x * 100.0f / rect.width;

        return TextureFunctions.CutTexture(aTexture, top, left, bottom, right);
    }

    /// <summary>
    /// 切り取り画像をプレビューしている場合で、文字タグなどがデータの範囲外にあるために入力できない場合、プレビューボタンだけを表示する
    /// </summary>
    private void EnablePreviewElements()
    {
        // The eye icon shows the action the next press will take: crossed while previewing, open
        // while editing lines.
        if (previewMode)
            cutPreviewImage.sprite = eyeCrossedSprite;
        else
            cutPreviewImage.sprite = eyeSprite;

        // A fixed four matches the four LineKind entries. Hidden lines also lose their colliders,
        // so Update's raycast cannot grab them while previewing.
        for (int i = 0; i < 4; i++)
        {
            cutLines[i].gameObject.SetActive(!previewMode);
            cutApertures[i].gameObject.SetActive(!previewMode);
        }
    }

    //////////////////////////////////////////////////
    // 切り取り線クリック中に動かす処理

    private void Update()
    {
        // Runs every frame even when the crop panel is closed; with the lines inactive, no raycast
        // hits them and nothing moves.
        if (Input.GetMouseButtonDown(0))
        {
            FindCutlineFromMousePos(Input.mousePosition);
        }
        // マウスが押下されているとき
        if (Input.GetMouseButton(0))
        {
            MoveCutlineFromMousePos(Input.mousePosition);
        }
        // マウスが離されたとき
        if (Input.GetMouseButtonUp(0))
        {
            // Resetting on release stops a later hold from moving the line that was grabbed
            // before.
            currentMoveKind = LineKind.Unknown;
        }
    }

    private void FindCutlineFromMousePos(Vector3 mousePos)
    {
        Ray ray = Camera.main.ScreenPointToRay(mousePos);

        // A 3D physics raycast is used, which is why the lines carry BoxColliders; the first
        // collider hit decides the grab.
        if (Physics.Raycast(ray, out RaycastHit hit))
        {
            gameObjectToDrag = hit.collider.gameObject.GetComponent<RectTransform>();

            for (int i = 0; i < 4; i++)
            {
                // A hit on anything other than the four lines leaves currentMoveKind unchanged,
                // which is Unknown after the last release, so no drag starts.
                if (gameObjectToDrag == cutLines[i])
                {
                    currentMoveKind = (LineKind)i;
                    break;
                }
            }

            GOcenter = gameObjectToDrag.position;
            Vector3 gameObjectMousePos = Camera.main.ScreenToWorldPoint(mousePos);
            offset = gameObjectMousePos - GOcenter;
        }
    }

    private void MoveCutlineFromMousePos(Vector3 mousePos)
    {
        if (currentMoveKind != LineKind.Unknown)
        {
            Vector3 gameObjectCurrentScreenPoint
                = Camera.main.ScreenToWorldPoint(mousePos);

            Vector3 gameObjectCursorPoint = gameObjectCurrentScreenPoint - offset;

            switch (currentMoveKind)
            {
                case LineKind.Top:          // 上下は y, 左右は x だけ動く
                    // Each line moves on one axis only. It is clamped to its outer limit and to
                    // the opposite line's current position, so opposite lines can meet but never
                    // cross.
                    float posY = gameObjectCursorPoint.y;
                    if (posY > limitTopPos)
                    {
                        posY = limitTopPos;
                    }
                    else if (posY < cutLines[(int)LineKind.Bottom].position.y)
                    {
                        posY = cutLines[(int)LineKind.Bottom].position.y;
                    }

                    gameObjectToDrag.position
                        = new Vector3(GOcenter.x, posY, GOcenter.z);
                    break;
                case LineKind.Right:
                    float posX = gameObjectCursorPoint.x;
                    if (posX > limitRightPos)
                    {
                        posX = limitRightPos;
                    }
                    else if (posX < cutLines[(int)LineKind.Left].position.x)
                    {
                        posX = cutLines[(int)LineKind.Left].position.x;
                    }

                    gameObjectToDrag.position
                        = new Vector3(posX, GOcenter.y, GOcenter.z);
                    break;
                case LineKind.Bottom:
                    posY = gameObjectCursorPoint.y;
                    if (posY < limitBottomPos)
                    {
                        posY = limitBottomPos;
                    }
                    else if (posY > cutLines[(int)LineKind.Top].position.y)
                    {
                        posY = cutLines[(int)LineKind.Top].position.y;
                    }

                    gameObjectToDrag.position
                        = new Vector3(GOcenter.x, posY, GOcenter.z);
                    break;
                default:
                    posX = gameObjectCursorPoint.x;
                    if (posX < limitLeftPos)
                    {
                        posX = limitLeftPos;
                    }
                    else if (posX > cutLines[(int)LineKind.Right].position.x)
                    {
                        posX = cutLines[(int)LineKind.Right].position.x;
                    }

                    gameObjectToDrag.position
                        = new Vector3(posX, GOcenter.y, GOcenter.z);
                    break;
            }

            // The apertures follow the line at once, so the shaded area tracks the drag frame by
            // frame.
            ResizeApertures();
            float distanceX = cutLines[(int)LineKind.Right].position.x - cutLines[(int)LineKind.Left].position.x;
            float distanceY = cutLines[(int)LineKind.Top].position.y - cutLines[(int)LineKind.Bottom].position.y;

            // 切抜き 0 pixel 未満にはしないように。
            float limit = 0.1f;
            // When the lines are closer than 0.1 world units in either direction, Preview and Do
            // are hidden so an empty crop cannot be made. For example, Left at 1.00 and Right at
            // 1.05 gives 0.05 and hides both buttons.
            bool isShow = !(distanceX < limit || distanceY < limit);

            cutPreviewButton.SetActive(isShow);
            cutDoButton.SetActive(isShow);
        }
    }

    /// <summary>
    /// 現在編集中の画像テクスチャを差し替える
    /// </summary>
    public void SetCurrentImageTex(Texture2D aTex)
    {
        // 画像なしなら、それをお知らせする画像を表示する
        silhouetteImage.SetActive(aTex == null);
        // A null texture just shows the silhouette placeholder. The old sprite and both change
        // flags are kept.
        photoImage.gameObject.SetActive(aTex != null);

        if (aTex != null)
        {
            // Textures larger than 2048 are reduced before use, and this applies to rotate, crop
            // and any other caller.
            aTex = TextureFunctions.LimitTextureSize(aTex, 2048);
            photoImage.sprite = TextureFunctions.GetSprite(aTex);
            imageHasChanged = true;
            dataHasBeenChanged = true;
        }
    }

    /// <summary>
    /// 入力欄に変更があったので、変更フラグを立てておく
    /// </summary>
    /// <param name="s"></param>
    public void OnIfValueChanged(string s)
    {
        // Any text edit counts as a change; the string itself is not used.
        dataHasBeenChanged = true;
    }

    /// <summary>
    /// 戻るボタンの処理
    /// </summary>
    public void OnBackButtonClicked()
    {
        // With unsaved changes, leaving goes through notSavedPanel, whose buttons lead to
        // OnSaveButtonClicked or OnSaveNoButtonClicked.
        if (dataHasBeenChanged)
        {
            notSavedPanel.SetActive(true);
        }
        else
        {
            SceneFader.instance.LoadSceneBefore(null, loadOnlyReplaced: true);
        }
    }


    public void OnSaveNoButtonClicked()
    {
        // Leaves without CheckInputFields, so field texts are not written into editImageData and a
        // new record is not added to the container.
        SceneFader.instance.LoadSceneBefore(null, loadOnlyReplaced: true);
    }
}
