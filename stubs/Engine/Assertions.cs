// Stand-in for the UnityEngine.Assertions namespace: the game only names it in a using.
namespace UnityEngine.Assertions
{
    internal static class AssertionsNamespace
    {
    }
}
