/*
 * Spatial audio is enabled only with the VR feature on and Override unset.
 */
namespace Mibeza.Audio
{
    public class AudioSpatialization 
    {
        public static bool Override;

        public static bool Enabled => AppSettings.Features.VR && !Override;
    }
}
