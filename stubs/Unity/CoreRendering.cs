// Stand-in for the Unity engine's rendering namespace (UnityEngine.Rendering); not the real engine.
namespace UnityEngine.Rendering
{
    // The panel's theme imports this namespace but calls none of its members; one small type
    // keeps the import valid, since an empty namespace is not visible from another assembly.
    public enum CompareFunction
    {
    }
}
