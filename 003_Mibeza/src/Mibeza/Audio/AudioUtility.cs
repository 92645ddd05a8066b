/*
 * Plays one-shot and looping clips through temporary GameObjects that destroy themselves, builds
 * AudioClips from WAV file bytes, and rescales clip samples in place. The play helpers add an
 * AudioSource to a new object, configure it as 2D or fully 3D, start it, and schedule destruction
 * after the clip length or a given time. ToAudioClip reads channels and sample rate from the
 * header and hands the bytes to ByteToFloatArrayConversion, which picks a converter by bit depth.
 * It then wraps the resulting interleaved floats in a clip. ApplyGain, GetPeak and Normalize read
 * every sample, and ApplyGain and Normalize write the changed samples back into the same clip.
 */
using System;
using UnityEngine.Audio;
using UnityEngine;
using DearVR;

namespace Mibeza.Audio
{
    public static class AudioUtility
    {
        private static AudioMixer mixer;

        /// <summary>
        /// Plays an AudioClip at the main camera's position in World space.
        /// Use PlayOnce2D if you do not want it to be spatialized
        /// </summary>
        public static void PlayOnce(AudioClip clip, float volume = 1f)
        {
           // Requires a camera tagged MainCamera, since Camera.main is read for the play position.
           AudioSource.PlayClipAtPoint(clip, Camera.main.transform.position );
        }

        public static void PlayOnce2D(AudioClip clip, float volume = 1f)
        {
            GameObject tempGameObject = new GameObject();
            AudioSource tempAudioSource = tempGameObject.AddComponent<AudioSource>();
            tempGameObject.name = clip.name;
            tempAudioSource.clip = clip;
            tempAudioSource.volume = volume;
            // A spatialBlend of 0 makes the source fully 2D, so its position has no effect.
            // Destroy is delayed by clip.length so the object lives for exactly one play.
            tempAudioSource.spatialize = false;
            tempAudioSource.spatialBlend = 0f;
            tempAudioSource.Play();
            GameObject.Destroy(tempGameObject, clip.length);
        }

        private static AudioMixerGroup GetMixerGroup()
        {
            // Takes the first group whose path matches "Master"; with no mixer set the source
            // plays without a group.
            return mixer != null ? mixer.FindMatchingGroups("Master")[0] : null;
        }

        /// <summary>
        /// Builds a fully 3D source, routed to the Master group when a mixer is set. It has no
        /// spread or Doppler and full volume within 0.25 units, attenuating out to 200. The caller
        /// positions the object and starts playback.
        /// </summary>
        private static GameObject CreateAudioObject(AudioClip clip, float volume = 1f)
        {
            // Create the temp GameObject
            GameObject tempGameObject = new GameObject();
            AudioSource tempAudioSource = tempGameObject.AddComponent<AudioSource>();
            tempAudioSource.outputAudioMixerGroup = GetMixerGroup();
            tempGameObject.name = clip.name;

            // Configure the AudioSource
            tempAudioSource.clip = clip;
            tempAudioSource.volume = volume;
            tempAudioSource.spatialize = true;
            tempAudioSource.spatialBlend = 1f;
            tempAudioSource.spread = 0;
            tempAudioSource.dopplerLevel = 0;
            tempAudioSource.minDistance = 0.25f;
            tempAudioSource.maxDistance = 200f;
            // The custom SpatialBlend curve is constant at 1 for every distance, so the source
            // stays fully 3D near and far.
            AnimationCurve debug = new AnimationCurve(new Keyframe(0f, 1f));
            tempAudioSource.SetCustomCurve(AudioSourceCurveType.SpatialBlend, debug);

            return tempGameObject; 
        }

        /// <summary>
        /// Returns null for a null clip. Otherwise it returns the playing source, whose object is
        /// destroyed after clip.length seconds, so a kept reference points to a destroyed object
        /// after that.
        /// </summary>
        public static AudioSource PlayOnceAtPosition(AudioClip clip, Vector3 position, float volume = 1f)
        {
            if (clip != null)
            {
                GameObject tempGameObject = CreateAudioObject(clip, volume);
                tempGameObject.transform.position = position;

                AudioSource tempAudioSource = tempGameObject.GetComponent<AudioSource>();
                tempAudioSource.Play();
                GameObject.Destroy(tempGameObject, clip.length);
                return tempAudioSource;
            }

            return null;
        }

        /// <summary>
        /// Time is a lifetime in seconds, not a loop count. With zero or less the loop keeps
        /// running until the caller destroys the object through the returned source.
        /// </summary>
        public static AudioSource PlayLoopingAtPosition(AudioClip clip, Vector3 position, float time = 1f, float volume = 1f)
        {
            if (clip != null)
            {
                GameObject tempGameObject = CreateAudioObject(clip, volume);
                tempGameObject.transform.position = position;

                AudioSource tempAudioSource = tempGameObject.GetComponent<AudioSource>();
                tempAudioSource.loop = true;
                tempAudioSource.Play();

                if (time > 0)
                    GameObject.Destroy(tempGameObject, time);
                return tempAudioSource;
            }

            return null;
        }

        // Audio Helpers

        public static AudioClip ToAudioClip(byte[] fileBytes, int offsetSamples = 0, string name = "wav")
        {
            // Channel count and sample rate come from their fixed offsets, 22 and 24, in a
            // canonical WAV header. BitConverter uses machine byte order, which matches WAV's
            // little-endian fields on little-endian hosts.
            ushort channels = BitConverter.ToUInt16(fileBytes, 22);
            int sampleRate = BitConverter.ToInt32(fileBytes, 24);
            float[] data = ByteToFloatArrayConversion(fileBytes);

            // Sample count passed here is per channel, so the interleaved total is divided by
            // channels.
            AudioClip audioClip = AudioClip.Create(name, data.Length / channels, channels, sampleRate, false);
            // The interleaved samples fill the clip from its first sample.
            audioClip.SetData(data, 0);

            return audioClip;
        }

        public static float[] ByteToFloatArrayConversion(byte[] fileBytes)
        {
            int subchunk1 = BitConverter.ToInt32(fileBytes, 16);
            string formatCode = FormatCode(BitConverter.ToUInt16(fileBytes, 20));
            ushort bitDepth = BitConverter.ToUInt16(fileBytes, 34);
            // The fmt chunk body starts at byte 20 and is subchunk1 bytes long, so the next
            // chunk's size field sits at 20 + subchunk1 + 4. For a 16-byte fmt chunk that is 40,
            // with samples from 44. The chunk directly after fmt is taken as the sample data.
            int headerOffset = 20 + subchunk1 + 4;
            int subchunk2 = BitConverter.ToInt32(fileBytes, headerOffset);
            float[] data;
            switch (bitDepth)
            {
                case 8:
                    data = Convert8BitByteArrayToAudioClipData(fileBytes, headerOffset, subchunk2);
                    break;
                case 16:
                    data = Convert16BitByteArrayToAudioClipData(fileBytes, headerOffset, subchunk2);
                    break;
                case 24:
                    data = Convert24BitByteArrayToAudioClipData(fileBytes, headerOffset, subchunk2);
                    break;
                case 32:
                    // At 32 bits only format code 3 is read as floats. PCM, and any unknown code
                    // that FormatCode maps to an empty string, are read as signed integers.
                    data = formatCode == "IEEE"
                        ? ConvertIEEE32BitByteArrayToAudioClipData(fileBytes, headerOffset)
                        : Convert32BitByteArrayToAudioClipData(fileBytes, headerOffset, subchunk2);
                    break;
                default:
                    // Any other depth throws here, so ToAudioClip throws as well.
                    throw new Exception(bitDepth + " bit depth is not supported.");
            }

            return data;
        }

        /// <summary>
        /// Maps the WAV format tag to a label; of these labels, only IEEE changes how samples are
        /// read.
        /// </summary>
        private static string FormatCode(ushort code)
        {
            switch (code)
            {
                case 1:
                    return "PCM";
                case 2:
                    return "ADPCM";
                case 3:
                    return "IEEE";
                case 7:
                    return "μ-law";
                case 65534:
                    return "WaveFormatExtensable";
                default:
                    Debug.LogWarning("Unknown wav code format:" + code);
                    return "";
            }
        }

        private static float[] Convert8BitByteArrayToAudioClipData(byte[] source, int headerOffset, int dataSize)
        {
            // Each converter reads the data chunk's byte size at headerOffset and then steps past
            // it to the first sample byte.
            int wavSize = BitConverter.ToInt32(source, headerOffset);
            headerOffset += sizeof(int);

            float[] data = new float[wavSize];
            sbyte maxValue = sbyte.MaxValue;

            int i = 0;
            while (i < wavSize)
            {
                // 8-bit WAV samples are unsigned with 128 as silence, so subtracting 128 centres
                // them. Dividing by 127 maps 0 to about -1.008, 128 to 0 and 255 to 1.
                data[i] = (float)(source[i + headerOffset] - 128) / maxValue;
                ++i;
            }

            return data;
        }

        private static float[] Convert16BitByteArrayToAudioClipData(byte[] source, int headerOffset, int dataSize)
        {
            int wavSize = BitConverter.ToInt32(source, headerOffset);
            headerOffset += sizeof(int);
            int x = sizeof(short);
            // WavSize is in bytes, so 8000 bytes at two bytes per sample give 4000 samples. Each
            // sample divided by 32767 lands at roughly -1 to 1.
            int convertedSize = wavSize / x;

            float[] data = new float[convertedSize];
            short maxValue = short.MaxValue;

            int offset = 0;
            int i = 0;
            while (i < convertedSize)
            {
                offset = i * x + headerOffset;
                data[i] = (float)BitConverter.ToInt16(source, offset) / maxValue;
                ++i;
            }

            return data;
        }

        private static float[] Convert24BitByteArrayToAudioClipData(byte[] source, int headerOffset, int dataSize)
        {
            int wavSize = BitConverter.ToInt32(source, headerOffset);
            headerOffset += sizeof(int);
            const int byteBlockSize = 3;
            int x = byteBlockSize;
            int convertedSize = wavSize / x;

            int maxValue = Int32.MaxValue;

            float[] data = new float[convertedSize];
            byte[] block = new byte[sizeof(int)];
            int offset = 0;
            int i = 0;
            while (i < convertedSize)
            {
                offset = i * x + headerOffset;
                // The three sample bytes go into positions 1 to 3 of the four-byte buffer. Byte 0
                // is never written, so it stays zero, and the little-endian read gives the 24-bit
                // value shifted left by 8. Dividing by Int32.MaxValue then scales it to about -1
                // to 1; for example 0x7FFFFF becomes 0x7FFFFF00, just under 1.
                Buffer.BlockCopy(source, offset, block, 1, x);
                data[i] = (float)BitConverter.ToInt32(block, 0) / maxValue;
                ++i;
            }

            return data;
        }

        private static float[] Convert32BitByteArrayToAudioClipData(byte[] source, int headerOffset, int dataSize)
        {
            int wavSize = BitConverter.ToInt32(source, headerOffset);
            headerOffset += sizeof(int);

            const int byteBlockSize = sizeof(float);
            int x = byteBlockSize;
            int convertedSize = wavSize / x;

            int maxValue = Int32.MaxValue;

            float[] data = new float[convertedSize];

            int offset = 0;
            int i = 0;

            while (i < convertedSize)
            {
                offset = i * x + headerOffset;

                // 32-bit integer PCM is divided by Int32.MaxValue for roughly -1 to 1.
                data[i] = (float)BitConverter.ToInt32(source, offset) / maxValue;
                ++i;
            }

            return data;
        }

        private static float[] ConvertIEEE32BitByteArrayToAudioClipData(byte[] source, int headerOffset)
        {
            int wavSize = BitConverter.ToInt32(source, headerOffset);
            headerOffset += sizeof(int);

            // IEEE samples are already floats, so they are copied as read without scaling.
            float[] data = new float[wavSize / sizeof(float)];
            for (int i = 0; i < data.Length; ++i)
            {
                data[i] = BitConverter.ToSingle(source, i * sizeof(float) + headerOffset);
            }

            return data;
        }

        // AudioClip manipulation functions

        // Applies gain to a float array.
        // For example, if gain = 0.34f, each sample f becomes 0.34f * f,
        // reducing the volume of the buffer
        public static AudioClip ApplyGain(this AudioClip clip, float gain)
        {
            if (clip == null)
                return null;

            // Samples counts frames per channel, so the buffer holds samples * channels
            // interleaved values, for example 2000 floats for 1000 stereo frames. The clip is
            // changed in place and the same instance is returned.
            float[] data = new float[clip.samples * clip.channels];
            clip.GetData(data,0);

            for (int i = 0; i < data.Length; i++)
            {
                data[i] *= gain;
            }

            clip.SetData(data,0);
            return clip;
        }

        // Returns the peak of a Clip
        public static float GetPeak(this AudioClip clip)
        {
            if (clip == null) return 0;

            float[] data = new float[clip.samples * clip.channels];
            clip.GetData(data, 0);

            // Starting at 0 makes a silent or empty clip return 0. Otherwise the result is the
            // largest absolute sample, so samples of -0.8 and 0.5 give 0.8.
            float max = 0;
            for(int i = 0; i < data.Length; ++i)
            {
                max = Mathf.Max(max, Mathf.Abs(data[i]));
            }

            return max;
        }

        // Normalizes an AudioClip (based on the peak)
        public static AudioClip Normalize(this AudioClip clip)
        {
            if (clip == null) return null;

            float[] data = new float[clip.samples * clip.channels];
            clip.GetData(data, 0);

            float max = 0;
            for (int i = 0; i < data.Length; ++i)
            {
                max = Mathf.Max(max, Mathf.Abs(data[i]));
            }

            if (max == 0) return clip; // Clip is silent

            // Scaling by 1/peak brings the loudest sample to magnitude 1, so a peak of 0.25 gives
            // a factor of 4.
            float divisor = 1.0f / max;
            for (int i = 0; i < data.Length; ++i)
            {
                data[i] *= divisor;
            }

            clip.SetData(data, 0);
            return clip;
        }

        /// <summary>
        /// Uses one shared gain from the loudest clip, so levels between clips are kept: peaks of
        /// 0.5 and 0.25 both get factor 2 and end at 1.0 and 0.5. The returned array holds the same
        /// clip instances, each changed in place. A null entry has peak 0 and stays null.
        /// </summary>
        public static AudioClip[] Normalize( AudioClip[] clips )
        {
            // Get Maximum and normalize
            float max = 0;

            foreach(AudioClip clip in clips)
            {
                float peak = clip.GetPeak();
                max = Mathf.Max(max, peak);
            }

            if (max == 0) return clips; // Clip is silent

            AudioClip[] ret = new AudioClip[clips.Length];
            for(int i = 0; i < clips.Length; i++)
            {
                ret[i] = clips[i].ApplyGain(1.0f / max);
            }

            return ret;
        }
    }
}
