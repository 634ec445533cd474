using System;
using UniRx;
using UnityEngine;

namespace WelmeTor.UnityApp
{
    // The session's images on the collaboration server (HttpClient's host): a screenshot resource by its path, and
    // the project's custom skybox. Each gives the decoded texture once it has arrived.
    public static class HttpResourceManager
    {
        public static IObservable<Texture2D> GetThumbnail(string path) => GetTexture(path);

        public static IObservable<Texture2D> GetSkybox() => GetTexture("/project/" + HttpClient.Instance.ProjectID + "/resource/skybox");

        private static IObservable<Texture2D> GetTexture(string path)
        {
            var result = new Subject<Texture2D>();
            HttpClient.Instance.Get(path, (req, resp) =>
            {
                if (resp == null || resp.StatusCode / 100 != 2 || resp.Data == null)
                {
                    Debug.LogWarning("[HttpResourceManager] " + path + " could not be fetched");
                    return;
                }
                var texture = new Texture2D(2, 2);
                if (texture.LoadImage(resp.Data)) result.OnNext(texture);
                result.OnCompleted();
            });
            return result;
        }
    }
}
