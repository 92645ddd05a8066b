// Stand-in for the Highsoft.Charts namespace.
namespace Highsoft.Charts
{
    // Only imported by the program; nothing from it is called.
    public static class ChartsNamespace
    {
    }
}
