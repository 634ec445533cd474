using Battlehub.RTCommon;
using Battlehub.RTHandles;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
    /// <summary>The simulator's scene window component: the scene camera that the input (Sim_SceneComponentInput)
    /// orbits, pans and moves, and that exports and video paths set to a pose.</summary>
    public class Sim_SceneComponent : RuntimeSceneComponent
    {
        protected override void Awake()
        {
            base.Awake();
            IOC.Register<Sim_SceneComponent>(this);
        }

        public void ForceSetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            Transform cam = CameraTransform;
            cam.position = position;
            cam.rotation = rotation;
            Pivot = position + rotation * Vector3.forward * OrbitDistance;
        }

        /// <summary>Moves the camera to a pose (at once: duration is the time a transition would take).</summary>
        public void ForceSetTargetPositionAndRotation(Vector3 position, Quaternion rotation, float duration = 0f) => ForceSetPositionAndRotation(position, rotation);

        public void ForceSetPositionAndTarget(Vector3 position, Vector3 target)
        {
            Transform cam = CameraTransform;
            cam.position = position;
            cam.LookAt(target);
            Pivot = target;
        }

        /// <summary>Turns the camera to the imported model: the bounds of what the user assets' container holds, seen
        /// whole (from twice their half diagonal: a sphere about them fills a 60° view) along the camera's line to
        /// them.</summary>
        public void FocusUserAssetsContainer()
        {
            Transform container = Sim_RuntimeManager.UserAssetsContainer;
            Renderer[] renderers = container != null ? container.GetComponentsInChildren<Renderer>() : new Renderer[0];
            if (renderers.Length == 0) return;
            Bounds bounds = renderers[0].bounds;
            foreach (Renderer r in renderers) bounds.Encapsulate(r.bounds);
            Vector3 direction = bounds.center - CameraTransform.position;
            if (direction == Vector3.zero) direction = CameraTransform.forward;
            ForceSetPositionAndTarget(bounds.center - direction.normalized * bounds.extents.magnitude * 2f, bounds.center);
        }
    }
}
