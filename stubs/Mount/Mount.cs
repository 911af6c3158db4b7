// STAND-IN for the mount controller on the serial line: a console program on the far end of a pty
// pair. It speaks the controller's protocol (ASCII lines ending in \r, echoed; "ini" answered "iok";
// wNN/eNN/nNN/sNN run NN x 10 ms and then report "Xen") and moves the simulated star of Sky.cs.
// Usage: mono Mount.exe PTY   (prints every command it gets with its time)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace DShow
{
    static class Mount
    {
        const string Directions = "wens";
        static readonly object gate = new object();
        static readonly double[] runUntil = { -1, -1, -1, -1 }; // seconds on the clock; -1 stopped
        static bool highSpeed;
        static FileStream output;
        static readonly Stopwatch clock = Stopwatch.StartNew();

        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Mount.exe PTY");
                return 2;
            }
            var input = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            output = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            new Thread(() => Read(input)) { IsBackground = true }.Start();
            var sky = new Sky();
            sky.Save();
            double last = 0;
            while (true)
            {
                Thread.Sleep(10);
                double now = clock.Elapsed.TotalSeconds;
                var ended = new List<char>();
                int ra, dec;
                bool fast;
                lock (gate)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        if (runUntil[i] >= 0 && now >= runUntil[i])
                        {
                            runUntil[i] = -1;
                            ended.Add(Directions[i]);
                        }
                    }
                    ra = Running(0) - Running(1);
                    dec = Running(2) - Running(3);
                    fast = highSpeed;
                }
                sky.Step(now - last, ra, dec, fast);
                last = now;
                sky.Save();
                foreach (char d in ended) Reply(d + "en");
            }
        }

        static int Running(int i)
        {
            return runUntil[i] >= 0 ? 1 : 0;
        }

        static void Read(FileStream input)
        {
            var line = new StringBuilder();
            int b;
            while ((b = input.ReadByte()) >= 0)
            {
                if (b == '\r')
                {
                    Command(line.ToString());
                    line.Clear();
                }
                else if (b != '\n')
                {
                    line.Append((char)b);
                }
            }
        }

        static void Command(string c)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + c);
            double now = clock.Elapsed.TotalSeconds;
            int d = c.Length == 3 ? Directions.IndexOf(c[0]) : -1;
            int units;
            lock (gate)
            {
                if (c == "ini")
                {
                    for (int i = 0; i < 4; i++) runUntil[i] = -1;
                    highSpeed = false;
                    Reply("iok");
                    return;
                }
                if (c == "aon" || c == "aof") highSpeed = c == "aon";
                else if (d >= 0 && c.EndsWith("on")) runUntil[d] = double.MaxValue;
                else if (d >= 0 && c.EndsWith("of")) runUntil[d] = -1;
                else if (d >= 0 && int.TryParse(c.Substring(1), out units) && units >= 1 && units <= 99)
                    runUntil[d] = now + units * 0.010;
            }
            Reply(c);
        }

        static void Reply(string text)
        {
            byte[] b = Encoding.ASCII.GetBytes(text + "\r");
            lock (output)
            {
                output.Write(b, 0, b.Length);
                output.Flush();
            }
        }
    }
}
