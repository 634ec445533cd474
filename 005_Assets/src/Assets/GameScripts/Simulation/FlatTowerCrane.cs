/*
 * Builds and recolors a crane asset from two parts: a column stack and an upper section with an
 * aim path. On Awake it runs each part's Operate, tints the renderers, and then assigns collider
 * parents. ResetToDefault clears both parts, sets the expected height and aim length to twice each
 * part's unit size, and rebuilds them. Each LateUpdate pushes this crane's animation flag down to
 * the upper part.
 */
using System;
using UnityEngine;
using WelmeTor.UnityApp.AssetsLibrary;

namespace WelmeTor.UnityApp.Simulation
{
    public class FlatTowerCrane : ScriptableAsset
    {

        public MachineColumnsComponent columnsComponent;

        public FlatTowerCraneUpperComponent upperMainComponent;

        public float heightActual;

        public float aimLongActual;

        public float heightExpected = 20f;

        public float aimLongExpected = 20f;

        public bool playAnmition;

        public float anmitionSpeed;

        public Color mainColor;

        public Color driverColor;

        public void GenerateOrUpdate()
        {
            columnsComponent.Operate();
            upperMainComponent.Operate();
            SetColor();
        }

        private void Awake()
        {
            GenerateOrUpdate();
            AssignColliderParents();
        }

        /// <summary>
        /// Twice the length of one aim element; for example, an aimElementLong of 5 gives 10.
        /// </summary>
        public float DefaultAimLong => upperMainComponent.aimElementLong * 2f;

        public void ResetToDefault()
        {
            // Each part is cleared before its expected value is reset and it is rebuilt.
            columnsComponent.ClearColumns();
            heightExpected = DefaultHeight;
            columnsComponent.BuildColumnsLayout();
            upperMainComponent.ClearAimElements();
            aimLongExpected = DefaultAimLong;
            upperMainComponent.BuildAimPath();
        }

        private void LateUpdate()
        {
            // The flag is written only when it differs, so the upper part follows this one frame
            // by frame.
            if (upperMainComponent.playAnimation != playAnmition)
            {
                upperMainComponent.playAnimation = playAnmition;
            }
        }

        public void SetColor()
        {
            // Renderer.materials creates per-renderer material copies, so edit mode is skipped.
            if (!Application.isPlaying)
            {
                return;
            }
            Renderer[] componentsInChildren = GetComponentsInChildren<Renderer>();
            foreach (Renderer obj in componentsInChildren)
            {
                Material[] materials = obj.materials;
                foreach (Material material in materials)
                {
                    // Only materials whose color mask is on are tinted. Names containing "Driver"
                    // get driverColor and all others get mainColor.
                    if (material.GetFloat("_USECOLORMASK") > 0f)
                    {
                        if (material.name.Contains("Driver"))
                        {
                            material.SetColor("_AlbedoColor", driverColor);
                        }
                        else
                        {
                            material.SetColor("_AlbedoColor", mainColor);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For example, a columnHeight of 10 gives 20.
        /// </summary>
        public float DefaultHeight => columnsComponent.columnHeight * 2f;

        public void Clear()
        {
            columnsComponent.ClearColumns();
            upperMainComponent.ClearAimElements();
        }
    }
}
