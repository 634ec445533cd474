using System;
using System.IO;
using UnityEngine;
using Xunit;

public class SimulateSDKTests
{
    [Fact]
    public void GetInstanceFindsTheMockInTheSceneAndItTakesTheWeather()
    {
        var go = new GameObject("SimulateSDK", typeof(SimulateSDKMock));
        var output = new StringWriter();
        var console = Console.Out;
        // The console is restored in finally so that a failing call does not leave later output
        // captured.
        Console.SetOut(output);
        try
        {
            var sdk = SimulateSDK.GetInstance();
            // GetInstance returns the mock component on the scene's object, not a new one.
            Assert.Same(go.GetComponent<SimulateSDKMock>(), sdk);
            sdk.SetRainStrength(0.5f);
            sdk.SetSnowStrength(1f);
            sdk.ShowSimulateUI(false);
        }
        finally
        {
            Console.SetOut(console);
        }
        // Each call prints one line; empty entries are dropped so the trailing newline adds none.
        Assert.Equal(new[] { "SDK Mock: SetRainStrength 0.5", "SDK Mock: SetSnowStrength 1", "SDK Mock: ShowSimulateUI False" },
            output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
    }
}
