/*
 * Downloads a texture from a URL and puts it on the RawImage. It is a coroutine, so a
 * MonoBehaviour must start it; on failure the error is logged and the image keeps its texture.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace CalleRo.Utils.Extensions
{
    public static class RawImageExtension
    {
        public static IEnumerator SetTextureFormURL(this RawImage rawImage, string url)
        {
            UnityWebRequest request = UnityWebRequestTexture.GetTexture(url);

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                rawImage.texture = DownloadHandlerTexture.GetContent(request);
            }
            else
            {
                Debug.LogError("Impossible to download texture: " + request.error);
            }
        }
    }
}
