/*
 * Azure voice settings, where name is the Azure voice name used for synthesis and in SSML.
 */
namespace Mibeza
{
    [System.Serializable]
    public class AzureVoiceProviderConfig: VoiceProviderConfig
    {
        public string name;
    }
}
