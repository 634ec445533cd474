// Stand-in for Battlehub's Dialog: a floating window with a header and OK/Cancel.
using UnityEngine;

namespace Battlehub.UIControls.Dialogs
{
    /// <summary>
    /// This stub is an empty component, unlike Battlehub's Dialog, which has a header and OK/Cancel
    /// members.
    /// </summary>
    public class Dialog : MonoBehaviour
    {
    }
}
