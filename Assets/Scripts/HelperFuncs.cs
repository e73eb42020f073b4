/*
 * Static utilities for the game: a wrapping ID counter, a seeded 32-bit hash over UTF-8 bytes, a
 * per-run session value built on that hash, texture resizing, a tag-to-placeholder sound table
 * loaded from a resource, and opening a link read from a text file. The hash path runs
 * GetHash(string) into MMHash3.GetHash, which feeds 4-byte chunks to a BitMagic accumulator and
 * then finishes with the last chunk. Resizing runs ScaleTexture through ScaleBicubic and then
 * Alias2x, both working on the TextureData pixel buffer. The only static state is the ID counter
 * and the cached session hash.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using UnityEngine;

public static class HelperFuncs
{
    /// <summary>
    /// Seed used by GetHash(string) when no GameConfig instance exists.
    /// </summary>
    private const uint fallbackHashSeed = 144;

    private static uint lastUID = 0;
    /// <summary>
    /// Returns 1, 2, 3 and so on. When the counter reaches uint.MaxValue it is reset and that call
    /// returns 0, so the next call returns 1 and IDs start over.
    /// </summary>
    public static uint GenUID()
    {
        lastUID++;
        if (lastUID == uint.MaxValue)
        {
            lastUID = 0;
        }
        return lastUID;
    }

    public static class MMHash3
    {
        /// <summary>
        /// Copies up to four bytes from sourcePos into chunk and returns how many it copied, 0 to
        /// 4. Bytes past that count keep old contents, and the tail code never reads them.
        /// </summary>
        private static uint FillChunk(byte[] source, uint sourcePos, byte[] chunk)
        {
            uint l = 0;
            for (; l < 4 && sourcePos < source.Length; l++, sourcePos++)
            {
                chunk[l] = source[sourcePos];
            }
            return l;
        }

        /// <summary>
        /// Holds back the final chunk so the loop only mixes full interior chunks, and
        /// ProceedLastChunk always gets the last chunk, full or partial. For 6 bytes, bytes 0..3
        /// are filled and mixed because 4 &lt; 6, then 2 bytes are filled and passed with chunkLen
        /// 2. For 8 bytes the second fill is full. An empty array gives chunkLen 0, so only the
        /// seed is finalized.
        /// </summary>
        public static int GetHash(byte[] stream, uint seed)
        {
            var bm = BitMagic.Create(seed);
            byte[] chunk = new byte[4];

            uint pos = 0;
            uint chunkLen = FillChunk(stream, pos, chunk);
            pos += chunkLen;
            while (pos < stream.Length)
            {
                bm.ProceedChunk(chunk);
                chunkLen = FillChunk(stream, pos, chunk);
                pos += chunkLen;
            }

            return bm.ProceedLastChunk(chunk, chunkLen);
        }

        /// <summary>
        /// Accumulator kept in a local variable, so each method call updates that one copy. h1 is
        /// the running hash, k1 the current block and len the count of bytes mixed in.
        /// </summary>
        private struct BitMagic
        {
            private const uint c1 = 0xcc9e2d51;
            private const uint c2 = 0x1b873593;

            private uint k1;
            private uint h1;
            private uint len;

            public static BitMagic Create(uint seed)
            {
                BitMagic ret;
                ret.h1 = seed;
                ret.k1 = 0;
                ret.len = 0;
                return ret;
            }

            /// <summary>
            /// Scrambles k1 by multiplying, rotating left 15 bits and multiplying again, then XORs
            /// it into h1.
            /// </summary>
            private void DoMagic()
            {
                k1 *= c1;
                k1 = (k1 << 15) | (k1 >> 17);
                k1 *= c2;
                h1 ^= k1;
            }

            /// <summary>
            /// Reads the four bytes as a little-endian word and mixes it in. Then h1 is rotated
            /// left 13 and gets the multiply-add step, which only full blocks receive.
            /// </summary>
            public void ProceedChunk(byte[] chunk)
            {
                k1 = chunk[0] | ((uint)chunk[1] << 8) | ((uint)chunk[2] << 16) | ((uint)chunk[3] << 24);

                DoMagic();

                h1 = (h1 << 13) | (h1 >> 19);
                h1 = h1 * 5 + 0xe6546b64;
                len += 4;
            }

            /// <summary>
            /// A full last chunk goes through ProceedChunk like any block. A 1 to 3 byte tail is
            /// assembled little-endian and XORed in without the rotate step. The total length is
            /// then folded in and the shift-XOR and multiply steps mix h1 before it is returned as
            /// a signed int.
            /// </summary>
            public int ProceedLastChunk(byte[] chunk, uint chunkLen)
            {
                if (chunkLen == 4)
                {
                    ProceedChunk(chunk);
                }
                else
                {
                    len += chunkLen;
                    if (chunkLen == 3)
                    {
                        k1 = chunk[0] | ((uint)chunk[1] << 8) | ((uint)chunk[2] << 16);
                    }
                    else if (chunkLen == 2)
                    {
                        k1 = chunk[0] | ((uint)chunk[1] << 8);
                    }
                    else if (chunkLen == 1)
                    {
                        k1 = chunk[0];
                    }

                    // chunkLen is 0 only for an empty stream, and then nothing is XORed into h1.
                    if (chunkLen > 0)
                    {
                        DoMagic();
                    }
                }

                h1 ^= len;
                h1 ^= h1 >> 16;
                h1 *= 0x85ebca6b;
                h1 ^= h1 >> 13;
                h1 *= 0xc2b2ae35;
                h1 ^= h1 >> 16;

                return (int)h1;
            }
        }
    }

    /// <summary>
    /// Uses the configured hashSeed, or the fallback seed when GameConfig.Instance is null. A
    /// negative config seed becomes a large uint, and the same text hashes differently under
    /// different seeds.
    /// </summary>
    public static int GetHash(string text)
    {
        return MMHash3.GetHash(
            Encoding.UTF8.GetBytes(text),
            (uint)(GameConfig.Instance != null ? GameConfig.Instance.hashSeed : (int)fallbackHashSeed));
    }

    public static int GetHash(string text, uint hashSeed)
    {
        return MMHash3.GetHash(Encoding.UTF8.GetBytes(text), hashSeed);
    }

    /// <summary>
    /// Checks start first, then each ancestor, and returns the nearest GameScene or null once past
    /// the root.
    /// </summary>
    public static GameScene FindParentGameScene(Transform start)
    {
        GameScene gs = null;
        while (gs == null && start != null)
        {
            gs = start.GetComponent<GameScene>();
            start = start.parent;
        }
        return gs;
    }

    /// <summary>
    /// Application.isEditor is true in both edit and play mode inside the editor, and there the
    /// material goes at once. In a built player, Destroy defers it to the end of the frame.
    /// </summary>
    public static void DestroyMaterial(Material material)
    {
        if (Application.isEditor)
        {
            UnityEngine.Object.DestroyImmediate(material);
        }
        else
        {
            UnityEngine.Object.Destroy(material);
        }
    }

    /// <summary>
    /// Resamples to twice the target size, then averages 2x2 blocks down while keeping the source
    /// format. A 100x50 source with w=64, h=32 becomes 128x64, then 64x32. The source must be
    /// CPU-readable for GetPixels.
    /// </summary>
    public static Texture2D ScaleTexture(Texture2D source, int w, int h)
    {
        return Alias2x(ScaleBicubic(source, w * 2, h * 2), source.format);
    }

    /// <summary>
    /// Row-major Color buffer with pixel (x, y) at y * width + x. Accessors clamp coordinates, so
    /// reads past the border return the edge pixel.
    /// </summary>
    private class TextureData
    {
        private TextureData() { }

        public TextureData(Texture2D source)
        {
            height = source.height;
            width = source.width;
            data = source.GetPixels();
        }

        public TextureData(int _width, int _height)
        {
            height = _height;
            width = _width;
            data = new Color[height * width];
        }

        public Color[] data;
        public int height;
        public int width;

        float Saturate(float x)
        {
            return x > 1 ? 1 : (x < 0 ? 0 : x);
        }

        int FixArrayIndex(int index, int size)
        {
            // Clamps to 0..size-1. With size 100, -1 becomes 0 and 100 becomes 99.
            return index < 0 ? 0 : (index > (size - 1) ? (size - 1) : index);
        }

        public float this[int x, int y, int channel]
        {
            get { return GetSubpixel(x, y, channel); }
            set { SetSubpixel(x, y, channel, value); }
        }

        public Color this[int x, int y]
        {
            get { return GetColor(x, y); }
            set { SetColor(x, y, value); }
        }

        public void SetColor(int x, int y, Color color)
        {
            x = FixArrayIndex(x, width);
            y = FixArrayIndex(y, height);

            int i = y * width + x;
            data[i] = color;
        }

        public Color GetColor(int x, int y)
        {
            x = FixArrayIndex(x, width);
            y = FixArrayIndex(y, height);

            int i = y * width + x;
            return data[i];
        }

        /// <summary>
        /// Channel 0 is red, 1 green and 2 blue; any other value reads alpha.
        /// </summary>
        public float GetSubpixel(int x, int y, int channel)
        {
            x = FixArrayIndex(x, width);
            y = FixArrayIndex(y, height);

            int i = y * width + x;
            switch (channel)
            {
                case 0:
                    return data[i].r;
                case 1:
                    return data[i].g;
                case 2:
                    return data[i].b;
                default:
                    return data[i].a;
            }
        }

        /// <summary>
        /// Writes are clamped to [0, 1], so a += through the indexer clamps the running sum after
        /// each term.
        /// </summary>
        public void SetSubpixel(int x, int y, int channel, float value)
        {
            x = FixArrayIndex(x, width);
            y = FixArrayIndex(y, height);

            int i = y * width + x;
            switch (channel)
            {
                case 0:
                    data[i].r = Saturate(value);
                    break;
                case 1:
                    data[i].g = Saturate(value);
                    break;
                case 2:
                    data[i].b = Saturate(value);
                    break;
                default:
                    data[i].a = Saturate(value);
                    break;
            }
        }

        public Texture2D CreateTexture(TextureFormat format)
        {
            Texture2D result = new Texture2D(width, height, format, false);
            result.SetPixels(data);
            result.Apply();
            return result;
        }
    }

    /// <summary>
    /// Halves each size by integer division and averages every 2x2 block per channel, alpha
    /// included. An odd width of 5 gives 2 and drops the last column. ScaleTexture only passes even
    /// sizes.
    /// </summary>
    private static Texture2D Alias2x(TextureData oldTex, TextureFormat format)
    {
        TextureData texData = new TextureData(oldTex.width / 2, oldTex.height / 2);

        for (int y = 0; y < texData.height; y++)
        {
            for (int x = 0; x < texData.width; x++)
            {
                for (int i = 0; i < 4; ++i)
                {
                    texData[x, y, i] = (oldTex[x * 2 + 0, y * 2 + 0, i] +
                                        oldTex[x * 2 + 1, y * 2 + 0, i] +
                                        oldTex[x * 2 + 0, y * 2 + 1, i] +
                                        oldTex[x * 2 + 1, y * 2 + 1, i]) / 4;
                }
            }
        }
        return texData.CreateTexture(format);
    }

    /// <summary>
    /// Cubic B-spline weight built from the cubes of x+2, x+1, x and x-1, each clamped at zero. It
    /// gives 2/3 at 0, 1/6 at ±1 and 0 at ±2. Weights are never negative, and four taps at unit
    /// spacing sum to 1, so it smooths rather than passing through the samples.
    /// </summary>
    static float BiCubicKernel(float x)
    {
        if (x > 2.0f)
        {
            return 0;
        }
        float a, b, c, d;
        float xm1 = x - 1.0f;
        float xp1 = x + 1.0f;
        float xp2 = x + 2.0f;
        a = (xp2 <= 0.0f) ? 0.0f : xp2 * xp2 * xp2;
        b = (xp1 <= 0.0f) ? 0.0f : xp1 * xp1 * xp1;
        c = (x <= 0.0f) ? 0.0f : x * x * x;
        d = (xm1 <= 0.0f) ? 0.0f : xm1 * xm1 * xm1;
        return (0.166666666666f * (a - (4.0f * b) + (6.0f * c) - (4.0f * d)));
    }

    /// <summary>
    /// Each output pixel sums a 4x4 block of source pixels, rows y-1..y+2 and columns x-1..x+2,
    /// weighted by the kernel in x times the kernel in y. Example: width 100 to 128 gives x_ratio
    /// 0.78125, and column 64 maps to px 49.5, so x=49 and xdiff 0.5. Taps 48..51 then get weights
    /// of about 0.021, 0.479, 0.479 and 0.021.
    /// </summary>
    static TextureData ScaleBicubic(Texture2D source, int new_width, int new_height)
    {
        TextureData texData = new TextureData(source);
        TextureData newTexData = new TextureData(new_width, new_height);

        int width = texData.width;
        int height = texData.height;
        int numChannels = 4;

        float x_ratio = (float)width / (float)new_width;
        float y_ratio = (float)height / (float)new_height;

        float px, py, dx, dy, xdiff, ydiff, C;
        int c, x, y, k, m, new_x, new_y;

        for (int i = 0; i < new_height; ++i)
        {
            // Half-pixel shifted mapping: the floored py is the base row and ydiff is the
            // fractional part that drives the weights.
            py = (float)i * y_ratio - 0.5f;
            y = (int)Mathf.Floor(py);
            ydiff = py - (float)y;
            for (int j = 0; j < new_width; ++j)
            {
                px = (float)j * x_ratio - 0.5f;
                x = (int)Mathf.Floor(px);
                xdiff = px - (float)x;

                //Initialize new pixel value
                newTexData[j, i] = Color.clear;

                //Calculate pixel value from neighbors
                for (m = -1; m < 3; m++)
                {
                    dy = ydiff - (float)m;
                    C = BiCubicKernel(dy);
                    new_y = y + m;

                    // Rows outside the image repeat the edge row, as columns do below.
                    if (new_y < 0)
                        new_y = 0;
                    if (new_y > (height - 1))
                        new_y = (height - 1);

                    for (k = -1; k < 3; k++)
                    {
                        dx = (float)k - xdiff;
                        float weight = C * BiCubicKernel(dx);
                        new_x = x + k;
                        if (new_x < 0)
                            new_x = 0;
                        if (new_x > (width - 1))
                            new_x = (width - 1);

                        for (c = 0; c < numChannels; c++)
                        {
                            newTexData[j, i, c] += (weight * texData[new_x, new_y, c]);
                        }
                    }
                }
            }
        }
        return newTexData;
    }

    /// <summary>
    /// Reads the soundindex resource as three-line records: language code, tag and placeholder.
    /// Records with an empty tag or placeholder are skipped. An empty code applies to every
    /// language; other codes are compared as written against the lowercased langCode, so only
    /// lowercase codes match. Tags are stored lowercase and the first record for a tag wins.
    /// Returns null for an empty langCode or a missing resource.
    /// </summary>
    public static Dictionary<string, string> GetSoundMap(string langCode)
    {
        if (string.IsNullOrEmpty(langCode))
        {
            return null;
        }

        Dictionary<string, string> map = new Dictionary<string, string>();
        TextAsset asset = Resources.Load("AutoGenerated/soundindex") as TextAsset;
        if (asset == null)
        {
            return null;
        }
        string source = asset.text;
        StringReader reader = new StringReader(source);
        // Every pass consumes three lines, which keeps records aligned. A truncated last record
        // reads null lines and is skipped.
        while (reader.Peek() != -1)
        {
            string curLangCode = reader.ReadLine();
            string tag = reader.ReadLine();
            string placeholder = reader.ReadLine();

            if (string.IsNullOrEmpty(tag) || string.IsNullOrEmpty(placeholder))
            {
                continue;
            }

            tag = tag.ToLower();

            if (!string.IsNullOrEmpty(curLangCode) && curLangCode != langCode.ToLower())
            {
                continue;
            }

            if (!map.ContainsKey(tag))
            {
                map.Add(tag.ToLower(), placeholder);
            }
        }

        Resources.UnloadAsset(asset);
        return map;
    }

    /// <summary>
    /// Computed on first read and cached for the whole process. HogScene.GetHashCode mixes it in,
    /// so hash codes can differ between runs but stay fixed within one.
    /// </summary>
    public static int SessionId
    {
        get
        {
            if (!uhashInitDone)
            {
                uhash = HelperFuncs.GetHash(
                    (Environment.TickCount.ToString() + DateTime.UtcNow.ToString()),
                    (uint)UnityEngine.Random.Range(0, Int32.MaxValue));
                uhashInitDone = true;
            }
            return uhash;
        }
    }


    private static bool uhashInitDone;
    private static int uhash;

    /// <summary>
    /// Calls are removed at compile time unless DEBUG is defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    public static void AssertNull(object target)
    {
        if (target == null)
        {
        }
    }

    /// <summary>
    /// Tries url.txt under the full Application.dataPath first. Next it tries a folder named after
    /// the last segment of dataPath, relative to the working directory, or a bare url.txt if that
    /// segment is empty. For /games/Foo_Data the second try is Foo_Data/url.txt.
    /// </summary>
    public static void TryOpenUrl()
    {
        if (ExecUrl(Path.GetFullPath(Path.Combine(Application.dataPath, "url.txt"))))
        {
            return;
        }

        string[] split = Application.dataPath.Split(new char[] { '/' });
        if (split != null && split.Length >= 1 && !string.IsNullOrEmpty(split[(split.Length - 1)]))
        {
            string fname = System.IO.Path.Combine(split[(split.Length - 1)], "url.txt");
            ExecUrl(fname);
        }
        else //fallback
        {
            ExecUrl("url.txt");			
        }
    }

    /// <summary>
    /// Opens the whole file text as the URL. Returns false after logging if the file is missing,
    /// false if it is empty, and true once OpenURL is called.
    /// </summary>
    private static bool ExecUrl(string path)
    {
        if (!File.Exists(path))
        {
            Debug.LogWarning("URL not found at:" + path);
            return false;
        }
        string url = File.ReadAllText(path, Encoding.UTF8);
        if (string.IsNullOrEmpty(url))
        {
            return false;
        }
        Application.OpenURL(url);
        return true;
    }

    public static System.Guid GenerateGuid()
    {
        // First get the binary representation of the date and time
        ulong ticks = (ulong)System.DateTime.UtcNow.Ticks;

        // Then get the GUID as a byte array
        byte[] guidArray = System.Guid.NewGuid().ToByteArray();

        // Replace the final eight bytes of the GUID with the date and time values
        guidArray[8] = (byte)((ticks & 0xFF00000000000000) >> 56);
        guidArray[9] = (byte)((ticks & 0x00FF000000000000) >> 48);
        guidArray[10] = (byte)((ticks & 0x0000FF0000000000) >> 40);
        guidArray[11] = (byte)((ticks & 0x000000FF00000000) >> 32);
        guidArray[12] = (byte)((ticks & 0x00000000FF000000) >> 24);
        guidArray[13] = (byte)((ticks & 0x0000000000FF0000) >> 16);
        guidArray[14] = (byte)((ticks & 0x000000000000FF00) >> 8);
        guidArray[15] = (byte)(ticks & 0x00000000000000FF);

        // Bytes 0 to 7 stay random. The ticks are stored most significant byte first, so later
        // GUIDs compare higher over bytes 8 to 15 when compared bytewise.
        return new System.Guid(guidArray);
    }
}
