// Stand-in for Mono.Android's Android.Graphics and Android.Graphics.Drawables: colours are real ARGB values; a bitmap
// is a plain object with a width and height (read from a PNG, JPEG, GIF or BMP header) and no pixels; the canvas
// keeps nothing.
using System;
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { ToArgb = argb; }
        public Color(byte r, byte g, byte b) : this(r, g, b, 255) { }
        public Color(byte r, byte g, byte b, byte a) { ToArgb = (a << 24) | (r << 16) | (g << 8) | b; }
        public Color(int r, int g, int b) : this((byte)r, (byte)g, (byte)b) { }
        int ToArgb { get; }
        public byte A => (byte)(ToArgb >> 24);
        public byte R => (byte)(ToArgb >> 16);
        public byte G => (byte)(ToArgb >> 8);
        public byte B => (byte)ToArgb;
        public static implicit operator int(Color color) => color.ToArgb;
        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Gray => new Color(unchecked((int)0xFF888888));
        public override string ToString() => $"#{ToArgb:X8}";
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
        public bool IsRecycled { get; private set; }
        public void Recycle() => IsRecycled = true;
        /// <summary>
        /// No pixels are scaled in this stub, and the filter flag is ignored: the result is a new
        /// empty bitmap of the asked size.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight);
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        // Nothing is drawn here: the bitmap is written as a transparent PNG of its size (any format asked).
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var raw = new byte[Height * (1 + Width * 4)];
            var idat = new MemoryStream();
            idat.WriteByte(0x78); idat.WriteByte(0x9C);
            using (var deflate = new System.IO.Compression.DeflateStream(idat, System.IO.Compression.CompressionLevel.Optimal, true)) deflate.Write(raw, 0, raw.Length);
            uint a = 1, b = 0;
            foreach (var x in raw) { a = (a + x) % 65521; b = (b + a) % 65521; }
            WriteBig(idat, (b << 16) | a);
            stream.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
            var header = new MemoryStream();
            WriteBig(header, (uint)Width); WriteBig(header, (uint)Height);
            header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(stream, "IHDR", header.ToArray());
            Chunk(stream, "IDAT", idat.ToArray());
            Chunk(stream, "IEND", new byte[0]);
            return true;
        }

        static void WriteBig(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }

        static void Chunk(Stream s, string type, byte[] data)
        {
            WriteBig(s, (uint)data.Length);
            var typed = new byte[4 + data.Length];
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, typed, 0);
            Array.Copy(data, 0, typed, 4, data.Length);
            s.Write(typed, 0, typed.Length);
            uint crc = 0xFFFFFFFF;
            foreach (var x in typed) { crc ^= x; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
            WriteBig(s, ~crc);
        }

        public sealed class Config : Java.Lang.Object { public static readonly Config Argb8888 = new Config(), Rgb565 = new Config(); }
        public sealed class CompressFormat : Java.Lang.Object { public static readonly CompressFormat Png = new CompressFormat(), Jpeg = new CompressFormat(); }
    }

    public static class BitmapFactory
    {
        // The size of an image read from its header; null for data that is no image (as Android answers).
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            if (data == null || length < 24) return null;
            var d = new ReadOnlySpan<byte>(data, offset, length);
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
                return new Bitmap(BigEndian(d, 16, 4), BigEndian(d, 20, 4));
            if (d[0] == 'G' && d[1] == 'I' && d[2] == 'F')
                return new Bitmap(d[6] | d[7] << 8, d[8] | d[9] << 8);
            if (d[0] == 'B' && d[1] == 'M' && length >= 26)
                return new Bitmap(BitConverter.ToInt32(data, offset + 18), Math.Abs(BitConverter.ToInt32(data, offset + 22)));
            if (d[0] == 0xFF && d[1] == 0xD8)
            {
                for (int i = 2; i + 9 < length;)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte marker = d[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                        return new Bitmap(BigEndian(d, i + 7, 2), BigEndian(d, i + 5, 2));
                    if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7) || marker == 0xFF) { i += marker == 0xFF ? 1 : 2; continue; }
                    i += 2 + BigEndian(d, i + 2, 2);
                }
            }
            return null;
        }

        static int BigEndian(ReadOnlySpan<byte> d, int at, int count)
        {
            int v = 0;
            for (int i = 0; i < count; i++) v = v << 8 | d[at + i];
            return v;
        }

        public static Bitmap DecodeStream(Stream stream)
        {
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            var data = copy.ToArray();
            return DecodeByteArray(data, 0, data.Length);
        }

        // No resource files here: a drawable resource decodes to a plain 48x48 bitmap.
        public static Bitmap DecodeResource(Resources res, int id) => new Bitmap(48, 48);
    }

    public class Canvas : Java.Lang.Object
    {
        int saves;
        public Canvas(Bitmap bitmap) : this(bitmap.Width, bitmap.Height) { }
        internal Canvas(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
        public int Save() => ++saves;
        public void Restore() { if (saves > 0) saves--; }
        /// <summary>
        /// Translate, Scale, DrawBitmap and DrawLine do nothing in this stub, unlike Android, where
        /// they change the canvas matrix or paint into the bitmap.
        /// </summary>
        public void Translate(float dx, float dy) { }
        public void Scale(float sx, float sy) { }
        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { }
        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) { }
    }

    public class Paint : Java.Lang.Object
    {
        /// <summary>
        /// A new Paint has colour 0 (transparent) in this stub, unlike Android, where a new Paint
        /// starts black.
        /// </summary>
        public Color Color { get; set; }
        public float StrokeWidth { get; set; }
    }

    public class Rect : Java.Lang.Object
    {
        public Rect() { }
        public Rect(int left, int top, int right, int bottom) => Set(left, top, right, bottom);
        public int Left, Top, Right, Bottom;
        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
        public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    public class Point : Java.Lang.Object
    {
        public Point() { }
        public Point(int x, int y) { X = x; Y = y; }
        public int X, Y;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        // The drawable resource this stands for (0 for one made in code).
        public int ResourceId { get; internal set; }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        /// <summary>
        /// The resources are ignored here, unlike Android, which uses them to set the drawable's
        /// target density.
        /// </summary>
        public BitmapDrawable(Resources res, Bitmap bitmap) : this(bitmap) { }
        public Bitmap Bitmap { get; }
    }

}
