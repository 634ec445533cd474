/*
 * Fills the views page with a button that clears the section cut and, when a BIMManager exists, a
 * scrollable list of its stored viewports. Clicking a viewport moves the local user's camera or XR
 * rig to the stored pose and applies that viewport's clipping planes.
 */
using UIFromCode;
using UnityEngine;
using UnityEngine.EventSystems;
using Mirror;
using static WelmeTor.UnityApp.HubGlobal;
using WelmeTor.BIM;

namespace WelmeTor.UnityApp.UI
{
    public class UIViewsPage : UINamedPageBase
    {
        void Start()
        {
            var xr = UserUIRoot.IsXR(transform);
            var cave = GlobalData.Settings.caveSettings.IsActive;
            GameObject tVriantButton = null;
            // Cave and XR use the wide list item prefab; in any other case null is passed as the
            // item prefab.
            if (cave || xr)
                tVriantButton = UIContext.GetPrefabByName("ListItemButtonWide");

            var group = new UIContext(this.gameObject, true, true);
            group.Space(10);
            // Resets the shared "Session" section box values to zero, disables the box and empties
            // the SectionCut string.
            group.Button("Clear Section Cut".Localize(), () =>
            {
                ReactiveStruct.SetGlobalValue("Session", "SectionBoxRotationX",0.0f);
                ReactiveStruct.SetGlobalValue("Session", "SectionBoxRotationZ",0.0f);
                ReactiveStruct.SetGlobalValue("Session", "SectionBoxFirstPlane",0.0f);
                ReactiveStruct.SetGlobalValue("Session", "SectionBoxEnabled", false);
                ReactiveStruct.SetGlobalValue("Session", "SectionBoxRotation", 0.0f);
                ReactiveStruct.SetGlobalValue("Session", "SectionBoxRotationX",0.0f);
                ReactiveStruct.SetGlobalValue("Session", "SectionBoxRotationZ",0.0f);
                ReactiveStruct.SetGlobalValue("Session", "SectionBoxPos", RenderTools.Vector3ToString(new Vector3(0, 0, 0)));
                ReactiveStruct.SetGlobalValue("Session", "SectionCut", "");
            });

            group.Space(10);

            if (BIMManager.Instance != null)
            {
                var viewCollection = new UniRx.ReactiveCollection<ViewportWithClippingPlanes>(BIMManager.Instance.Viewports);
                
                // Each row shows the viewport's GivenName and calls OnClick with that viewport.
                group.ListScrollable(viewCollection, (item, vp) =>
                {
                    item.ListItemButton(
                        vp.GivenName,
                        () => OnClick(vp),
                        tVriantButton
                    ).Set("Icon", "ViewTabIcon");
                });
            }
        }

        /// <summary>
        /// Acts only on the user's own UI. Viewport position, forward and up are stored as doubles
        /// and cast to float, and positions are shifted by subtracting BIMManager.SceneOffSet.
        /// </summary>
        private void OnClick(ViewportWithClippingPlanes vp)
        {
            if (UserUIRoot.IsMine(this.transform))
            {
                User.LocalInstance.ChangeViewState(false);
                if (UserUIRoot.IsXR(this.transform))
                {
                    // The stored position goes through GetPosFromHeadPos before the offset is
                    // subtracted and the rig is teleported; rotation is then set from forward and
                    // up.
                    User.LocalInstance.TeleportXRTo(User.LocalInstance.XRRig.GetPosFromHeadPos(new Vector3((float)vp.Pos_x, (float)vp.Pos_y, (float)vp.Pos_z)) - BIMManager.SceneOffSet);
                    Quaternion rot = Quaternion.LookRotation(new Vector3((float)vp.Forward_x, (float)vp.Forward_y, (float)vp.Forward_z), new Vector3((float)vp.Up_x, (float)vp.Up_y, (float)vp.Up_z));
                    User.LocalInstance.RotateXRTo(rot);
                }
                else
                {
                    // On desktop, rotation is applied before position, and both calls pass true as
                    // the second argument.
                    Quaternion rot = Quaternion.LookRotation(new Vector3((float)vp.Forward_x, (float)vp.Forward_y, (float)vp.Forward_z), new Vector3((float)vp.Up_x, (float)vp.Up_y, (float)vp.Up_z));
                    User.LocalInstance.SetKBCameraRot(rot, true);
                    User.LocalInstance.SetKBCameraPos(new Vector3((float)vp.Pos_x, (float)vp.Pos_y, (float)vp.Pos_z) - BIMManager.SceneOffSet, true);
                }

                // Clipping planes are applied in both modes, after the camera move.
                User.LocalInstance.SetSectionCut(vp.clippingPlanes);

            }
        }
    }
}
