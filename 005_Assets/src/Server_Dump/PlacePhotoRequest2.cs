/*
 * Fetches a place photo from the Google Places photo endpoint and delivers it as a Texture2D. The
 * private constructor builds the request URL and subscribes OnRequestCompleted to the
 * DownloadRequest, and Download is the only public way to create a request. On completion the
 * handler sets the state, decodes the image, raises the callbacks and then marks the request
 * disposed.
 */
using System;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

public partial class PlacePhotoRequest2 : AsyncOperationBase
{
    public Action<Texture2D> TextureReady;
    public Action<PlacePhotoRequest2> Failed;
    public Action<PlacePhotoRequest2> Finished;
    public Action<PlacePhotoRequest2> Succeeded;

    private void OnRequestCompleted(DownloadRequest response)
    {
        // Incomplete or null responses are ignored, so no callback fires and the state stays
        // unchanged.
        if (response == null || !response.IsDownloaded) return;
        State2 = response.HasFailure ? OperationState.error : OperationState.success;

        // Stays null on error, so TextureReady still fires but receives null.
        Texture2D jpegIcon = null;
        if (CurrentState == OperationState.success)
        {
            jpegIcon = new Texture2D(1, 1);
            response.LoadTextureFromPayload(jpegIcon);
        }

        if (TextureReady != null) TextureReady(jpegIcon);

        if (CurrentState == OperationState.success)
        {
            if (Succeeded != null) Succeeded(this);
        }
        else if (Failed != null) Failed(this);

        // Finished fires after Succeeded or Failed, and the state becomes disposed only after
        // every callback returns.
        if (Finished != null) Finished(this);
        State2 = OperationState.disposed;
        UserState = null;
        Response = null;
    }

    public static PlacePhotoRequest2 Download(string key, string photoReference, int? maxWidth = null, int? maxHeight = null)
    {
        var request = new PlacePhotoRequest2(key, photoReference, maxWidth, maxHeight);
        return request;
    }

    public override void Release()
    {
        if (DisposingListeners != null) DisposingListeners(this);
        Response = null;
        State2 = OperationState.disposed;
        UserState = null;
        TextureReady = null;
        Finished = null;
    }

    private PlacePhotoRequest2(string key, string photoReference, int? maxWidth, int? maxHeight)
    {
        if (string.IsNullOrEmpty(key)) key = OnlineMapsKeyManager.GoogleMaps();

        var url = new StringBuilder("https://maps.googleapis.com/maps/api/place/photo?key=").Append(key);
        url.Append("&photo_reference=").Append(photoReference);
        if (maxWidth != null) url.Append("&maxwidth=").Append(maxWidth);
        if (maxHeight != null) url.Append("&maxheight=").Append(maxHeight);
        // Without size limits the width defaults to 800. For example, Download(key, reference)
        // appends &maxwidth=800, while maxHeight: 400 appends only &maxheight=400.
        if (maxWidth == null && maxHeight == null) url.Append("&maxwidth=").Append(800);

        Response = new DownloadRequest(url);
        Response.OnCompleted += OnRequestCompleted;
    }
}
