using System;
using System.Collections.Generic;
using Battlehub.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;
using Battlehub.RTCommon;
using Battlehub.RTEditor;

namespace WelmeTor.UnityApp.Simulation
{
    public class PreviewMaker : MonoBehaviour
    {
        public ResourcePreviewUtility previewUtility;
        public ObjectToTexture objectToTexture;
        public GameObject[] lights;
        public Button previreMaker;
        public OptionsEditor skyDropdown;
        public OptionsEditor angleDropdown;
        public List<Texture> skys;
        public Volume previewVolume;

        private HDRISky _skybox;
        /// <summary>
        /// Index of the selected preview angle, kept here because ObjectToTexture only stores the
        /// resulting rotation.
        /// </summary>
        private int _typeAngle;
        private IRTE rte;
        /// <summary>
        /// Index into skys that the sky dropdown reads and writes; the getter looks up the HDRI
        /// currently set on the volume, so it returns -1 if that texture is not in the list.
        /// </summary>
        public int SkyIndex
        {
            get => skys.IndexOf(_skybox.hdriSky.value);
            set => _skybox.hdriSky.Override(skys[value]);
        }

        public int AngleIndex
        {
            get => _typeAngle;
            // Index 0 (the "Top" option) sets rotation (26, 135, -24) and index 1 ("Fount") sets
            // (0, 180, 0); these map to the option order built in Awake.
            set
            {
                _typeAngle = value;
                objectToTexture.defaultRotation = _typeAngle switch
                {
                    0 => new Vector3(26, 135, -24),
                    1 => new Vector3(0, 180, 0)
                };
            }
        }

        private void Awake()
        {
            rte = IOC.Resolve<IRTE>();
            // Without an IRTE the method stops here, so neither dropdown is initialized and the
            // button gets no listener.
            if (rte == null)
            {
                Debug.LogError("RTE is null");
                return;
            }

            previewVolume.profile.TryGet(out _skybox);
            // Replaces any inspector value with the component on the preview utility's camera, so
            // AngleIndex changes the rotation used by that camera.
            objectToTexture = previewUtility.Camera.GetComponent<ObjectToTexture>();

            OptionsEditor selector = skyDropdown;
            // Only the first two skys are offered, and their order must match the list so a
            // dropdown index equals a SkyIndex value.
            RangeOptions.Option[] options = new RangeOptions.Option[]
            {
                new RangeOptions.Option(skys[0].name, null),
                new RangeOptions.Option(skys[1].name, null)
            };
            skyDropdown.Options = options;
            // Binds the dropdown to SkyIndex through reflection, so choosing an option sets the
            // property with the option's index.
            selector.Init(
                this,
                this,
                Strong.PropertyInfo((PreviewMaker x) => x.SkyIndex),
                null,
                "SkyBox",
                null,
                null,
                null,
                true,
                null
            );

            OptionsEditor selector2 = angleDropdown;
            RangeOptions.Option[] options2 = new RangeOptions.Option[]
            {
                new RangeOptions.Option(LocalizationExtensions.Localize("Top", null), null),
                new RangeOptions.Option(LocalizationExtensions.Localize("Fount", null), null)
            };
            angleDropdown.Options = options2;
            selector2.Init(
                this,
                this,
                Strong.PropertyInfo((PreviewMaker x) => x.AngleIndex),
                null,
                "Angle",
                null,
                null,
                null,
                true,
                null
            );

            previreMaker.onClick.AddListener(OnSubmit);
        }

        private void OnSubmit()
        {
        }

        public PreviewMaker()
        {
        }
    }
}
