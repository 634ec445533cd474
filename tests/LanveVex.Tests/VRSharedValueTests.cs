using System;
using System.Collections.Generic;
using MiddleVR;
using Xunit;

public class VRSharedValueTests
{
    [Serializable]
    public class Door
    {
        public string name;
        public float angle;
    }

    public class NotSerializable
    {
    }

    [Fact]
    public void AValueSetOnTheServerIsSharedAtTheKernelsNextFrame()
    {
        QuaviTra.VRInitialize();
        // The value is sent only when running as server.
        VRStandIn.IsClient = false;
        var shared = new VRSharedValue<Door>("door", new Door { name = "front", angle = 0 });

        shared.value = new Door { name = "front", angle = 90 };
        // A new value takes effect only at the kernel's next Update.
        Assert.Equal(0, shared.value.angle);
        QuaviTra.VRKernel.Update();
        Assert.Equal(90, shared.value.angle);
        Assert.Equal("front", shared.value.name);
    }

    [Fact]
    public void AClientDoesNotSendAndAnUnserializableValueIsNotShared()
    {
        QuaviTra.VRInitialize();
        VRStandIn.IsClient = true;
        // IsClient is static, so the finally puts the server back for later tests.
        try
        {
            var onClient = new VRSharedValue<int>("count", 1);
            onClient.value = 5;
            QuaviTra.VRKernel.Update();
            Assert.Equal(1, onClient.value);
        }
        finally
        {
            VRStandIn.IsClient = false;
        }

        var initial = new NotSerializable();
        // The type lacks [Serializable], so setting a new value leaves the initial one in place.
        var shared = new VRSharedValue<NotSerializable>("thing", initial);
        shared.value = new NotSerializable();
        QuaviTra.VRKernel.Update();
        Assert.Same(initial, shared.value);
    }
}
