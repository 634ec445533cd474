using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WelmeTor.UnityApp;

/// <summary>
/// The app's ray casts: the engine's ray casts limited to a layer mask and to what the section cut leaves, and the
/// door-aware ones that look through the doors that BIMManager hides (or that a caller says to hide).
/// </summary>
public static class RaycastWrapper
{
    private const float StepBeyondHit = 0.001f;

    // The section cut (box or planes) that the renderer applies: geometry on the outer side of any plane is cut
    // away, so ray casts pass through it.
    public static bool SectionCutEnabled;
    public static readonly List<Plane> SectionCutPlanes = new List<Plane>();

    /// <summary>
    /// A point is cut away when it lies on the positive side of any plane. With the cut disabled or
    /// no planes, nothing is cut.
    /// </summary>
    private static bool IsCutAway(Vector3 point) => SectionCutEnabled && SectionCutPlanes.Any(p => p.GetDistanceToPoint(point) > 0f);

    private static IEnumerable<RaycastHit> Hits(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
    {
        // RaycastAll gets no mask and returns hits in no set order. The layer mask and section cut
        // are therefore applied here, and the hits are sorted nearest first.
        return Physics.RaycastAll(origin, direction, maxDistance)
            .Where(h => h.collider != null && (layerMask & (1 << h.collider.gameObject.layer)) != 0 && !IsCutAway(h.point))
            .OrderBy(h => h.distance);
    }

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1)
    {
        hitInfo = Hits(origin, direction, maxDistance, layerMask).FirstOrDefault();
        // With no hit, hitInfo is the default struct, whose collider is null.
        return hitInfo.collider != null;
    }

    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1)
        => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

    public static bool Linecast(Vector3 start, Vector3 end, int layerMask = -1, bool ignoreHiddenDoors = true)
    {
        var direction = end - start;
        return ignoreHiddenDoors
            ? RaycastIgnoreHiddenDoors(start, direction, out _, layerMask, direction.magnitude)
            : Raycast(start, direction, out _, direction.magnitude, layerMask);
    }

    public static bool LinecastIgnoreHiddenDoors(Vector3 start, Vector3 end, int layerMask = -1) => Linecast(start, end, layerMask, true);

    /// <summary>A line cast that keeps a margin: the line is shortened by the margin and cast as a ray of that thickness's tolerance.</summary>
    public static bool LineCastWithTolerance(Vector3 start, Vector3 end, float margin, out RaycastHit hitInfo, int layerMask, float tolerance)
    {
        var direction = end - start;
        // The ray reaches margin plus tolerance beyond end.
        return Raycast(start, direction, out hitInfo, direction.magnitude + margin + tolerance, layerMask);
    }

    /// <summary>Casts count rays beside origin towards sideDirection, spacing apart, and returns their hits (callers cast the origin and the other side themselves).</summary>
    public static List<RaycastHit> LineRayCast(Vector3 origin, Vector3 direction, Vector3 sideDirection, float maxDistance, int layerMask, int count, float spacing)
    {
        var hits = new List<RaycastHit>();
        var side = sideDirection.normalized;
        // Offsets start at one spacing, so origin itself is not cast. For example, count 3 with
        // spacing 0.2 gives offsets 0.2, 0.4 and 0.6.
        for (var i = 1; i <= count; i++)
            if (Raycast(origin + side * spacing * i, direction, out var hit, maxDistance, layerMask)) hits.Add(hit);
        return hits;
    }

    /// <summary>A ray cast that passes through the doors BIMManager hides.</summary>
    public static bool RaycastIgnoreHiddenDoors(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, int layerMask, float maxDistance = Mathf.Infinity, bool hitHiddenDoors = false)
    {
        foreach (var hit in Hits(origin, direction, maxDistance, layerMask))
        {
            // Hidden doors are skipped only when BIMManager exists. Without it, every door stops
            // the ray.
            if (!hitHiddenDoors && BIMManager.Instance != null && IsDoor(hit) && BIMManager.Instance.IsDoorHidden(hit)) continue;
            hitInfo = hit;
            return true;
        }
        hitInfo = default(RaycastHit);
        return false;
    }

    /// <summary>
    /// From a hit, goes on through the doors that hideDoor says to hide and gives the first hit beyond them (or the
    /// last door). Returns the group ids of the doors passed through.
    /// </summary>
    public static List<int> RaycastAgainsDoors(RaycastHit hit, Vector3 direction, out RaycastHit nextHit, int layerMask, Func<RaycastHit, bool> hideDoor = null)
    {
        hideDoor = hideDoor ?? (h => BIMManager.Instance != null && BIMManager.Instance.IsDoorHidden(h));
        var doors = new List<int>();
        nextHit = hit;
        var guard = 0;
        // The guard caps the walk at 64 doors. When nothing lies beyond, nextHit is left on the
        // last door.
        while (nextHit.collider != null && IsDoor(nextHit) && hideDoor(nextHit) && guard++ < 64)
        {
            if (BIMManager.TryGetGroupIDFromRaycastHit(nextHit, out var groupId) && !doors.Contains(groupId)) doors.Add(groupId);
            // Restarts StepBeyondHit (0.001 units) past the hit so the next cast does not return
            // the same surface again.
            if (!Raycast(nextHit.point + direction.normalized * StepBeyondHit, direction, out var beyond, Mathf.Infinity, layerMask)) break;
            nextHit = beyond;
        }
        return doors;
    }

    /// <summary>
    /// If no "Doors" layer exists, NameToLayer gives -1, which no object has, so nothing counts as
    /// a door.
    /// </summary>
    private static bool IsDoor(RaycastHit hit) => hit.collider != null && hit.collider.gameObject.layer == LayerMask.NameToLayer("Doors");
}
