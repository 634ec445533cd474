/*
 * Every frame, logs the world position of the child transform found by Name, and does nothing
 * while no such child exists.
 */
using UnityEngine;
  
public class HelpShowPosition : MonoBehaviour
{
    public string Name;
    private void Update()
    {
        var t = transform.Find(Name);
        if (t == null)
            return;
        Debug.Log(Name + ": " + t.transform.position.x + ", " + t.transform.position.y + ", " + t.transform.position.z);
    }
}
