/*
 * Caches decoded pictures by SnsId. Find returns a cached texture, or null and starts at most one
 * download per id, tracked in requested. Download fetches the picture from the Facebook Graph
 * endpoint and decodes it. On success it caches the texture and dispatches ImageDownloaded. On
 * failure nothing is cached or dispatched, and because requested is cleared either way, the next
 * Find tries again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Profile pictures of social users: Find gives a picture already downloaded, or null and starts
    /// its download, announced by ImageDownloaded when done.
    /// </summary>
    public class SnsImageDownloader : Module
    {
        public enum SnsType
        {
            Facebook,
        }

        public class Info
        {
            public SnsType Type;
            public string SnsId;
        }

        public class ImageDownloaded : MessageBase
        {
            public Info Info;
            public Texture2D Texture;
        }

        /// <summary>
        /// Keyed by id alone; SnsType is not part of the key.
        /// </summary>
        readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
        readonly HashSet<string> requested = new HashSet<string>();

        public Texture2D Find(SnsType type, string snsId)
        {
            Texture2D texture;
            // A null or empty id returns null and starts nothing.
            if (string.IsNullOrEmpty(snsId))
                return null;
            if (textures.TryGetValue(snsId, out texture))
                return texture;
            // Add returns false while a download for the id is pending, so repeated Find calls do
            // not start duplicates.
            if (requested.Add(snsId))
                Chore.Execute(Download(new Info() { Type = type, SnsId = snsId }));
            return null;
        }

        IEnumerator Download(Info info)
        {
            var request = new BestHTTP.HTTPRequest(new Uri("https://graph.facebook.com/" + info.SnsId + "/picture?type=normal"));
            yield return WaitFor.Http(request);
            requested.Remove(info.SnsId);
            var response = request.Response;
            // The 2x2 size is only a starting size; LoadImage replaces it with the image's own.
            var texture = new Texture2D(2, 2);
            if (response == null || !response.IsSuccess || !texture.LoadImage(response.Data))
                yield break;
            textures[info.SnsId] = texture;
            new ImageDownloaded() { Info = info, Texture = texture }.Dispatch();
        }
    }
}
