/*
 * Spins its transform clockwise at 100 × speed degrees per second, whatever the frame rate; the
 * default of 5 gives 500.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.UI {
public class Loading : MonoBehaviour {

    [Range(0, 10)]
    public float speed = 5;

    void Update() {
        Transform tf = transform;
        Vector3 angle= tf.localEulerAngles;
        angle.z -= Time.deltaTime * 100 * speed;
        tf.localEulerAngles = angle;
    }
}
}
