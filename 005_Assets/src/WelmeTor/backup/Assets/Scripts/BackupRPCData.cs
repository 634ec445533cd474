/*
 * A metadata record that stores an RPC data object as its BIM data, alongside an array of Unity
 * game objects.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace WelmeTor.UnityApp
{
    public class RPCMeta : BIMDataMeta
    {
        public GameObject[] U3DGameObject;

        public RPCMeta(WelmeTor.BIM.RPC rpcdata )
        {
            BIMData = rpcdata;
        }
    }

}
