using UnityEngine;
using WelmeTor.Integration.Unity;
using Xunit;

public class BoundingsTests
{
    private static GameObject Cube(string name, Vector3 position, Transform parent)
    {
        var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        go.name = name;
        go.transform.SetParent(parent);
        go.transform.position = position;
        return go;
    }

    [Fact]
    public void BoundsHoldTheParentsOwnMeshAndSkipChildrenWithoutOne()
    {
        Engine.NewScene();
        var parent = Cube("tree", new Vector3(10, 0, 0), null);
        Cube("branch", new Vector3(14, 0, 0), parent.transform);
        new GameObject("helper").transform.SetParent(parent.transform);

        var bounds = Boundings.GetBounds(parent);
        Assert.Equal(new Vector3(12, 0, 0), bounds.center);
        // The parent cube spans x 9.5–10.5 and the branch spans 13.5–14.5. Their union, 9.5–14.5,
        // gives centre 12 and size 5. The helper has no mesh and adds nothing.
        Assert.Equal(new Vector3(5, 1, 1), bounds.size);
    }
}
