/*
 * Shows a captured screenshot on a canvas, lets the user paint over it through a child
 * PaintReader, and returns the merged image. StartAnnotate opens the panel, clears the paint layer
 * and returns a stream. Submit merges the paint onto the screenshot in a background task and emits
 * the result once. Cancel closes the stream with no value and runs the caller's cancel callback.
 * Each local interface registers itself as the keyboard or XR instance, and visibility, focus and
 * layer registration differ between the two.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UIFromCode;
using WelmeTor.Integration.Unity;
using WelmeTor.Integration.Unity.CielaSpike;
using WelmeTor.Viewer;

namespace WelmeTor.UnityApp.UI {
public class CanvasAnnotateController : MonoBehaviour
{
    /// <summary>
    /// Filled in Start; the rest of the class tells the two instances apart by comparing against
    /// these.
    /// </summary>
    public static CanvasAnnotateController KBVersion;
    public static CanvasAnnotateController VRVersion;
    PaintReader reader;

    public bool Vis;
    public Image AnnotateTarget;
    public Animator animator;
    public GameObject Blocker;

    Texture2D currentTexture;
    Subject<Texture2D> CurrentEditStream;

    public GameObject PanoramaToggle;
    UIContext _panoramaCtx;

    public CanvasGroup canvasGroup;
    Action _cancelAction;
    
    void Start()
    {
        // Only the local user's copy is kept, and remote copies destroy themselves before touching
        // the static slots.
        if(!UserUIRoot.IsMine(transform)) {
            Debug.Log("[VRC Canvas Annotation] Canvas annotation on remote user, destroy");
            Destroy(gameObject);
            return;
        }

        
        if (UserUIRoot.IsXR(transform)) {
            VRVersion = this;
        } else {
            KBVersion = this;
        }

        if(PanoramaToggle != null) {
            _panoramaCtx = new UIContext(PanoramaToggle, true, true);
            _panoramaCtx.Checkbox("Panorama", new UIBinding((this == KBVersion ? "KBUI" : "VRUI") + "/PanoramaScreenshot", null), null);
        }

        ToggleVisible(false);
    }
    public void ToggleVisible(bool visibility)
    {
        if (KBVersion == this)
        {
            if (animator)
            {
                canvasGroup.blocksRaycasts = visibility;
                canvasGroup.interactable = visibility;
                animator.SetBool("On", visibility);
            }
            if (Blocker)
            {
                Blocker.SetActive(visibility);
            }
            canvasGroup.blocksRaycasts = visibility;
            canvasGroup.interactable = visibility;
            canvasGroup.alpha = visibility ? 1 : 0;

            if (visibility)
            {
                VRUIDropdownManager.NewKBLayerObj(gameObject, Cancel);
            }
        }

        if (VRVersion == this)
        {
            canvasGroup.alpha = visibility ? 1 : 0;
            canvasGroup.blocksRaycasts = visibility;
            canvasGroup.interactable = visibility;
            if (visibility)
            {
                // Puts the panel's parent one unit along the eye's forward direction and turns it
                // so its forward matches the eye's.
                transform.parent.position = User.LocalInstance.XRRig.Eye.position + User.LocalInstance.XRRig.Eye.forward;
                transform.parent.LookAt(transform.parent.position + User.LocalInstance.XRRig.Eye.forward);
            }

            if (visibility)
            {
                VRUIDropdownManager.NewVRLayerObj(gameObject, Cancel);
            }
        }
        AnnotateTarget.enabled = visibility;
        Vis = visibility;
    }

    public IObservable<Texture2D> StartAnnotate(Texture2D Source, Action onCancel=null)
    {
        ToggleVisible(true);
        Debug.Log("Start annotating");
        reader = GetComponentInChildren<PaintReader>();
        // Reset uses reader, so the lookup must come first; it gives a fresh clear paint texture
        // for each annotation.
        Reset();
        _cancelAction = onCancel;
        currentTexture = Source;
        if (this == KBVersion)
            DesktopUser.Instance.CurrentFocuses.Add((RectTransform)transform);
        AnnotateTarget.sprite = Sprite.Create(currentTexture, new Rect(0, 0, currentTexture.width, currentTexture.height), new Vector2(0f, 0f),100);
        currentTexture.Apply();
        AnnotateTarget.enabled = true;
        CurrentEditStream = new Subject<Texture2D>();
        return CurrentEditStream;
    }
    public void Submit()
    {
        Debug.Log("[VRC Screenshot Annotation] Annotation completed");
        ToggleVisible(false);
        VRUIDropdownManager.ClearTopKBDropDownInfo();
        if (this == KBVersion)
            DesktopUser.Instance.CurrentFocuses.Remove((RectTransform)transform);
        // Both pixel arrays are read here on the main thread, because only the merge loop runs as
        // a background task.
        if (CurrentEditStream != null)
            this.StartCoroutineAsync(ApplyChange(reader.PaintTarget.GetPixels(), currentTexture.GetPixels(), currentTexture.height,
            currentTexture.width, reader.PaintTarget.height, reader.PaintTarget.width));
    }
    public void Reset()
    {      
        reader.SetupReader();
    }
    public void Cancel()
    {
        // Acts only while visible, so repeated calls don't complete the stream or run the callback
        // twice.
        if (Vis) {
            ToggleVisible(false);
            if(this == KBVersion)
                DesktopUser.Instance.CurrentFocuses.Remove((RectTransform)transform);
            CurrentEditStream.OnCompleted();
            CurrentEditStream.Dispose();
            if (_cancelAction != null) {
                _cancelAction.Invoke();
                _cancelAction = null;
            }
        }
    }

    /// <summary>
    /// Maps each screenshot pixel to the nearest paint-layer pixel. With a 1920-wide screenshot and
    /// a 960-wide layer, x = 101 reads layer column 101*960/1920 = 50. Clear layer pixels keep the
    /// screenshot's colour, and any other colour replaces it.
    /// </summary>
    public IEnumerator ApplyChange(Color[] source, Color[] Origin, int h1, int w1, int h2, int w2)
    {
        Color[] result = new Color[Origin.Length];

        for (int y = 0; y < h1; y++)
        {
            for (int x = 0; x < w1; x++)
            {

                int i = x * w2 / w1;
                int j = y * h2 / h1;
                var retcol = source[i + j * w2];
                result[x + y * w1] = retcol == Color.clear ? Origin[x + y * w1] : retcol;
            }
        }
        // Switches back to Unity's main thread before the texture and the stream are touched.
        yield return Ninja.JumpToUnity;
        currentTexture.SetPixels(result);
        CurrentEditStream.OnNext(currentTexture);
        CurrentEditStream.OnCompleted();
        CurrentEditStream.Dispose();
    }
}
}
