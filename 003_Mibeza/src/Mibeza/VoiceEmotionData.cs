/*
 * Holds one emotion payload as an unparsed string in rawData.
 */
namespace Mibeza
{
    public class VoiceEmotionData
    {
        public string rawData;
    }
}
