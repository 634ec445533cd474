using LanveVex;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MiddleVRToolsTests
{
    /// <summary>
    /// Quaternion products round, so a small tolerance is used instead of exact equality.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-5f, string.Format("expected {0}, got {1}", expected, actual));

    [Fact]
    public void VectorsSwapTheUpAndForwardAxesBothWays()
    {
        // The second and third components swap in both directions.
        Assert.Equal(new Vector3(1, 3, 2), MiddleVRTools.ToUnity(new vrVec3(1, 2, 3)));
        var back = MiddleVRTools.FromUnity(new Vector3(1, 3, 2));
        Assert.Equal(new[] { 1f, 2f, 3f }, new[] { back.x(), back.y(), back.z() });

        var into = Vector3.zero;
        MiddleVRTools.ToUnity(new vrVec3(4, 5, 6), ref into);
        Assert.Equal(new Vector3(4, 6, 5), into);
    }

    [Fact]
    public void AQuaternionTurnsTheConvertedVectorAsTheOriginalTurnsTheOriginal()
    {
        float s = Mathf.Sqrt(0.5f);
        // 90 degrees about MiddleVR's up (Z) takes its X to its Y; about its X takes its Y to its Z (right-handed).
        var aboutUp = new vrQuat(0, 0, s, s);
        // Turning the converted vector with the converted quaternion must land where converting
        // the turned vector lands, despite the change of handedness.
        Near(MiddleVRTools.ToUnity(new vrVec3(0, 1, 0)), MiddleVRTools.ToUnity(aboutUp) * MiddleVRTools.ToUnity(new vrVec3(1, 0, 0)));
        var aboutX = new vrQuat(s, 0, 0, s);
        Near(MiddleVRTools.ToUnity(new vrVec3(0, 0, 1)), MiddleVRTools.ToUnity(aboutX) * MiddleVRTools.ToUnity(new vrVec3(0, 1, 0)));

        var unity = Quaternion.AngleAxis(30f, new Vector3(1, 2, 3).normalized);
        var round = MiddleVRTools.ToUnity(MiddleVRTools.FromUnity(unity));
        // Compared exactly: the round trip must give back the very same floats.
        Assert.Equal(new[] { unity.x, unity.y, unity.z, unity.w }, new[] { round.x, round.y, round.z, round.w });
    }

    [Fact]
    public void AMatrixIsCopiedRowByRow()
    {
        var m = new vrMatrix();
        m.SetValue(0, 3, 5f);
        m.SetValue(2, 1, -2f);
        // Rows and columns carry over as they are, with none of the axis swapping of ToUnity.
        var unity = MiddleVRTools.RawToUnity(m);
        Assert.Equal(5f, unity.m03);
        Assert.Equal(-2f, unity.m21);
        Assert.Equal(1f, unity.m33);
        Assert.Equal(0f, unity.m30);
    }
}
