/*
 * Tests automatic guiding after calibration. Each test first calls CalibrationTests.Calibrated,
 * which brings the Rig to guiding and returns a time used to filter the command log. The first
 * test checks that the star stays within 2.5 pixels of centre and that every timed pulse matches a
 * move in the control log. It also saves the error log. Other tests check that low contrast stops
 * all commands, that auto release starts and stops with guiding, and what the error log says when
 * there is nothing to save or no folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace StarTrek.Tests
{
    public class GuidingTests
    {
        [Fact]
        public void GuidingHoldsTheStarAndWritesTheLogs()
        {
            using (var rig = new Rig(s => s.LogFolder = "logs"))
            {
                DateTime start = CalibrationTests.Calibrated(rig);
                var offsets = new List<point>();
                // Of 40 half-second samples, the first 10 are skipped. Each later offset must lie
                // within a radius of 2.5 pixels of the centre.
                for (int i = 0; i < 40; i++)
                {
                    Thread.Sleep(500);
                    if (i >= 10) offsets.Add(rig.Offset());
                }
                Assert.All(offsets, o => Assert.InRange(Math.Sqrt(o.x * o.x + o.y * o.y), 0, 2.5));

                rig.UI(() => rig.Form.Lock_ON.PerformClick());
                Rig.Until(() => rig.Commands.Any(c => c.c == "ulk"), 10, "guiding did not stop");
                Thread.Sleep(500);
                // Exactly one csv in the logs folder must end with the text of message 98. Its
                // first line is the header, message 99.
                string[] log = File.ReadAllLines(Directory.GetFiles(Path.Combine(rig.Dir, "logs"), "*" + MSG.main(98, rig.S) + ".csv").Single());
                Assert.Equal(MSG.main(99, rig.S), log[0]);
                // Every timed pulse the controller got is a move of the control log: direction and units.
                var pulses = rig.Commands.Where(c => c.t >= start && c.c.Length == 3 && "wens".Contains(c.c[0]) && char.IsDigit(c.c[1])).Select(c => c.c).OrderBy(c => c);
                // letters maps the log's direction index to a command letter: 0 e, 1 w, 2 s, 3 n.
                // Each row holds two moves, direction and units in columns 5/10 and 12/17.
                // Zero-unit moves are dropped, and each other move becomes letter plus two-digit
                // units; for example, 1 and 7 give w07.
                var letters = "ewsn";
                var rows = log.Skip(1).Select(l => l.Split(',')).SelectMany(r => new[] { (r[5], r[10]), (r[12], r[17]) })
                    .Where(a => a.Item2 != "0").Select(a => letters[int.Parse(a.Item1)] + int.Parse(a.Item2).ToString("00")).OrderBy(c => c);
                // Both sides are sorted, so the pulses must match as a set with repeats, not in
                // order.
                Assert.Equal(pulses, rows);
                Assert.True(log.Length > 10);

                string dir = Path.Combine(rig.Dir, "errors");
                // save_errorlog must show one box, message 71, and write one file whose first two
                // lines are messages 105 and 106.
                Assert.Equal(new[] { MSG.main(71, rig.S) }, Dialogs.Answer(() => rig.UI(() => rig.Form.save_errorlog(dir))).ToArray());
                string[] errors = File.ReadAllLines(Directory.GetFiles(dir).Single());
                Assert.Equal(MSG.main(105, rig.S), errors[0]);
                Assert.Equal(MSG.main(106, rig.S), errors[1]);
                Assert.True(errors.Length > 10);
                // Every data row after the two headers ends with ,0,1 in this run.
                Assert.All(errors.Skip(2), e => Assert.EndsWith(",0,1", e));
            }
        }

        [Fact]
        public void ContrastBelowTheLockOnLevelCorrectsNothing()
        {
            using (var rig = new Rig())
            {
                CalibrationTests.Calibrated(rig);
                // Contrast_rate 5 must make Lock_ON show message 123. For the next 4 seconds no
                // command may be sent, and the star must drift more than 1.5 pixels.
                rig.UI(() => rig.Form.S.current.Contrast_rate = 5);
                Rig.Until(() => rig.UI(() => rig.Form.Lock_ON.Text) == MSG.main(123, rig.S), 5, "no LockON break");
                DateTime from = DateTime.Now;
                Thread.Sleep(4000);
                Assert.DoesNotContain(rig.Commands, c => c.t > from);
                Assert.True(rig.Offset().x > 1.5, "the star was not left to drift");
            }
        }

        [Fact]
        public void AutoReleaseStartsWithGuidingAndEndsWithIt()
        {
            // With autorelease and one enabled exposure of time 30 and count 1, reaching guiding
            // must start the sequence with ron. Stopping guiding must end it with rof and show one
            // box joining messages 93 and 96.
            using (var rig = new Rig(s => { s.autorelease = true; s.exprose[0] = new exposure { time = 30, count = 1, enabled = true }; }))
            {
                CalibrationTests.Calibrated(rig);
                Rig.Until(() => rig.Commands.Any(c => c.c == "ron"), 5, "the sequence did not start");
                var texts = Dialogs.Answer(() =>
                {
                    rig.UI(() => rig.Form.Lock_ON.PerformClick());
                    Rig.Until(() => rig.UI(() => rig.Form.release.BackColor) == System.Drawing.Color.DimGray, 10, "the sequence did not end");
                });
                Assert.Equal(new[] { MSG.main(93, rig.S) + MSG.main(96, rig.S) }, texts.ToArray());
                Assert.Equal(new[] { "ron", "rof" }, rig.Commands.Select(c => c.c).Where(c => c.StartsWith("r")).ToArray());
            }
        }

        [Fact]
        public void ErrorLogSaysWhenThereIsNothingOrNoFolder()
        {
            // A main built on a missing settings file, without a Rig: an empty error log gives
            // message 100. Once an entry exists, a folder path under a plain temp file cannot be
            // created and gives message 101.
            using (var m = new main(new Setting(Path.Combine(Path.GetTempPath(), "none.xml"))))
            {
                Assert.Equal(new[] { MSG.main(100, m.S) }, Dialogs.Answer(() => m.save_errorlog(Path.GetTempPath())).ToArray());
                m.ErrorLog.Add(new errorlog(1, new position(DateTime.Now, new point(1, 2), 50), 0));
                string file = Path.GetTempFileName();
                Assert.Equal(new[] { MSG.main(101, m.S) }, Dialogs.Answer(() => m.save_errorlog(Path.Combine(file, "x"))).ToArray());
            }
        }
    }
}
