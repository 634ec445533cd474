// Stand-in for Beautify HDRP's BeforeFocusHandler: called before the depth of field focuses on a target.
using UnityEngine;

namespace BeautifyHDRP
{
    public delegate float BeforeFocusHandler(Transform target, Vector3 focusPoint);
}
