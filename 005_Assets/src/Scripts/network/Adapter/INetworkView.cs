using System.Collections.Generic;

namespace WelmeTor.UnityApp.Network.Adapter
{
    // A component whose values are synced through its object's IVRCNetViewAdapter.
    public interface INetworkView
    {
        event OnLocalValueUpdated OnLocalValueUpdatedHandler;
        Dictionary<string, byte[]> GetNetInitData();
        void OnNetworkReceive(Dictionary<string, byte[]> receivedData);
        void OnStartAuthority();
        void OnStopAuthority();
    }
}
