/*
 * Represents an image tile whose picture is fetched from a URL on demand, turned into a Sprite and
 * cached until freed. Download fills the cache once. FreeDownloadedImage empties the cache and
 * destroys the sprite, after which Download fetches again. Reports about the tile go through its
 * parent set together with the tile's index.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using TMPro;
using Ubiq.WebSocketJsonTransport;
using UnityEngine;
using UnityEngine.UI;

namespace ObdaRo
{
    public class ImgTileOnline : ImgTile
    {
        string url;
        int tileIdx;
        Sprite sprite;
        string Label;
        IImgSet Parent;
        public Sprite GetSprite() { return this.sprite; }
        public string GetLabel() { return this.Label; }
        public IImgSet GetParent() { return this.Parent; }

        public IEnumerator DoNotUseAsAPHAImageForWord(string APHAWord, HA_User langInfo, System.Action requestFinished)
        {
            yield return this.Parent.doNotUseAsAPHAImageForWord(APHAWord, langInfo, this.tileIdx, requestFinished);
        }


        /// <summary>
        /// Retries every 2 seconds until a texture arrives, with no limit; the callback receives
        /// null if the result is not a Texture2D.
        /// </summary>
        public static IEnumerator Download(string url, System.Action<Texture2D> callback)
        {
            Texture txt = null;
            do
            {
                yield return JSON.wwwJSONRequestImageResponse(url, null,
                        (Texture tx) => { txt = tx; },
                        (connError) => { Debug.LogError("error: WWW(img payload) failed, retrying"); }
                    );
                if (txt == null)
                {
                    yield return new WaitForSeconds(2);
                }
            }
            while (txt == null);
            callback(txt as Texture2D);
        }

        public IEnumerator Download()
        {
            // An already cached sprite makes this a no-op.
            if (this.sprite != null)
            {
                yield break;
            }
            Texture2D txt = null;
            string spriteName = "fromWWW" + tileIdx.ToString();
            yield return Download(url, (Texture2D downloadedTexture) =>
            {
                txt = downloadedTexture;
            });
            // The sprite spans the whole texture, with its pivot at the bottom-left corner.
            Rect rec = new Rect(0, 0, txt.width, txt.height);
            Sprite sprt = Sprite.Create(txt, rec, new Vector2(0, 0));
            sprt.name = spriteName;
            this.sprite = sprt;
        }
        public ImgTileOnline(IImgSet parent, string label, string url, int tileIdx)
        {
            this.Parent = parent;
            this.Label = label;
            this.url = url;
            this.tileIdx = tileIdx;
            this.sprite = null;
        }
        public IEnumerator FreeDownloadedImage()
        {
            // Takes and clears the sprite atomically, so only one caller destroys it; a second
            // call finds null and stops.
            Sprite s = System.Threading.Interlocked.Exchange(ref this.sprite, null);
            if (s == null)
            {
                yield break;
            }
            // After one frame the sprite is destroyed, and then unloading of unreferenced assets
            // is awaited.
            yield return null;
            Object.DestroyImmediate(s);
            yield return Resources.UnloadUnusedAssets();

        }
    }
}
