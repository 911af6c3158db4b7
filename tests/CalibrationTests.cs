/*
 * Tests the calibration and guiding of the main form against the simulated camera and mount. Each
 * test builds a Rig and works the form's buttons inside rig.UI. Dialogs.Answer answers the message
 * boxes and returns their texts, and rig.Commands holds every controller command with its time.
 * The expected speeds and backlash come from the Sky model's constants, converted to px/ms and ms.
 * The last two tests feed synthetic points straight into a Lean, with no rig, to check its analyze
 * and freerun.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace StarTrek.Tests
{
    public class CalibrationTests
    {
        /// <summary>
        /// A is the RA direction in radians. V is the guide rate moved from px/s to px/ms, so 6
        /// px/s gives 0.006.
        /// </summary>
        static readonly double A = DShow.Sky.RaAngle * Math.PI / 180, V = DShow.Sky.GuideRate / 1000;

        /// <summary>The sky model's speeds (px/ms) of East (RA-), West (RA+), South (DEC-), North (DEC+).</summary>
        static readonly double[,] Model = {
            { -V * Math.Cos(A), -V * Math.Sin(A) }, { V * Math.Cos(A), V * Math.Sin(A) },
            { V * Math.Sin(A), -V * Math.Cos(A) }, { -V * Math.Sin(A), V * Math.Cos(A) } };

        /// <summary>Puts the sky model's calibration into LEAN (backlash ms for every direction).</summary>
        static void ModelLeans(main m, double backlash)
        {
            // Only DEC (indices 2 and 3) gets the model's backlash, 0.35 s giving 350 ms, because
            // Sky applies backlash to DEC alone; RA takes the argument.
            for (int i = 0; i < 4; i++)
            {
                m.LEAN[i].B.Xspeed = Model[i, 0];
                m.LEAN[i].B.Yspeed = Model[i, 1];
                m.LEAN[i].B.backlash = i >= 2 ? DShow.Sky.DecBacklash * 1000 : backlash;
            }
            // Free run is the model's drift in px/ms, for example 0.6 px/s giving 0.0006, and it
            // is the same on every Lean.
            foreach (Lean l in m.LEAN)
            {
                l.B.Xfreerun = DShow.Sky.DriftX / 1000;
                l.B.Yfreerun = DShow.Sky.DriftY / 1000;
            }
        }

        static bool Guiding(Rig rig)
        {
            return rig.UI(() => rig.Form.Lock_ON.BackColor) == System.Drawing.Color.DarkRed;
        }

        /// <summary>Centres the scope, saves the model's calibration and runs calibration from it; returns once guiding.</summary>
        internal static DateTime Calibrated(Rig rig)
        {
            rig.UI(() => rig.Form.Search.PerformClick());
            Thread.Sleep(1500);
            rig.UI(() => { ModelLeans(rig.Form, 0); rig.Form.save_lean(); });
            DateTime start = DateTime.Now;
            // The first dialog is answered Yes and must offer the saved calibration (messages 125
            // and 124); the second is answered OK and must be message 86.
            var texts = Dialogs.Answer(() =>
            {
                rig.UI(() => rig.Form.Leanning.PerformClick());
                Rig.Until(() => Guiding(rig), 60, "guiding did not start");
            }, DialogResult.Yes, DialogResult.OK);
            Assert.Equal(2, texts.Count);
            Assert.Contains(MSG.main(125, rig.S), texts[0]);
            Assert.Contains(MSG.main(124, rig.S), texts[0]);
            Assert.Equal(MSG.main(86, rig.S), texts[1]);
            return start;
        }

        [Fact]
        public void CalibrationLearnsTheSkyAndStartsGuiding()
        {
            using (var rig = new Rig())
            {
                rig.UI(() => rig.Form.Search.PerformClick());
                Thread.Sleep(1500);
                var texts = Dialogs.Answer(() =>
                {
                    rig.UI(() => rig.Form.Leanning.PerformClick());
                    Rig.Until(() => Guiding(rig), 120, "guiding did not start");
                }, 150);
                Assert.Equal(new[] { MSG.main(86, rig.S) }, texts.ToArray());
                Assert.True(rig.Form.leaned);
                // The tolerance is 5% of V on each component, which is ±0.0003 px/ms.
                for (int i = 0; i < 4; i++)
                {
                    Assert.InRange(rig.Form.LEAN[i].B.Xspeed, Model[i, 0] - 0.05 * V, Model[i, 0] + 0.05 * V);
                    Assert.InRange(rig.Form.LEAN[i].B.Yspeed, Model[i, 1] - 0.05 * V, Model[i, 1] + 0.05 * V);
                }
                // North should learn about the model's 350 ms of DEC backlash, while West, which
                // has none in the model, should stay under 100 ms.
                Assert.InRange(rig.Form.LEAN[3].B.backlash, 250, 450);
                Assert.InRange(rig.Form.LEAN[1].B.backlash, 0, 100);
                Assert.Equal(MSG.ctrl(9, rig.S), rig.UI(() => rig.Form.West.Text));
                Assert.Equal(MSG.ctrl(12, rig.S), rig.UI(() => rig.Form.South.Text));
                // Once guiding, the star must lie within 4 px of the target, counted as |x| + |y|.
                point o = rig.Offset();
                Assert.InRange(Math.Abs(o.x) + Math.Abs(o.y), 0, 4);
                Assert.True(File.Exists(Path.Combine(rig.Dir, main.calibrationfile)));
                // Timed moves (a digit as the second character) and ini are filtered out, so the
                // first nine distinct commands must be lck followed by each direction switched on
                // and off in the order E, W, S, N.
                Assert.Equal(new[] { "lck", "eon", "eof", "won", "wof", "son", "sof", "non", "nof" },
                    rig.Commands.Select(c => c.c).Where(c => c.Length == 3 && !char.IsDigit(c[1]) && c != "ini").Distinct().Take(9).ToArray());
            }
        }

        [Fact]
        public void SavedCalibrationIsOfferedAndRunsWithoutLearning()
        {
            using (var rig = new Rig())
            {
                DateTime start = Calibrated(rig);
                Assert.True(rig.Form.leaned);
                // No direction may be run continuously after start, so the saved calibration was
                // used without any learning. aon passes this check because 'a' is not in "wens".
                Assert.DoesNotContain(rig.Commands, c => c.t >= start && c.c.EndsWith("on") && "wens".Contains(c.c[0]));
                Assert.Contains(rig.Commands, c => c.t >= start && c.c == "lck");
            }
        }

        [Fact]
        public void StarAtTheEdgeEndsCalibrationAndClearsIt()
        {
            using (var rig = new Rig())
            {
                rig.UI(() => rig.Form.Search.PerformClick());
                Thread.Sleep(1500);
                // Moving the Camera's X by half its width less 4 px is meant to leave the star at
                // the edge before calibration starts.
                rig.UI(() => { rig.Form.Camera.X += rig.Form.Camera.W / 2 - 4; rig.Form.scope_changed(); });
                Thread.Sleep(1500);
                var texts = Dialogs.Answer(() =>
                {
                    rig.UI(() => rig.Form.Leanning.PerformClick());
                    Rig.Until(() => rig.UI(() => rig.Form.Leanning.Text) == MSG.main(7, rig.S), 30, "calibration did not end");
                });
                // Ending at the edge must clear the state: leaned is false, lean is back to 5, and
                // LEAN[4] holds no points.
                Assert.Equal(new[] { MSG.main(86, rig.S), MSG.ctrl(4, rig.S) }, texts.ToArray());
                Assert.False(rig.Form.leaned);
                Assert.Equal(5, rig.Form.lean);
                Assert.Equal(0, rig.Form.LEAN[4].B.P.count);
            }
        }

        [Fact]
        public void PressingCalibrationAgainStopsAndClearsIt()
        {
            using (var rig = new Rig())
            {
                Dialogs.Answer(() => rig.UI(() => rig.Form.Leanning.PerformClick()));
                Rig.Until(() => rig.Commands.Any(c => c.c == "eon"), 20, "calibration did not run East");
                rig.UI(() => rig.Form.Leanning.PerformClick());
                Assert.Equal(MSG.main(7, rig.S), rig.UI(() => rig.Form.Leanning.Text));
                Assert.Equal(5, rig.Form.lean);
                Rig.Until(() => rig.Commands.Any(c => c.c == "eof"), 3, "East was not stopped");
                // The 3 s wait shows that calibration did not go on to the West step after it was
                // stopped.
                Thread.Sleep(3000);
                Assert.DoesNotContain(rig.Commands, c => c.c == "won");
            }
        }

        [Fact]
        public void BacklashTimeIsAddedToTheTimedMove()
        {
            using (var rig = new Rig(s => s.LogFolder = "logs"))
            {
                rig.UI(() =>
                {
                    ModelLeans(rig.Form, 200);
                    // The private adjust is called by reflection once the model calibration is
                    // set, with 200 ms of backlash on RA.
                    typeof(Controlor).GetMethod("adjust", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(rig.Form.controlor, null);
                    foreach (Lean l in rig.Form.LEAN) l.B.backlashEnd = true;
                    rig.Form.leaned = true;
                });
                point c = rig.Form.CenterPoint;
                Assert.True(rig.Form.controlor.moveTOpoint(c, new point(c.x - 5, c.y)));
                controllog log = rig.Form.Control.Single();
                Assert.Equal(1, log.Xaxis.direction);
                // The command time is the move time plus the 200 ms of RA backlash, in control
                // units and truncated. For a 300 ms move and a 10 ms unit this gives 50.
                Assert.Equal((int)((log.Xaxis.time + 200) / rig.Form.minimumcontrolunit), log.Xaxis.commandtime);
                // 5 px to the right splits into RA (5 cos²A) and DEC (-5 sinA cosA); each axis is net of
                // its own drift over the longer backlash (DEC's).
                double an = DShow.Sky.DecBacklash * 1000;
                Assert.Equal(5 * Math.Cos(A) * Math.Cos(A) - DShow.Sky.DriftX / 1000 * an, log.Xaxis.distance, 6);
                Assert.Equal(-5 * Math.Sin(A) * Math.Cos(A) - DShow.Sky.DriftY / 1000 * an, log.Yaxis.distance, 6);
                // The sent command is "w" and the command time in two digits, so 7 gives "w07".
                Assert.Contains(rig.Commands, cmd => cmd.c == "w" + log.Xaxis.commandtime.ToString("00"));
            }
        }

        /// <summary>Points of a run that starts to move after backlash ms at speed (px/ms) along +y.</summary>
        static void Run(Lean l, double backlash, double speed, int n, double dB = 100)
        {
            // One point every 100 ms. y stays at 100 until backlash ms, then grows by speed per
            // ms; with backlash 350 and speed 0.006, y is 100.9 at t = 500. Only the last point
            // carries dB.
            DateTime t0 = DateTime.Now;
            for (int i = 0; i < n; i++)
            {
                double t = i * 100.0;
                l.B.P.add(new position(t0.AddMilliseconds(t), new point(100, 100 + speed * Math.Max(0, t - backlash)), i == n - 1 ? dB : 100));
            }
        }

        [Fact]
        public void AnalyzeFindsSpeedAndBacklashOrSaysWhyNot()
        {
            using (var m = new main(new Setting(Path.Combine(Path.GetTempPath(), "none.xml"))))
            {
                var l = new Lean(m, 3);
                l.B.Yfreerun = 0.0004;
                Run(l, 350, 0.006, 30);
                Assert.True(l.analyze());
                // 0.0056 is the run's 0.006 less the 0.0004 free run, so analyze reports speed net
                // of drift.
                Assert.Equal(0.0056, l.B.Yspeed, 4);
                Assert.Equal(0, l.B.Xspeed, 6);
                Assert.InRange(l.B.backlash, 300, 400);

                // Each case is paired with the lean message it must raise: no points gives 25,
                // only three points gives 27, no movement gives 26, and a last point with 20
                // instead of 100 gives 24.
                var cases = new (Action<Lean> points, int msg)[]
                {
                    (x => { }, 25),
                    (x => Run(x, 0, 0.006, 3), 27),
                    (x => Run(x, 0, 0, 30), 26),
                    (x => Run(x, 0, 0.006, 30, 20), 24),
                };
                foreach (var c in cases)
                {
                    var bad = new Lean(m, 3);
                    c.points(bad);
                    bool ret = true;
                    // Each case must show exactly its one message, and analyze must return false.
                    Assert.Equal(new[] { MSG.lean(c.msg, m.S) }, Dialogs.Answer(() => ret = bad.analyze()).ToArray());
                    Assert.False(ret);
                }
            }
        }

        [Fact]
        public void FreeRunIsTheDrift()
        {
            using (var m = new main(new Setting(Path.Combine(Path.GetTempPath(), "none.xml"))))
            {
                var l = new Lean(m, 4);
                DateTime t0 = DateTime.Now;
                // Fifteen points 100 ms apart drift 0.0006 px/ms in x and -0.0004 px/ms in y, and
                // freerun must return exactly those slopes.
                for (int i = 0; i < 15; i++) l.B.P.add(new position(t0.AddMilliseconds(i * 100), new point(50 + 0.0006 * i * 100, 80 - 0.0004 * i * 100), 100));
                Assert.True(l.freerun());
                Assert.Equal(0.0006, l.B.Xfreerun, 6);
                Assert.Equal(-0.0004, l.B.Yfreerun, 6);
            }
        }
    }
}
