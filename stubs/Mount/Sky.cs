// STAND-IN: the sky model shared by the two simulators. The controller stand-in (Mount.cs) moves the
// star as a mount's four directions, drift and DEC backlash would, and writes its position to the file
// named by STARTREK_SKY; the camera stand-in (stubs/DShow) reads it and draws the frame.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace DShow
{
    public class Sky
    {
        public const double GuideRate = 6.0;          // px/s at guide speed
        public const double HighSpeedFactor = 4.0;    // with aon
        public const double RaAngle = 20.0;           // degrees in the image; DEC at 90 degrees to it
        public const double DriftX = 0.6, DriftY = -0.4; // px/s
        public const double DecBacklash = 0.35;       // s of DEC running that moves nothing after a reversal
        const int Background = 18, Noise = 24, HotValue = 200;
        static readonly double[,] HotPixels = { { 0.31, 0.37 }, { 0.58, 0.44 }, { 0.44, 0.63 }, { 0.69, 0.61 }, { 0.12, 0.85 } };

        /// <summary>Star offset from the frame centre, in video pixels.</summary>
        public double X, Y;
        int decLast;
        double decSlack;
        byte[] noise, frame;
        readonly Random rnd = new Random();
        DateTime lastRead;

        public static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("STARTREK_SKY") ?? Path.Combine(Path.GetTempPath(), "startrek-sky"); }
        }

        /// <summary>
        /// Moves the star by dt seconds. ra and dec are -1, 0 or +1 (RA+ is west, DEC+ is north); several
        /// directions of one axis running at once cancel out as the caller sums them.
        /// </summary>
        public void Step(double dt, int ra, int dec, bool highSpeed)
        {
            double rate = GuideRate * (highSpeed ? HighSpeedFactor : 1);
            double a = RaAngle * Math.PI / 180;
            X += DriftX * dt + ra * rate * Math.Cos(a) * dt;
            Y += DriftY * dt + ra * rate * Math.Sin(a) * dt;
            if (dec == 0) return;
            if (dec != decLast)
            {
                decSlack = decLast == 0 ? 0 : DecBacklash;
                decLast = dec;
            }
            double run = dt;
            if (decSlack > 0)
            {
                double taken = Math.Min(decSlack, run);
                decSlack -= taken;
                run -= taken;
            }
            X += dec * rate * -Math.Sin(a) * run;
            Y += dec * rate * Math.Cos(a) * run;
        }

        public void Save()
        {
            File.WriteAllText(FilePath, X.ToString("R", CultureInfo.InvariantCulture) + " " + Y.ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>Reads the position the controller wrote, at most every 30 ms; keeps the last one when the file is missing or partly written.</summary>
        public void Load()
        {
            if ((DateTime.Now - lastRead).TotalMilliseconds < 30) return;
            lastRead = DateTime.Now;
            try
            {
                string[] xy = File.ReadAllText(FilePath).Split(' ');
                double x, y;
                if (xy.Length == 2 && double.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                    && double.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                {
                    X = x;
                    Y = y;
                }
            }
            catch (IOException) { }
        }

        /// <summary>Draws one RGB24 bottom-up frame: noisy dark background, fixed hot pixels and the star.</summary>
        public void Draw(IntPtr buffer, int w, int h)
        {
            Load();
            int size = w * h * 3;
            if (noise == null || noise.Length != size + 3 * 997)
            {
                noise = new byte[size + 3 * 997];
                for (int i = 0; i < noise.Length; i += 3)
                    noise[i] = noise[i + 1] = noise[i + 2] = (byte)(Background + rnd.Next(Noise));
                frame = new byte[size];
            }
            Buffer.BlockCopy(noise, 3 * rnd.Next(997), frame, 0, size);
            for (int i = 0; i < HotPixels.GetLength(0); i++)
                Put(frame, w, h, (int)(HotPixels[i, 0] * w), (int)(HotPixels[i, 1] * h), HotValue);
            double cx = w / 2.0 + X, cy = h / 2.0 + Y;
            for (int yy = (int)cy - 6; yy <= (int)cy + 6; yy++)
            {
                for (int xx = (int)cx - 6; xx <= (int)cx + 6; xx++)
                {
                    double d2 = (xx - cx) * (xx - cx) + (yy - cy) * (yy - cy);
                    Put(frame, w, h, xx, yy, (int)(420 * Math.Exp(-d2 / (2 * 1.6 * 1.6))));
                }
            }
            Marshal.Copy(frame, 0, buffer, size);
        }

        static void Put(byte[] frame, int w, int h, int x, int y, int value)
        {
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            int at = ((h - 1 - y) * w + x) * 3;
            byte v = (byte)Math.Min(255, Math.Max(value, frame[at]));
            frame[at] = frame[at + 1] = frame[at + 2] = v;
        }
    }
}
