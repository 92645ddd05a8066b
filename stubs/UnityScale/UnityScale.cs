// Stand-in for the UnityScale.Rect plug-in namespace.
namespace UnityScale.Rect
{
    // Only imported by the program; nothing from it is called.
    public static class RectNamespace
    {
    }
}
