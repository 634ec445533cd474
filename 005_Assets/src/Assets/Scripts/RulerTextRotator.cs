using UnityEngine;

namespace WelmeTor.UnityApp
{
    // Turns a ruler's label to face the camera that is about to render (Ruler calls it before culling).
    public class RulerTextRotator : MonoBehaviour
    {
        public void myonPreCull()
        {
            var cam = Camera.current;
            if (cam == null) return;
            transform.rotation = Quaternion.LookRotation(transform.position - cam.transform.position, cam.transform.up);
        }
    }
}
