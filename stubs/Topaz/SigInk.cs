// Stand-in for the signature pad's ink store (shared by the SigPlus stand-ins): the pen points and
// strokes of one signature, read from and written to a SigString, which is the hex form of the text
// "<points>\r\n" + "x y\r\n" per point + "<strokes>\r\n" + "<last point index>\r\n" per stroke.
// Encryption mode 1 (built-in key) and 2 (AutoKey data) XOR that text with a SHA-256 key stream, so
// the same key gives the points back and any other key gives none.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Topaz
{
    internal class SigInk
    {
        internal readonly List<Point> Points = new List<Point>();
        internal readonly List<int> StrokeEnds = new List<int>();
        internal short EncryptionMode;
        internal string AutoKey = string.Empty;
        private StringBuilder mAutoKeyData;

        internal void Clear()
        {
            Points.Clear();
            StrokeEnds.Clear();
        }

        internal void StartStroke(Point p)
        {
            Points.Add(p);
            StrokeEnds.Add(Points.Count - 1);
        }

        internal void AddPoint(Point p)
        {
            Points.Add(p);
            StrokeEnds[StrokeEnds.Count - 1] = Points.Count - 1;
        }

        internal void AutoKeyStart() => mAutoKeyData = new StringBuilder();
        internal void AddAutoKeyData(string data) => mAutoKeyData.Append(data);
        internal void AutoKeyFinish() => AutoKey = mAutoKeyData.ToString();

        private byte[] Crypt(byte[] data)
        {
            if (EncryptionMode == 0)
                return data;
            string key = EncryptionMode == 2 ? AutoKey : "SigPlus";
            var output = new byte[data.Length];
            using (var sha = SHA256.Create())
            {
                for (int block = 0; block * 32 < data.Length; block++)
                {
                    byte[] stream = sha.ComputeHash(Encoding.UTF8.GetBytes(key + "/" + block));
                    for (int i = block * 32; i < Math.Min(data.Length, block * 32 + 32); i++)
                        output[i] = (byte)(data[i] ^ stream[i - block * 32]);
                }
            }
            return output;
        }

        internal string SigString
        {
            get
            {
                var text = new StringBuilder().Append(Points.Count).Append("\r\n");
                foreach (Point p in Points)
                    text.Append(p.X).Append(' ').Append(p.Y).Append("\r\n");
                text.Append(StrokeEnds.Count).Append("\r\n");
                foreach (int end in StrokeEnds)
                    text.Append(end).Append("\r\n");
                return string.Concat(Crypt(Encoding.ASCII.GetBytes(text.ToString())).Select(b => b.ToString("X2")));
            }
            set
            {
                Clear();
                try
                {
                    byte[] bytes = Enumerable.Range(0, (value ?? string.Empty).Length / 2).Select(i => Convert.ToByte(value.Substring(i * 2, 2), 16)).ToArray();
                    string[] lines = Encoding.ASCII.GetString(Crypt(bytes)).TrimEnd('\0').Split(new[] { "\r\n" }, StringSplitOptions.None);
                    int count = int.Parse(lines[0]);
                    var points = lines.Skip(1).Take(count).Select(l => l.Split(' ')).Select(xy => new Point(int.Parse(xy[0]), int.Parse(xy[1]))).ToList();
                    var ends = lines.Skip(2 + count).Take(int.Parse(lines[1 + count])).Select(int.Parse).ToList();
                    if (points.Count != count || ends.Any(e => e < 0 || e >= count))
                        return;
                    Points.AddRange(points);
                    StrokeEnds.AddRange(ends);
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is IndexOutOfRangeException || ex is ArgumentException)
                {
                    Clear();
                }
            }
        }

        /// <summary>Draws the strokes black on white into width x height; with justify they fill the image less the margins.</summary>
        internal Bitmap Render(int width, int height, int penWidth, bool justify, int marginX, int marginY)
        {
            var bitmap = new Bitmap(Math.Max(1, width), Math.Max(1, height), PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(bitmap))
            using (var pen = new Pen(Color.Black, Math.Max(1, penWidth)) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
            {
                g.Clear(Color.White);
                if (Points.Count == 0)
                    return bitmap;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                if (justify)
                {
                    Rectangle bounds = Rectangle.FromLTRB(Points.Min(p => p.X), Points.Min(p => p.Y), Points.Max(p => p.X) + 1, Points.Max(p => p.Y) + 1);
                    float scale = Math.Min((width - 2f * marginX - penWidth) / bounds.Width, (height - 2f * marginY - penWidth) / bounds.Height);
                    g.TranslateTransform((width - bounds.Width * scale) / 2, (height - bounds.Height * scale) / 2);
                    g.ScaleTransform(scale, scale);
                    g.TranslateTransform(-bounds.X, -bounds.Y);
                    pen.Width = penWidth / scale;
                }
                int start = 0;
                foreach (int end in StrokeEnds)
                {
                    Point[] stroke = Points.Skip(start).Take(end - start + 1).ToArray();
                    if (stroke.Length == 1)
                        g.DrawLine(pen, stroke[0], new PointF(stroke[0].X + 0.5f, stroke[0].Y));
                    else if (stroke.Length > 1)
                        g.DrawLines(pen, stroke);
                    start = end + 1;
                }
            }
            return bitmap;
        }

        internal byte[] RenderBmp(int width, int height, int penWidth, bool justify, int marginX, int marginY)
        {
            using (Bitmap bitmap = Render(width, height, penWidth, justify, marginX, marginY))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Bmp);
                return stream.ToArray();
            }
        }
    }
}
