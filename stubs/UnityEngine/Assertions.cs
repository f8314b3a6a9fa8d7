// Stand-in for Unity's UnityEngine.Assertions namespace, which the scripts import without calling into it.
namespace UnityEngine.Assertions
{
    /// <summary>
    /// Empty here, while Unity's Assert offers IsTrue, AreEqual and the like.
    /// </summary>
    public static class Assert
    {
    }
}
