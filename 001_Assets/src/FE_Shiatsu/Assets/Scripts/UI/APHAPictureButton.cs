/*
 * Button subclass that only stores a picture name, a downloaded flag and the picture tiles for
 * other code.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using ObdaRo;

public class APHAPictureButton : Button
{
  public string pictureName;
  public bool allPicturesDownloadedAlready = false;
  public ImgTilesForWord pictures;
  public List<ImgTile> imgTiles = new List<ImgTile>();
}
