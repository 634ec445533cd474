// Stand-in for UMod's runtime library (UMod.Shared.ModObjectIdentity): the component that marks a GameObject as a mod's.
using UnityEngine;

namespace UMod.Shared
{
    public class ModObjectIdentity : MonoBehaviour
    {
        [SerializeField]
        private ModIdentity modIdentity;

        public ModIdentity ModIdentity { get => modIdentity; set => modIdentity = value; }
    }
}
