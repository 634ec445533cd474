/*
 * Declares a Unity component type that adds no fields or methods of its own.
 */
using UnityEngine;

[AddComponentMenu("")]
public class OnlineMapsWWWBehaviour : MonoBehaviour
{
}
