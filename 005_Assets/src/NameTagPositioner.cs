/*
 * After every Update, places this object 0.2 units below the reference point, then zeroes its
 * local x and z so that only its height follows.
 */
using UnityEngine;

public class NameTagPositioner : MonoBehaviour {

    public Transform referencePoint;
    Vector3 offSet = new Vector3(0, -0.2f, 0);

	// Use this for initialization
	void Start () {

    }

    void LateUpdate()
    {
        transform.position = referencePoint.position + offSet;
        transform.localPosition = new Vector3(0, transform.localPosition.y, 0);
    }
}
