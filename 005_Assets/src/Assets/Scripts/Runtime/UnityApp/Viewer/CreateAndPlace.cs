/*
 * Previews and places library prefabs chosen by the "CreateAndPlaceSelection" tool option. A
 * single item follows the pointer as one preview instance. A repeated item is drawn as a grid from
 * a pool of 500 hidden instances; its width is set by dragging from the press point and its height
 * by a downward raycast to the floor. Update recomputes position, rotation, scale and grid size
 * each frame, and ButtonReleased turns those values into a placed-prefab UGC entry. A release also
 * clears _currentPreview, so the next frame rebuilds the preview with the next variation and new
 * random values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WelmeTor.UGC;
using WelmeTor.Viewer;

namespace WelmeTor.UnityApp
{
    public class CreateAndPlace : UserTool
    {
        /// <summary>
        /// Pool for repeated items holding the hidden instances; _previewArrayActive holds the
        /// shown ones in row-major grid order.
        /// </summary>
        List<GameObject> _previewArrayInactive = new List<GameObject>(); 
        List<GameObject> _previewArrayActive = new List<GameObject>();

        /// <summary>
        /// Library key the current preview was built for; an empty string forces a rebuild on the
        /// next Update.
        /// </summary>
        string _currentPreview = "";
        /// <summary>
        /// PrefabLibrary key of the form "selection/variation", sent with the placed UGC.
        /// </summary>
        string _currentPrefabSpec = "";
        Vector3 _currentPrefabPos = Vector3.zero;        
        Vector3 _currentCursorPos = Vector3.zero;
        Vector3 _currentNormal = Vector3.zero;
        float _currentScale = 1f;
        /// <summary>
        /// Grid size to place; a 0 in either one means a release places nothing.
        /// </summary>
        int _currentRepeatW = 1;
        int _currentRepeatH = 1;
        bool _isPressed = false;

        GameObject _preview;
        GameObject _currentPrefab;
        float _currentRot = 0;
        int _variantCounter = 0;

        /// <summary>
        /// Cursor point and normal captured on press. While the button is held, the grid is
        /// anchored there and its width is measured from that point.
        /// </summary>
        Vector3 _pointAtButtonPressed;
        Vector3 _normalAtButtonPressed;

        ObjectLibraryItem _previewItem;

        /// <summary>
        /// Handle from StartRealTimeShadowSection, disposed in OnDisable; it stays null when no
        /// global render control exists.
        /// </summary>
        IDisposable _realtimeShadow;

        protected override void OnEnable()
        {
            base.OnEnable();
            var rc = WelmeTorRenderControl.GetGlobalInstance();
            if(rc != null)
                _realtimeShadow = rc.StartRealTimeShadowSection("createAndPlace");
            // Tool raycasts are limited to these two layers.
            SetRaycastLayers(new List<string>() { "Inspection", "WalkableUGC" });
        }

        void Update()
        {
            // Reset every frame so that only a frame which produced a valid preview leaves a
            // placeable size; for example, a pointer over UI makes the next release place nothing.
            _currentRepeatH = _currentRepeatW = 0;

            var rc = WelmeTorRenderControl.GetGlobalInstance();

            var p = _pointerManager.GetRay();

            if (OnUIOrLocked())
            {
                CleanupPreviews();
                return;
            }

            var didHit = Raycast(out var hit, 0.1f);

            var selection = GetToolOption<string>("CreateAndPlaceSelection");
            // The preview is rebuilt when the selection changed or no single-instance preview
            // exists.
            if (selection != _currentPreview || _preview == null)
            {
                CleanupPreviews();
                if (CreateAndPlaceLibrary.Instance.Library.TryGetValue(selection, out _previewItem))
                {
                    // Variations.Count + 1 choices cycle with each placement; for example, 2
                    // variations and _variantCounter 4 give 4 % 3 = 1, so the spec is
                    // "selection/1".
                    var variation = _variantCounter % (_previewItem.Variations.Count + 1);

                    _currentPrefabSpec = selection + "/" + variation;
                    // If no prefab exists for the spec, _previewItem is still set but no preview
                    // is built.
                    if (CreateAndPlaceLibrary.Instance.PrefabLibrary.TryGetValue(_currentPrefabSpec, out _currentPrefab))
                    {
                        if (!_previewItem.IsRepeatedObject)
                        {
                            if (_previewItem.UseRandomRotation)
                                _currentRot = UnityEngine.Random.value * 360f;
                            _preview = Instantiate(_currentPrefab, hit.point, Quaternion.Euler(0, _currentRot, 0));
                            // Colliders are removed, so preview instances carry none.
                            foreach (var c in _preview.GetComponentsInChildren<Collider>())
                            {
                                Destroy(c);
                            }
                            // Scale is ScaleMul spread by plus or minus half of
                            // RandomScalePercentage and clamped at 0; for example, ScaleMul 2, 20
                            // percent and random 0.75 give 2 × (1 + 0.2 × 0.25) = 2.1.
                            _currentScale = Mathf.Max(0, _previewItem.ScaleMul * (1f + _previewItem.RandomScalePercentage * .01f * (UnityEngine.Random.value - .5f)));
                            _preview.transform.localScale *= _currentScale;
                        }
                        else
                        {
                            _currentScale = 1f;

                            // Repeated items use a fixed pool of 500 hidden instances, so a larger
                            // grid shows only 500.
                            for (int i = 0; i < 500; i++)
                            {
                                var p2 = Instantiate(_currentPrefab);
                                foreach (var c in p2.GetComponentsInChildren<Collider>())
                                {
                                    Destroy(c);
                                }
                                p2.SetActive(false);
                                _previewArrayInactive.Add(p2);
                            }
                        }
                    }
                }
                _currentPreview = selection;
            }

            if (_previewItem == null)
                return;

            if(_previewItem.IsRepeatedObject && didHit)
            {
                _currentNormal = hit.normal;
                _currentCursorPos = hit.point;

                var floorY = hit.point.y;

                // While pressed, width grows by one for each full RepeatLength of horizontal
                // distance from the press point; for example, RepeatLength 2 and a distance of 5.3
                // give 1 + 2 = 3.
                int w = 1
                    + (_isPressed ? Mathf.FloorToInt(new Vector2(_pointAtButtonPressed.x - hit.point.x, _pointAtButtonPressed.z - hit.point.z).magnitude / _previewItem.RepeatLength) : 0);
                
                Vector3 n = _isPressed ? _normalAtButtonPressed : _currentNormal;
                Vector3 p1 = _isPressed ? _pointAtButtonPressed : _currentCursorPos;

                float maxOffset = .5f;
                int h = 1;
                int maxH = -1;
                float floorPositionForH = -9999;

                int i;

                // Yaw of the surface normal. The right vector runs along the surface, and dir
                // becomes -1 when the cursor moved to the other side of the press point.
                float bAngleToRot = Mathf.Atan2(n.x, n.z) * Mathf.Rad2Deg;
                Vector3 right = Quaternion.Euler(0, bAngleToRot, 0) * Vector3.left;

                float dir = (w > 1 && Vector3.Angle(right, (_currentCursorPos - _pointAtButtonPressed).normalized) > 90f) ? -1f : 1f;

                for (i = 0; i < w; i++)
                {
                    // Columns continue only on near-horizontal surfaces (|n.y| > 0.97), or on
                    // near-vertical walls when RaycastToGround is set. Otherwise i stays 0 and the
                    // zero-width grid leaves nothing placeable.
                    if (!(n.y < -.97f || n.y > .97f || (Mathf.Abs(n.y) < .015f && _previewItem.RaycastToGround && Vector3.Angle(n, Vector3.up) > 40f)))
                        break;

                    // Casts down from half a unit in front of the surface at column i to measure
                    // the distance to the floor below.
                    var didFloorHit = Raycast(new Vector3(p1.x, floorY, p1.z) + dir * right * i + n * (maxOffset), Vector3.down, out var floorHit, 0);
                    if (didFloorHit)
                    {
                        // Rows equal the floor distance in RepeatHeight steps, rounded up. For any
                        // normal more than 40° from straight down, one row is dropped and the
                        // floor height becomes the grid base. For example, a floor hit 0.5 below
                        // with RepeatHeight 1 gives ceil(0.5) = 1, which the Max keeps at 1.
                        h = Mathf.CeilToInt(floorHit.distance / _previewItem.RepeatHeight);

                        if (Vector3.Angle(n, Vector3.down) > 40f)
                        {
                            h = Mathf.Max(1, h - 1);
                            floorPositionForH = floorHit.point.y;
                        }
                    }                    

                    // A column whose height differs from the previous one is counted and then ends
                    // the row; a normal more than 4° off the one at press does the same.
                    if (maxH != -1 && maxH != h)
                    {
                        i++;
                        break;
                    }
                    maxH = h;

                    if (Vector3.Angle(_currentNormal, _normalAtButtonPressed) > 4)
                    {
                        i++;
                        break;
                    }
                }

                // When dir is negative, the base moves back by i columns so the grid covers the
                // dragged side while still being laid out along +right; i is passed as the width.
                UpdateArrayPreview(new Vector3(p1.x, floorPositionForH, p1.z) + (dir > 0 ? Vector3.zero : -right * i * _previewItem.RepeatLength), bAngleToRot, i, h);
            }
            else if (didHit && _preview != null)
            {
                _currentPrefabPos = hit.point;
                _preview.transform.position = _currentPrefabPos;
                if (!_previewItem.UseRandomRotation)
                {
                    // Yaw follows the pointer ray's horizontal direction plus the item's
                    // InitialRotationOffset.
                    _currentRot = (Mathf.Atan2(p.direction.x, p.direction.z) * Mathf.Rad2Deg) + _previewItem.InitialRotationOffset;
                    _preview.transform.rotation = Quaternion.Euler(new Vector3(0, _currentRot, 0));
                }
                // Marks a 1×1 placement as valid for this frame.
                _currentRepeatW = 1;
                _currentRepeatH = 1;
                if (!_preview.activeSelf)
                    _preview.SetActive(true);
            }
        }

        protected void OnDisable()
        {
            // Ends the shadow section started in OnEnable; the null-conditional covers the case
            // where no render control existed.
            _realtimeShadow?.Dispose();
            CleanupPreviews();
        }

        public override void ButtonReleased(bool fromTouch, bool cancel)
        {
            _isPressed = false;

            if (!cancel)
            {
                // Position is shifted by BIMManager.SceneOffSet before it is stored.
                if (_currentRepeatW != 0 && _currentRepeatH != 0)
                    UGCManager.Instance.CreateOrUpdate(UGCExtensions.NewPlacedPrefab(
                        _currentPrefabSpec, _currentPrefabPos + BIMManager.SceneOffSet, _currentRot, _currentScale, _currentRepeatW, _currentRepeatH));
                // Moves to the next variation; a cancelled release keeps the same one.
                _variantCounter++;
            }
            // Forces the preview rebuild in Update, even after a cancel.
            _currentPreview = "";
        }

        public override void ButtonPressed(bool fromTouch)
        {
            // These two values are updated only by the repeated-item path in Update.
            _pointAtButtonPressed = _currentCursorPos;
            _normalAtButtonPressed = _currentNormal;
            _isPressed = true;
        }

        void CleanupPreviews()
        {
            if (_preview)
            {
                Destroy(_preview);
                _preview = null;
            }
            foreach (var p in _previewArrayActive)
                Destroy(p);

            foreach (var p in _previewArrayInactive)
                Destroy(p);

            _previewArrayActive.Clear();
            _previewArrayInactive.Clear();
        }

        public static T PopEnd<T>(List<T> l)
        {
            // Removes and returns the last element; callers check that the list is not empty,
            // since l[-1] would throw.
            var r = l[l.Count - 1];
            l.RemoveAt(l.Count - 1);
            return r;
        }

        void UpdateArrayPreview(Vector3 position, float rotAngle, int w, int h)
        {
            _currentPrefabPos = position;
            _currentRot = rotAngle;
            _currentRepeatW = w;
            _currentRepeatH = h;
            int total = w * h;

            // Activates pooled instances until total are shown or the pool runs out.
            for (int i = _previewArrayActive.Count; i < total; i++)
            {
                if (_previewArrayInactive.Count == 0)
                    break;
                var obj = PopEnd(_previewArrayInactive);
                obj.SetActive(true);
                _previewArrayActive.Add(obj);
            }

            int maxIterations = 0;
            // Returns surplus instances to the pool; the counter caps this at about 1000 moves.
            while(total < _previewArrayActive.Count)
            {
                var obj = PopEnd(_previewArrayActive);
                obj.SetActive(false);
                _previewArrayInactive.Add(obj);
                if (maxIterations++ > 1000)
                    break;
            }
            var r = Quaternion.Euler(0, rotAngle, 0);
            // Same right vector as in Update, so x steps run along the surface.
            var right = r * Vector3.left;
            for(int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // Uses the row-major index x + y*w and stops once the shown instances run out;
                    // for example, a 30 × 20 grid (600) lays out only the first 500.
                    if (x + y * w >= _previewArrayActive.Count)
                        break;
                    // Each row rises by RepeatHeight and each column steps RepeatLength along
                    // right.
                    _previewArrayActive[x + y * w].transform.position = position + Vector3.up * (y * _previewItem.RepeatHeight) + right * x * _previewItem.RepeatLength;
                    _previewArrayActive[x + y * w].transform.rotation = r;
                }
            }
        }
    }
}
