// Stand-in for Azure Speech's Translation namespace: the program only imports it, and a namespace needs a type to exist in the assembly.
namespace Microsoft.CognitiveServices.Speech.Translation
{
    internal static class TranslationNamespace
    {
    }
}
