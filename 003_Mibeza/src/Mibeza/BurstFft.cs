using Unity.Collections;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Magnitude spectrum of the last width samples given to Transform (Hann windowed). Spectrum
    /// holds width / 2 bins, bin k at k * sampleRate / width Hz, scaled so a full-scale sine
    /// reads about 1 in its bin. width must be a power of two.
    /// </summary>
    public class BurstFft : IDft
    {
        private readonly int width;
        private readonly float[] window;
        private readonly float[] real;
        private readonly float[] imaginary;
        private NativeArray<float> spectrum;

        public NativeArray<float> Spectrum => spectrum;

        public BurstFft(int width)
        {
            this.width = width;
            window = new float[width];
            for (int i = 0; i < width; i++)
                window[i] = 0.5f - 0.5f * Mathf.Cos(2 * Mathf.PI * i / width);
            real = new float[width];
            imaginary = new float[width];
            spectrum = new NativeArray<float>(width / 2, Allocator.Persistent);
        }

        public void Transform(NativeArray<float> input)
        {
            // The newest samples are at the end of the input.
            int offset = Mathf.Max(0, input.Length - width);
            for (int i = 0; i < width; i++)
            {
                real[i] = offset + i < input.Length ? input[offset + i] * window[i] : 0;
                imaginary[i] = 0;
            }

            RadixTwo();

            // A Hann window halves the amplitude, hence 4 / width rather than 2 / width.
            for (int k = 0; k < width / 2; k++)
                spectrum[k] = Mathf.Sqrt(real[k] * real[k] + imaginary[k] * imaginary[k]) * 4f / width;
        }

        private void RadixTwo()
        {
            for (int i = 1, j = 0; i < width; i++)
            {
                int bit = width >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                    j ^= bit;
                j ^= bit;
                if (i < j)
                {
                    (real[i], real[j]) = (real[j], real[i]);
                    (imaginary[i], imaginary[j]) = (imaginary[j], imaginary[i]);
                }
            }

            for (int length = 2; length <= width; length <<= 1)
            {
                float angle = -2 * Mathf.PI / length;
                for (int start = 0; start < width; start += length)
                {
                    for (int k = 0; k < length / 2; k++)
                    {
                        float cos = Mathf.Cos(angle * k), sin = Mathf.Sin(angle * k);
                        int a = start + k, b = a + length / 2;
                        float tr = real[b] * cos - imaginary[b] * sin;
                        float ti = real[b] * sin + imaginary[b] * cos;
                        real[b] = real[a] - tr;
                        imaginary[b] = imaginary[a] - ti;
                        real[a] += tr;
                        imaginary[a] += ti;
                    }
                }
            }
        }
    }
}
