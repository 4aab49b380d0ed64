/*
 * Downloads images by URL, turns each one into a centred sprite and keeps it in a per-URL cache,
 * answering through callbacks. A call for a URL that is already downloading joins its waiting
 * list, so one request serves every caller. Instance is set in Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class ImageCacheManager : MonoBehaviour
{
    public static ImageCacheManager Instance { get; private set; }

    private readonly Dictionary<string, Sprite> cache = new();
    private readonly Dictionary<string, List<Action<Sprite>>> pending = new();

    private void Awake()
    {
        Instance = this;
    }

    public void GetImage(string url, Action<Sprite> callback)
    {
        if (string.IsNullOrEmpty(url))
        {
            callback?.Invoke(null);
            return;
        }
        if (cache.TryGetValue(url, out Sprite cached))
        {
            callback?.Invoke(cached);
            return;
        }
        if (pending.TryGetValue(url, out List<Action<Sprite>> waiting))
        {
            waiting.Add(callback);
            return;
        }

        pending[url] = new List<Action<Sprite>> { callback };
        UnityWebRequest request = UnityWebRequest.Get(url);
        request.SendWebRequest().completed += _ =>
        {
            Sprite sprite = null;
            // The 2x2 size is only a starting value; LoadImage sets the real size when it
            // succeeds.
            Texture2D texture = new Texture2D(2, 2);
            if (request.result == UnityWebRequest.Result.Success && texture.LoadImage(request.downloadHandler.data))
            {
                sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                cache[url] = sprite;
                Debug.Log("Image cached: " + url);
            }
            else
            {
                // Failures are not cached, so a later call for the same URL downloads again, and
                // every waiter gets null.
                Debug.LogWarning("Image not loaded: " + url + " " + request.error);
                Destroy(texture);
            }
            request.Dispose();

            // The entry is removed before the callbacks run, so a callback that asks for the same
            // URL again either hits the cache or starts a new download.
            List<Action<Sprite>> callbacks = pending[url];
            pending.Remove(url);
            foreach (Action<Sprite> cb in callbacks)
            {
                cb?.Invoke(sprite);
            }
        };
    }
}
