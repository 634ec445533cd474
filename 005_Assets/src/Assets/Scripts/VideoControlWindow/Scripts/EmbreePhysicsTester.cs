/*
 * Each frame, asks the desktop user's pointer for a ray, and skips the frame while no desktop user
 * exists.
 */
using UnityEngine;
using WelmeTor.UnityApp;

public class EmbreePhysicsTester : MonoBehaviour
{
    private void Update()
    {
        if (DesktopUser.Instance == null) return;
        DesktopUser.Instance.Pointer.GetRay(false);
    }
}
