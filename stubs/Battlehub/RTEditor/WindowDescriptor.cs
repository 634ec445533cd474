// Stand-in for Battlehub's WindowDescriptor: what a window type is made of (its content prefab, header, count).
using UnityEngine;

namespace Battlehub.RTEditor
{
    public class WindowDescriptor
    {
        public Sprite Icon;
        public string Header;
        public string Args;
        public GameObject TabPrefab;
        public GameObject ContentPrefab;
        public int MaxWindows = 1;
        public int Created;
    }
}
