// Stand-in for Azure Speech's Intent namespace: the program only imports it, and a namespace needs a type to exist in the assembly.
namespace Microsoft.CognitiveServices.Speech.Intent
{
    internal static class IntentNamespace
    {
    }
}
