/*
 * Holds the crane's hat and arm anchor transforms and its bone set; GenerateOrUpdateLogos does
 * nothing.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.AssetsLibrary{
    public class FlatTowerCraneMain:MonoBehaviour{
        public Transform hatPoint;
        public Transform armPoint;
        public FlatTowerCraneBones bones;
        public void GenerateOrUpdateLogos(){}
    }
}
