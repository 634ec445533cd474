/*
 * On the local user's rig only, adds UI layers to the model camera and enables the UI camera
 * whenever the side panel is shown.
 */
using UnityEngine;
using UniRx;
using WelmeTor.UnityApp;

public class XRCamUIOverModel : MonoBehaviour {


    [SerializeField]
    private Camera _modelCam;
    [SerializeField]
    private Camera _xruiCam;
    [SerializeField]
    private LayerMask _uiLayers;
    private LayerMask _modelLayer;
    private LayerMask _combinedLayer;
    void Start()
    {
        // Copies belonging to other users are destroyed at once.
        if (!GetComponentInParent<User>().IsMine())
        {
            DestroyImmediate(this.gameObject);
            return;
        }

        _modelLayer = _modelCam.cullingMask;
        // XOR toggles the UI bits: model 0b0011 with UI 0b0100 gives 0b0111, but any UI layer
        // already in the model mask is removed.
        _combinedLayer = _modelLayer ^ _uiLayers;

        // The global "ShowSidePanel" value drives Toggle.
        ReactiveStruct.GetGlobalDict("VRUI")
            .GetValueAsObservable<bool>("ShowSidePanel")
            .Subscribe(a =>
            {
                Toggle(a);
            }).AddTo(this);




    }

    void Toggle(bool active)
    {
        if (active)
        {
            _modelCam.cullingMask = _combinedLayer;
            _xruiCam.enabled = true;
        }
        else
        {
            _modelCam.cullingMask = _modelLayer;
            _xruiCam.enabled = false;
        }
    }


    /// <summary>
    /// Returns the index of the highest set bit: mask 8 gives 3, mask 0 gives -1, and a negative
    /// mask also gives -1 because the loop never runs.
    /// </summary>
    public static int layermask_to_layer(LayerMask layerMask)
    {
        var layerNumber = 0;
        var layer = layerMask.value;
        while(layer > 0)
        {
            layer = layer >> 1;
            layerNumber += 1;
        }
        return layerNumber - 1;
    }
}
