/*
 * Provides a static helper that shifts a Unity GameObject by an offset.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
    public class CommandManager : MonoBehaviour
    {

        public static void MoveObj(GameObject gameObject, Vector3 offset)
        {
            // Translate defaults to Space.Self, so the offset follows the object's own rotation.
            gameObject.transform.Translate(offset);
        }
    }

}
