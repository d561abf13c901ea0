/*
 * Downloads an image from an http or https address on a worker thread and turns it into a Sprite
 * centred on its pivot at 100 pixels per unit. An empty address, an address that is not absolute
 * or not http/https, a failed web request or an empty response all return null.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using Esri.GameEngine.Geometry;
using UnityEngine;

public static class WebSpriteLoader
{
    public static async Task<Sprite> LoadSpriteAsync(string url)
    {
        if (string.IsNullOrEmpty(url))
            return null;

        if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
            return null;

        byte[] imageData = null;

        // Task.Run keeps the blocking download off the calling thread. The texture work after the
        // await uses Unity objects, which must be created on the main thread.
        await Task.Run(() =>
        {
            try
            {
                using (var client = new WebClient())
                {
                    imageData = client.DownloadData(url);
                }
            }
            catch (WebException ex)
            {
                Debug.LogWarning("Ошибка загрузки изображения: " + ex.Message);
            }
        });

        if (imageData == null || imageData.Length == 0)
            return null;

        // LoadImage replaces the initial 2x2 size with the decoded image's dimensions, and the
        // Rect below reads them afterwards.
        var texture = new Texture2D(2, 2);
        texture.LoadImage(imageData);

        return Sprite.Create(
            texture,
            new Rect(0, 0, texture.width, texture.height),
            new Vector2(0.5f, 0.5f),
            100f
        );
    }
}
