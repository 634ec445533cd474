/*
 * Builds a Place Photo request URL from a key and photo reference, wraps it in a
 * WebResourceLoader, and reports the outcome through callbacks. When the loader completes,
 * OnRequestComplete sets the state, passes a texture or null to OnTextureLoaded, raises
 * OnFinished, and then clears its references.
 */
using System;
using UnityEngine;

public class PlacePhotoRequest : DownloadTask
{
    public Action<Texture2D> OnTextureLoaded;

    public static PlacePhotoRequest Create(string key, string photoReference, int? maxWidth = null, int? maxHeight = null)
    {
        return new PlacePhotoRequest(key, photoReference, maxWidth, maxHeight);
    }

    private void OnRequestComplete(WebResourceLoader context)
    {
        if (context != null && context.IsFinished)
        {
            // Any non-empty error text counts as failure, even if data arrived.
            state = ((!string.IsNullOrEmpty(context.ErrorText)) ? DownloadState.error : DownloadState.success);
            if (OnTextureLoaded != null)
            {
                if (state == DownloadState.success)
                {
                    // The texture is created here and then filled from the loader's response.
                    Texture2D texture = new Texture2D(1, 1);
                    context.FillTextureFromWww(texture);
                    OnTextureLoaded(texture);
                }
                else
                {
                    OnTextureLoaded(null);
                }
            }

            if (OnFinished != null)
            {
                OnFinished(this);
            }

            // This cleanup comes after OnFinished, so handlers still see this request's Tag and
            // loader.
            state = DownloadState.disposed;
            Tag = null;
            this.context = null;
        }
    }

    public override void Start()
    {
        if (OnStarted != null)
        {
            OnStarted(this);
        }

        // After OnStarted is raised, the loader, tag and both callbacks are released and the state
        // is set to disposed.
        context = null;
        state = DownloadState.disposed;
        Tag = null;
        OnTextureLoaded = null;
        OnFinished = null;
    }

    private PlacePhotoRequest(string key, string photoReference, int? maxWidth, int? maxHeight)
    {
        string text = "https://maps.googleapis.com/maps/api/place/photo?key=" + key;
        text += $"&photo_reference={photoReference}";
        if (maxWidth.HasValue)
        {
            text += $"&maxwidth={maxWidth}";
        }

        if (maxHeight.HasValue)
        {
            text += $"&maxheight={maxHeight}";
        }

        // With neither bound given, maxwidth=800 is added. For example, Create(key, "r") ends in
        // "&photo_reference=r&maxwidth=800".
        if (!maxWidth.HasValue && !maxHeight.HasValue)
        {
            text += "&maxwidth=800";
        }

        context = new WebResourceLoader(text);
        context.OnComplete += OnRequestComplete;
    }
}
