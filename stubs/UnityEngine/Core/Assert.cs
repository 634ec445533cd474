// Stand-in for UnityEngine.Assertions.Assert: the namespace that scripts import; no assertion is called yet.
namespace UnityEngine.Assertions
{
    /// <summary>
    /// Empty in this stub, unlike Unity's, which holds IsTrue, AreEqual and others.
    /// </summary>
    public static class Assert
    {
    }
}
