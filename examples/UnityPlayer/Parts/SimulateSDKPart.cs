using System.Globalization;
using UnityEngine;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// 013 SimulateSDK: the scene holds the SDK's mock; the app finds it through SimulateSDK.GetInstance()
    /// and sets the weather (--rain=0..1, --snow=0..1) and shows the SDK's UI.
    /// </summary>
    public class SimulateSDKPart : IPart
    {
        private float _rain;
        private float _snow;

        public string Name => "SimulateSDK";

        public void Start(string[] args)
        {
            _rain = float.Parse(Program.Arg(args, "--rain") ?? "0.5", CultureInfo.InvariantCulture);
            _snow = float.Parse(Program.Arg(args, "--snow") ?? "0", CultureInfo.InvariantCulture);
            new GameObject("SimulateSDK", typeof(SimulateSDKMock));
        }

        public bool Update(int frame)
        {
            var sdk = SimulateSDK.GetInstance();
            sdk.ShowSimulateUI(true);
            sdk.SetRainStrength(_rain);
            sdk.SetSnowStrength(_snow);
            return true;
        }
    }
}
