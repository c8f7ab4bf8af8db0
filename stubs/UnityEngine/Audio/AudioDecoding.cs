// Stand-in for the engine's audio import: OGG Vorbis (NVorbis), MP3 (NLayer) and PCM WAV decoded into an AudioClip.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine;

public static class AudioDecoding
{
    public static AudioClip Decode(byte[] bytes, AudioType type, string name)
    {
        if (type == AudioType.UNKNOWN) type = Sniff(bytes);
        int channels, rate; float[] pcm;
        switch (type)
        {
            case AudioType.OGGVORBIS: pcm = Vorbis(bytes, out channels, out rate); break;
            case AudioType.MPEG: pcm = Mp3(bytes, out channels, out rate); break;
            case AudioType.WAV: pcm = Wav(bytes, out channels, out rate); break;
            default: throw new InvalidDataException("Unsupported audio type " + type);
        }
        if (channels <= 0 || rate <= 0 || pcm.Length < channels) throw new InvalidDataException("No audio data could be decoded.");
        AudioClip clip = AudioClip.Create(name, pcm.Length / channels, channels, rate, false);
        clip.SetData(pcm, 0);
        return clip;
    }

    static AudioType Sniff(byte[] b)
    {
        string head = Encoding.ASCII.GetString(b, 0, Math.Min(4, b.Length));
        return head == "OggS" ? AudioType.OGGVORBIS : head == "RIFF" ? AudioType.WAV : AudioType.MPEG;
    }

    static float[] Vorbis(byte[] bytes, out int channels, out int rate)
    {
        if (bytes.Length < 4 || Encoding.ASCII.GetString(bytes, 0, 4) != "OggS") throw new InvalidDataException("Not an Ogg stream.");
        using var reader = new NVorbis.VorbisReader(new MemoryStream(bytes), true);
        channels = reader.Channels; rate = reader.SampleRate;
        return ReadAll((buf, n) => reader.ReadSamples(buf, 0, n), channels);
    }

    static float[] Mp3(byte[] bytes, out int channels, out int rate)
    {
        var file = new NLayer.MpegFile(new MemoryStream(bytes));
        channels = file.Channels; rate = file.SampleRate;
        return ReadAll((buf, n) => file.ReadSamples(buf, 0, n), channels);
    }

    static float[] ReadAll(Func<float[], int, int> read, int channels)
    {
        var all = new List<float>();
        float[] buf = new float[4096 * Math.Max(1, channels)];
        int n;
        while ((n = read(buf, buf.Length)) > 0) all.AddRange(new ArraySegment<float>(buf, 0, n));
        return all.ToArray();
    }

    static float[] Wav(byte[] b, out int channels, out int rate)
    {
        if (b.Length < 12 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || Encoding.ASCII.GetString(b, 8, 4) != "WAVE")
            throw new InvalidDataException("Not a RIFF/WAVE file.");
        int format = 0, bits = 0; channels = 0; rate = 0;
        for (int p = 12; p + 8 <= b.Length;)
        {
            string id = Encoding.ASCII.GetString(b, p, 4);
            int size = BitConverter.ToInt32(b, p + 4), body = p + 8;
            if (size < 0) break;
            size = Math.Min(size, b.Length - body);
            if (id == "fmt " && size >= 16)
            {
                format = BitConverter.ToUInt16(b, body); channels = BitConverter.ToUInt16(b, body + 2);
                rate = BitConverter.ToInt32(b, body + 4); bits = BitConverter.ToUInt16(b, body + 14);
                if (format == 0xFFFE && size >= 26) format = BitConverter.ToUInt16(b, body + 24);
            }
            else if (id == "data")
            {
                if (channels == 0) break;
                int step = bits / 8;
                if (step == 0 || (format != 1 && format != 3) || (format == 3 && bits != 32)) throw new InvalidDataException($"Unsupported WAV encoding (format {format}, {bits} bits).");
                float[] o = new float[size / step];
                for (int i = 0; i < o.Length; i++)
                {
                    int q = body + i * step;
                    o[i] = format == 3 ? BitConverter.ToSingle(b, q) : bits switch
                    {
                        8 => (b[q] - 128) / 128f,
                        16 => BitConverter.ToInt16(b, q) / 32768f,
                        24 => ((b[q] | b[q + 1] << 8 | (sbyte)b[q + 2] << 16)) / 8388608f,
                        32 => BitConverter.ToInt32(b, q) / 2147483648f,
                        _ => throw new InvalidDataException($"Unsupported WAV sample size {bits}.")
                    };
                }
                return o;
            }
            p = body + size + (size & 1);
        }
        throw new InvalidDataException("WAV file has no format or data chunk.");
    }
}
