// Stand-in for Battlehub's GameObjectsAsset: a list of prefabs offered by the editor.
using UnityEngine;

namespace Battlehub.RTEditor
{
    public class GameObjectsAsset : ScriptableObject
    {
    }
}
