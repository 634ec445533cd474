/*
 * Builds and animates the upper part of a flat-top tower crane from prefabs placed under the
 * parent crane's transform. Operate removes the pieces spawned earlier, then BuildAimPath rebuilds
 * them: it places the main upper piece at the parent's actual height and lays jib segments along
 * local X until the parent's aimLongActual reaches aimLongExpected. It then adds an end piece,
 * pins two rope bones and looks up the trolley and hook bones. The playAnimation property tweens
 * those bones, so it needs a completed build first.
 */
using System.Collections.Generic;
using UnityEngine;
using WelmeTor.UnityApp.AssetsLibrary;
using WelmeTor;
using DG.Tweening;
using WelmeTor.UnityApp.Simulation;

namespace WelmeTor.UnityApp.Simulation
{
    [System.Serializable]
    public class FlatTowerCraneUpperComponent : BravaLiaMachineComponent
    {
        /// <summary>
        /// Holds the shared lengths and heights; aimLongActual here is reset by ClearAimElements
        /// and accumulated by BuildAimPath.
        /// </summary>
        public FlatTowerCrane parent;



        public GameObject mainPrefab;
        public float aimElementLong = 1;
        public GameObject aimElementPrefab;
        public GameObject aimEndPrefab;

        public List<Transform> elements = new List<Transform>();
        public Transform elementEnd;
        public Transform upperMain;
        public Transform carBone;
        public Transform hookBone;


        public Sequence animationSequence;
        public float speed;




        public bool playAnimation
        {
            get { return animationSequence.IsActive(); }
            set
            {
                if (value)
                {
                    // Builds a fresh random sequence only when none is running: a yaw of up to
                    // ±120°, then the trolley to a random X up to aimLongExpected, then the hook
                    // down by up to heightExpected.
                    if (!animationSequence.IsActive() || !animationSequence.IsPlaying())
                    {
                        // Speed-based tweens treat the given values as speeds, so the trolley and
                        // hook move at 0.2 and 0.3 times the rotation speed.
                        animationSequence = DOTween.Sequence().SetSpeedBased(true);
                        animationSequence
                            .Append(upperMain.DOLocalRotate(new Vector3(0, Random.Range(-120f, 120f), 0), speed, RotateMode.Fast).SetSpeedBased(true));

                        animationSequence.Append(carBone.DOLocalMoveX(Random.Range(0, parent.aimLongExpected), speed * .200f).SetSpeedBased(true));
                        animationSequence.Append(hookBone.DOLocalMoveY(-Random.Range(0, parent.heightExpected), speed * .300f).SetSpeedBased(true));

                    }
                }
                else
                {
                    if (animationSequence.IsActive())
                    {

                        // Killing stops the motion without completing it, so the bones stay
                        // wherever they were.
                        animationSequence.Kill();

                    }
                }
            }
        }

        public override void Operate()
        {
            ClearAimElements();

            BuildAimPath();

        }

        public  void ClearAimElements()
        {
            foreach (var item in elements)
            {
                DestroyImmediate(item.gameObject);
            }
            if (elementEnd != null)
            {
                DestroyImmediate(elementEnd.gameObject);
            }

            if (upperMain != null)
            {
                DestroyImmediate(upperMain.gameObject);
            }
            elements.Clear(); elementEnd = null; upperMain = null;
            upperMain = null;
            hookBone = null;



            // Zeroing the built length makes the next BuildAimPath start laying segments from
            // zero.
            parent.aimLongActual = 0;
        }



        public void BuildAimPath()
        {
            // Raises a too-short requested length to DefaultAimLong rather than building below it.
            if (parent.aimLongExpected < parent.DefaultAimLong)
            {
                Debug.LogWarning($"aimLongExpected<{parent.aimLongExpected}> min than MinaimLong<{parent.DefaultAimLong}> , Set to minAimLong");
                parent.aimLongExpected = parent.DefaultAimLong;
            }


            upperMain = TransformHelpers.InstantiateChild(parent.transform, mainPrefab).transform;
            upperMain.localPosition = parent.transform.up.normalized * parent.heightActual;
            // Without a "BindingPoint" child the build stops after creating upperMain, with no
            // segments, end piece or bones.
            if (!TransformHelpers.TryFindChild(upperMain, "BindingPoint", out var aimPoint1))
            {
                Debug.LogWarning("Can not find aimStartPoint ");
                return;
            }
            // Segments overshoot to a whole count: with an expected length of 10 and
            // aimElementLong 3, segments sit at 0, 3, 6 and 9, and the actual length and end piece
            // land at 12.
            while (parent.aimLongActual < parent.aimLongExpected)
            {
                var aimPoint = TransformHelpers.InstantiateChild(aimPoint1, aimElementPrefab).transform;

                aimPoint.localPosition = new Vector3(parent.aimLongActual, 0, 0);

                parent.aimLongActual += aimElementLong;
                elements.Add(aimPoint);
                aimPoint.name = $"Aim_{elements.Count}";
                // Caps the loop at 1000 segments, so a zero or negative aimElementLong cannot loop
                // forever.
                if (elements.Count > 999)
                {
                    break;
                }
            }


            elementEnd = TransformHelpers.InstantiateChild(aimPoint1, aimEndPrefab).transform;
            elementEnd.localPosition = new Vector3(parent.aimLongActual, 0, 0);

            // Pins the rope ends crosswise, Rope02 to the last segment's RopePoint and Rope01 to
            // the one before it; this is skipped with fewer than two segments.
            if (elements.Count >= 2 && TransformHelpers.TryFindChild(elements[elements.Count - 1], "RopePoint", out var p1) && TransformHelpers.TryFindChild(elements[elements.Count - 2], "RopePoint", out var p2) && TransformHelpers.TryFindChild(upperMain, "Rope01BoneEnd", out var a1) && TransformHelpers.TryFindChild(upperMain, "Rope02BoneEnd", out var a2))
            {
                a2.position = p1.position;
                a1.position = p2.position;
            }

            // The hook bone is searched for only when the trolley bone was found.
            if (TransformHelpers.TryFindChild(upperMain, "CarBone", out carBone))
            {
                TransformHelpers.TryFindChild(upperMain, "HookBone", out hookBone);
            }

        }
    }
}
