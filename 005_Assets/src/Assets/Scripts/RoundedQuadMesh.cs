using UnityEngine;

namespace WelmeTor.UnityApp
{
    // The rounded panel behind a ruler's label (its mesh is an art asset; the label places it).
    public class RoundedQuadMesh : MonoBehaviour
    {
    }
}
