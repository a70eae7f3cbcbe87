// Stand-in for the Unity engine: the JPEG encoder behind Texture2D.EncodeToJPG.
// Baseline: YCbCr 4:4:4, one quantisation table scaled by quality, fixed-length Huffman codes.
using System;
using System.IO;

namespace UnityEngine
{
    static class Jpeg
    {
        static readonly int[] BaseQuant =
        {
            16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55,
            14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
            18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92,
            49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99,
        };

        static readonly int[] ZigZag = MakeZigZag();

        static int[] MakeZigZag()
        {
            var order = new int[64];
            int k = 0;
            for (int s = 0; s < 15; s++)
                if (s % 2 == 0)
                    for (int row = Math.Min(s, 7); row >= Math.Max(0, s - 7); row--)
                        order[k++] = row * 8 + (s - row);
                else
                    for (int row = Math.Max(0, s - 7); row <= Math.Min(s, 7); row++)
                        order[k++] = row * 8 + (s - row);
            return order;
        }

        // AC symbols: end of block, sixteen zeros, then (run, size) pairs; each gets an 8-bit code.
        static readonly byte[] AcSymbols = MakeAcSymbols();

        static byte[] MakeAcSymbols()
        {
            var list = new byte[162];
            list[0] = 0x00;
            list[1] = 0xF0;
            int i = 2;
            for (int run = 0; run < 16; run++)
                for (int size = 1; size <= 10; size++)
                    list[i++] = (byte)((run << 4) | size);
            return list;
        }

        internal static byte[] Encode(Texture2D tex, int quality)
        {
            quality = Mathf.Clamp(quality, 1, 100);
            int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
            var quant = new int[64];
            for (int i = 0; i < 64; i++)
                quant[i] = Mathf.Clamp((BaseQuant[i] * scale + 50) / 100, 1, 255);

            int w = tex.width, h = tex.height;
            var ms = new MemoryStream();
            void Marker(int m, byte[] body)
            {
                ms.WriteByte(0xFF);
                ms.WriteByte((byte)m);
                if (body == null)
                    return;
                ms.WriteByte((byte)((body.Length + 2) >> 8));
                ms.WriteByte((byte)(body.Length + 2));
                ms.Write(body);
            }

            Marker(0xD8, null);
            Marker(0xE0, new byte[] { (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 });
            var dqt = new byte[65];
            for (int i = 0; i < 64; i++)
                dqt[1 + i] = (byte)quant[ZigZag[i]];
            Marker(0xDB, dqt);
            Marker(0xC0, new byte[] { 8, (byte)(h >> 8), (byte)h, (byte)(w >> 8), (byte)w, 3, 1, 0x11, 0, 2, 0x11, 0, 3, 0x11, 0 });
            var dht = new MemoryStream();
            dht.WriteByte(0x00);
            dht.Write(new byte[] { 0, 0, 0, 12, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 });
            for (int i = 0; i < 12; i++)
                dht.WriteByte((byte)i);
            dht.WriteByte(0x10);
            dht.Write(new byte[] { 0, 0, 0, 0, 0, 0, 0, 162, 0, 0, 0, 0, 0, 0, 0, 0 });
            dht.Write(AcSymbols);
            Marker(0xC4, dht.ToArray());
            Marker(0xDA, new byte[] { 3, 1, 0x00, 2, 0x00, 3, 0x00, 0, 63, 0 });

            var bits = new BitWriter(ms);
            var prevDc = new int[3];
            var block = new float[3][] { new float[64], new float[64], new float[64] };
            for (int by = 0; by < h; by += 8)
                for (int bx = 0; bx < w; bx += 8)
                {
                    for (int y = 0; y < 8; y++)
                        for (int x = 0; x < 8; x++)
                        {
                            // Image rows run from the top; the texture's from the bottom.
                            int px = Math.Min(bx + x, w - 1), py = h - 1 - Math.Min(by + y, h - 1);
                            Color32 c = tex._pixels[py * w + px];
                            block[0][y * 8 + x] = 0.299f * c.r + 0.587f * c.g + 0.114f * c.b - 128f;
                            block[1][y * 8 + x] = -0.168736f * c.r - 0.331264f * c.g + 0.5f * c.b;
                            block[2][y * 8 + x] = 0.5f * c.r - 0.418688f * c.g - 0.081312f * c.b;
                        }
                    for (int comp = 0; comp < 3; comp++)
                        EncodeBlock(bits, block[comp], quant, ref prevDc[comp]);
                }
            bits.Flush();
            Marker(0xD9, null);
            return ms.ToArray();
        }

        static void EncodeBlock(BitWriter bits, float[] samples, int[] quant, ref int prevDc)
        {
            var coef = new int[64];
            for (int v = 0; v < 8; v++)
                for (int u = 0; u < 8; u++)
                {
                    double sum = 0;
                    for (int y = 0; y < 8; y++)
                        for (int x = 0; x < 8; x++)
                            sum += samples[y * 8 + x] * Math.Cos((2 * x + 1) * u * Math.PI / 16) * Math.Cos((2 * y + 1) * v * Math.PI / 16);
                    double cu = u == 0 ? Math.Sqrt(0.5) : 1, cv = v == 0 ? Math.Sqrt(0.5) : 1;
                    coef[v * 8 + u] = (int)Math.Round(0.25 * cu * cv * sum / quant[v * 8 + u]);
                }

            int diff = coef[0] - prevDc;
            prevDc = coef[0];
            int cat = Category(diff);
            bits.Write(cat, 4);
            bits.Write(Amplitude(diff, cat), cat);

            int run = 0;
            for (int k = 1; k < 64; k++)
            {
                int value = coef[ZigZag[k]];
                if (value == 0)
                {
                    run++;
                    continue;
                }
                for (; run > 15; run -= 16)
                    bits.Write(1, 8);
                int size = Category(value);
                bits.Write(Array.IndexOf(AcSymbols, (byte)((run << 4) | size)), 8);
                bits.Write(Amplitude(value, size), size);
                run = 0;
            }
            if (run > 0)
                bits.Write(0, 8);
        }

        static int Category(int v)
        {
            v = Math.Abs(v);
            int n = 0;
            for (; v > 0; v >>= 1)
                n++;
            return n;
        }

        static int Amplitude(int v, int size) => v >= 0 ? v : v + (1 << size) - 1;

        sealed class BitWriter
        {
            readonly Stream _s;
            int _acc, _count;

            public BitWriter(Stream s) { _s = s; }

            public void Write(int value, int length)
            {
                for (int i = length - 1; i >= 0; i--)
                {
                    _acc = (_acc << 1) | ((value >> i) & 1);
                    if (++_count == 8)
                        Put();
                }
            }

            void Put()
            {
                _s.WriteByte((byte)_acc);
                if (_acc == 0xFF)
                    _s.WriteByte(0);
                _acc = 0;
                _count = 0;
            }

            public void Flush()
            {
                while (_count != 0)
                    Write(1, 1);
            }
        }
    }
}
