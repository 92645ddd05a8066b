// Stand-in for Azure Speech's audio input (AudioConfig, AudioInputStream, PushAudioInputStream): a buffered 16-bit PCM stream that the local recognizer reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace Microsoft.CognitiveServices.Speech.Audio
{
    public class AudioConfig : IDisposable
    {
        // The stand-in holds no native handle or file: the WAV file is read whole when the config is made.
        public void Dispose()
        {
        }

        internal PushAudioInputStream Stream { get; private set; }

        public static AudioConfig FromStreamInput(PushAudioInputStream audioStream)
        {
            return new AudioConfig { Stream = audioStream };
        }

        // Reads the whole 16-bit PCM WAV file into a closed stream in the file's own format.
        public static AudioConfig FromWavFileInput(string fileName)
        {
            var pcm = Wav.Parse(File.ReadAllBytes(fileName), out int rate, out int channels);
            var stream = new PushAudioInputStream(rate, channels);
            stream.Write(pcm);
            stream.Close();
            return new AudioConfig { Stream = stream };
        }
    }

    public abstract class AudioInputStream
    {
        // 16 kHz, 16-bit, mono PCM.
        public static PushAudioInputStream CreatePushStream()
        {
            return new PushAudioInputStream(16000, 1);
        }
    }

    public class PushAudioInputStream : AudioInputStream
    {
        private readonly object gate = new object();
        private readonly List<byte> buffer = new List<byte>();
        private bool closed;

        internal int SampleRate { get; }
        internal int Channels { get; }
        // Mono samples the recognizer has taken so far, so offsets count from the start of the stream.
        internal long Position { get; set; }

        internal PushAudioInputStream(int sampleRate, int channels)
        {
            SampleRate = sampleRate;
            Channels = channels;
        }

        public void Write(byte[] dataBuffer)
        {
            lock (gate)
            {
                buffer.AddRange(dataBuffer);
                Monitor.PulseAll(gate);
            }
        }

        public void Close()
        {
            lock (gate)
            {
                closed = true;
                Monitor.PulseAll(gate);
            }
        }

        // Whole sample frames mixed down to mono; empty when nothing came within 100 ms, null at the end
        // (stream closed, or wait false) once the buffer is drained.
        internal short[] Read(bool wait)
        {
            lock (gate)
            {
                int frameBytes = 2 * Channels;
                if (buffer.Count < frameBytes && wait && !closed)
                    Monitor.Wait(gate, 100);
                int count = buffer.Count / frameBytes;
                if (count == 0)
                    return closed || !wait ? null : new short[0];
                var samples = new short[count];
                for (int i = 0; i < count; i++)
                {
                    int sum = 0;
                    for (int c = 0; c < Channels; c++)
                    {
                        int at = (i * Channels + c) * 2;
                        sum += (short)(buffer[at] | buffer[at + 1] << 8);
                    }
                    samples[i] = (short)(sum / Channels);
                }
                buffer.RemoveRange(0, count * frameBytes);
                return samples;
            }
        }
    }

    // 16-bit PCM WAV reading and writing, resampling, and running the Debian programs that do the work.
    internal static class Wav
    {
        public static byte[] Parse(byte[] wav, out int rate, out int channels)
        {
            rate = 16000;
            channels = 1;
            for (int at = 12; at + 8 <= wav.Length;)
            {
                string id = Encoding.ASCII.GetString(wav, at, 4);
                int size = BitConverter.ToInt32(wav, at + 4);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToUInt16(wav, at + 10);
                    rate = BitConverter.ToInt32(wav, at + 12);
                    if (BitConverter.ToUInt16(wav, at + 22) != 16)
                        throw new NotSupportedException("Only 16-bit PCM WAV audio is supported.");
                }
                else if (id == "data")
                {
                    // Programs writing to a pipe leave the size unset, so the data may run to the end.
                    int length = size < 0 || size > wav.Length - at - 8 ? wav.Length - at - 8 : size;
                    var data = new byte[length];
                    Array.Copy(wav, at + 8, data, 0, length);
                    return data;
                }
                at += 8 + size + (size & 1);
            }
            throw new InvalidDataException("The WAV data has no data chunk.");
        }

        public static short[] ToSamples(byte[] pcm)
        {
            var samples = new short[pcm.Length / 2];
            Buffer.BlockCopy(pcm, 0, samples, 0, samples.Length * 2);
            return samples;
        }

        public static short[] Resample(short[] samples, int from, int to)
        {
            if (from == to || samples.Length == 0)
                return samples;
            var result = new short[(int)((long)samples.Length * to / from)];
            for (int i = 0; i < result.Length; i++)
            {
                double at = (double)i * from / to;
                int j = (int)at;
                int k = Math.Min(j + 1, samples.Length - 1);
                result[i] = (short)Math.Round(samples[j] + (samples[k] - samples[j]) * (at - j));
            }
            return result;
        }

        // Mono 16-bit PCM, with a 44-byte RIFF header when riff is set.
        public static byte[] Build(short[] samples, int rate, bool riff)
        {
            var output = new MemoryStream();
            var writer = new BinaryWriter(output);
            if (riff)
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + samples.Length * 2);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(rate);
                writer.Write(rate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(samples.Length * 2);
            }
            foreach (var sample in samples)
                writer.Write(sample);
            writer.Flush();
            return output.ToArray();
        }

        public static bool IsInstalled(string program)
        {
            foreach (var dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator))
            {
                if (dir.Length > 0 && File.Exists(Path.Combine(dir, program)))
                    return true;
            }
            return false;
        }

        // Runs the program with the input on its standard input; returns its exit code and standard output.
        public static int Run(string program, string input, out byte[] output, params string[] arguments)
        {
            var start = new System.Diagnostics.ProcessStartInfo(program)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            foreach (var argument in arguments)
                start.ArgumentList.Add(argument);
            using (var process = System.Diagnostics.Process.Start(start))
            {
                var stdout = new MemoryStream();
                var copy = process.StandardOutput.BaseStream.CopyToAsync(stdout);
                process.ErrorDataReceived += (sender, e) => { };
                process.BeginErrorReadLine();
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                copy.Wait();
                process.WaitForExit();
                output = stdout.ToArray();
                return process.ExitCode;
            }
        }
    }
}
