// Stand-in for the Unity engine's UnityEngine.Assertions namespace, which src/ imports; only IsTrue is given.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition)
        {
            if (!condition) Debug.LogError("Assertion failed");
        }
    }
}
