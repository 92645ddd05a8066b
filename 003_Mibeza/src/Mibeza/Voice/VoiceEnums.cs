/*
 * Voice synthesis settings whose names match Google Cloud Text-to-Speech enum values.
 * AudioEncoding and SsmlVoiceGender use their UNSPECIFIED member as zero, so a default field reads
 * as unspecified.
 */
namespace Mibeza.Voice
{
    public enum AudioEncoding
    {
        AUDIO_ENCODING_UNSPECIFIED,
        LINEAR16,
        MP3,
        OGG_OPUS
    }

    public enum GoogleCloudRequestType
    {
        GET_VOICES,
        SYNTHESIZE
    }

    public enum SsmlVoiceGender
    {
        SSML_VOICE_GENDER_UNSPECIFIED,
        MALE,
        FEMALE,
        NEUTRAL
    }

    public enum VoiceType
    {
        WAVENET,
        STANDARD
    }
}
