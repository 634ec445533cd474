using UnityEngine;

public class ModelViewRoom : MonoBehaviour {

    public static GameObject Room = null;

    private void Awake()
    {
        // Publishes this object as the static Room, then hides it until something else activates
        // it.
        Room = this.gameObject;
        gameObject.SetActive(false);
    }

    // Use this for initialization
    void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
        
    }

    /// <summary>
    /// Fixed size, independent of this object's transform.
    /// </summary>
    public static Vector3 RoomExtend()
    {
        return new Vector3(2.8f, 2.8f, 2.8f);
    }
}
