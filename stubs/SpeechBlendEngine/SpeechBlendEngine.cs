// Stand-in for the SpeechBlend lip-sync engine: keeps its settings; feature extraction finds no visemes, so mouths stay at rest.
using UnityEngine;

namespace SpeechBlendEngine
{
    public static class SpeechUtil
    {
        public enum Accuracy
        {
            low,
            balanced
        }

        public class VisemeBlendshapeIndexes
        {
            public VoiceProfile.VisemeTemplate template;
            private readonly int[] indexes;

            public VisemeBlendshapeIndexes(VoiceProfile.VisemeTemplate template)
            {
                this.template = template;
                indexes = new int[template.Nvis];
            }

            public int GetByIndex(int index)
            {
                return indexes[index];
            }
        }

        public class VisemeWeight
        {
            public float GetByIndex(int index)
            {
                return 1f;
            }
        }
    }

    public static class VoiceProfile
    {
        public enum VoiceType
        {
            male,
            female
        }

        public enum VisemeBlendshapeTemplate
        {
            Default
        }

        public class VisemeTemplate
        {
            // Number of visemes the template drives.
            public int Nvis;
        }

        public static VisemeTemplate TemplateFromType(VisemeBlendshapeTemplate type)
        {
            return new VisemeTemplate();
        }

        public static float Influence(VoiceType voiceType, int cluster, int viseme, SpeechUtil.Accuracy accuracy)
        {
            return 0f;
        }

        public static float[] InfluenceTemplateTransform(float[] influences, VisemeBlendshapeTemplate type)
        {
            return new float[TemplateFromType(type).Nvis];
        }
    }

    public static class ExtractFeatures
    {
        public const int no_visemes = 0;

        public class FeatureOutput
        {
            public int size;
            public int[] reg = new int[0];
            public float[] w = new float[0];
        }

        // Frequency width of one bin: a 4096-sample window at 48 kHz.
        public static float CalculateFres()
        {
            return 48000f / 2f / 4096f;
        }

        public static float[] GetSoundData(AudioSource source)
        {
            return new float[4096];
        }

        public static float getlf(SpeechUtil.Accuracy accuracy)
        {
            return 0f;
        }

        public static float gethf(SpeechUtil.Accuracy accuracy)
        {
            return 0f;
        }

        public static int getC(SpeechUtil.Accuracy accuracy)
        {
            return 0;
        }

        public static float[,] BuildExtractor(float fres, float lowFrequency, float highFrequency, SpeechUtil.Accuracy accuracy)
        {
            return new float[0, 0];
        }

        public static float[] CreateCC_lifter(SpeechUtil.Accuracy accuracy)
        {
            return new float[0];
        }

        public static float[,] GenerateTransformer(SpeechUtil.Accuracy accuracy)
        {
            return new float[0, 0];
        }

        public static float[] ExtractSample(float[] data, float[,] extractor, float[,] transformer, float[] modifier, ref float[,] cmem, int fLow, int fHigh, SpeechUtil.Accuracy accuracy)
        {
            return new float[0];
        }

        public static FeatureOutput Evaluate(float[] features, VoiceProfile.VoiceType voiceType, SpeechUtil.Accuracy accuracy)
        {
            return new FeatureOutput();
        }
    }
}
