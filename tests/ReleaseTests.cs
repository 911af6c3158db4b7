/*
 * Tests the release sequence and its settings dialog. Plan sets two enabled exposures with one
 * loop and a 1 second interval and delay: one of 1 second shot twice, one of 2 seconds shot once.
 * The first test runs the plan and checks command timing, the release log and the error log. The
 * second checks that ReleaseSetting refuses changes while a sequence runs and saves them once it
 * has stopped. The third checks that shrink makes the dialog smaller.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace StarTrek.Tests
{
    public class ReleaseTests
    {
        static void Plan(settings s)
        {
            s.exprose[0] = new exposure { time = 1, count = 2, enabled = true };
            s.exprose[1] = new exposure { time = 2, count = 1, enabled = true };
            s.IntervalTime = 1;
            s.DelayTime = 1;
            s.loopcount = 1;
            s.LogFolder = "logs";
        }

        [Fact]
        public void ReleasePlanRunsOnTime()
        {
            using (var rig = new Rig(Plan))
            {
                DateTime start = DateTime.Now;
                rig.UI(() => rig.Form.release.PerformClick());
                Assert.Equal(Color.DarkRed, rig.UI(() => rig.Form.release.BackColor));
                Rig.Until(() => rig.UI(() => rig.Form.release.BackColor) == Color.DimGray, 15, "the sequence did not end");
                var shots = rig.Commands.Where(c => c.c == "ron" || c.c == "rof").ToList();
                Assert.Equal(new[] { "ron", "rof", "ron", "rof", "ron", "rof" }, shots.Select(c => c.c).ToArray());
                // Expected times: the delay puts the first ron at 1 and the 1 s exposure ends at
                // 2. After 1 s interval the second shot runs from 3 to 4, and the third from 5
                // until the 2 s exposure ends at 7. Each time may be 0.1 early or 0.5 late.
                double[] at = { 1, 2, 3, 4, 5, 7 };
                for (int i = 0; i < at.Length; i++) Assert.InRange((shots[i].t - start).TotalSeconds, at[i] - 0.1, at[i] + 0.5);
                string[] log = File.ReadAllLines(Path.Combine(rig.Dir, "logs", main.releaselogfile));
                Assert.Equal(MSG.main(122, rig.S), log[0]);
                // The release log has a header (message rels 122) and one row per shot. The first
                // three columns go 1,1,1 then 1,1,2 then 1,2,1. Column 5 rounds to the exposure
                // lengths 1, 1 and 2.
                Assert.Equal(new[] { "1,1,1", "1,1,2", "1,2,1" }, log.Skip(1).Select(l => string.Join(",", l.Split(',').Take(3))).ToArray());
                Assert.Equal(new[] { 1.0, 1.0, 2.0 }, log.Skip(1).Select(l => Math.Round(double.Parse(l.Split(',')[5]))).ToArray());
                // The six error-log entries alternate status 2 and 3, two per shot.
                Assert.Equal(new[] { 2, 3, 2, 3, 2, 3 }, rig.Form.ErrorLog.Select(e => e.status).ToArray());
            }
        }

        /// <summary>
        /// Control and Click reach the dialog's non-public fields and _Click handlers by
        /// reflection, with the dialog as sender.
        /// </summary>
        static T Control<T>(ReleaseSetting d, string name)
        {
            return (T)typeof(ReleaseSetting).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(d);
        }

        static void Click(ReleaseSetting d, string button)
        {
            typeof(ReleaseSetting).GetMethod(button + "_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(d, new object[] { d, EventArgs.Empty });
        }

        [Fact]
        public void PlanDialogRefusesWhileReleasingAndKeepsTheChangeAfterwards()
        {
            using (var rig = new Rig(s => { Plan(s); s.exprose[0].time = 30; }))
            {
                rig.UI(() => rig.Form.release.PerformClick());
                // The dialog opened during the sequence gives one box, answered Cancel, that
                // starts with message rels 0 and contains rels 17.
                var texts = Dialogs.Answer(() => rig.Call("cameraSettingMenu_Click", rig.Form, EventArgs.Empty), DialogResult.Cancel);
                Assert.StartsWith(MSG.rels(0, rig.S), texts.Single());
                Assert.Contains(MSG.rels(17, rig.S), texts.Single());
                rig.UI(() =>
                {
                    // A dialog built by hand while the sequence runs must refuse button1: the
                    // warning label shows rels 17 and the dialog stays open. button2 then closes
                    // it, and the count stays 2.
                    using (var d = new ReleaseSetting(rig.Form))
                    {
                        d.Show();
                        Control<NumericUpDown>(d, "rel_count1").Value = 7;
                        Click(d, "button1");
                        Assert.Equal(MSG.rels(17, rig.S), Control<Label>(d, "warning").Text);
                        Assert.False(d.IsDisposed);
                        Click(d, "button2");
                    }
                });
                Assert.Equal(2, rig.S.current.exprose[0].count);
                Rig.Until(() => rig.Commands.Any(c => c.c == "ron"), 5, "no shot");
                rig.UI(() => rig.Form.release.PerformClick());
                Rig.Until(() => rig.UI(() => rig.Form.release.BackColor) == Color.DimGray, 5, "the sequence did not stop");
                Assert.Contains(rig.Commands, c => c.c == "rof");
                // After the sequence stops, button1 must accept the changes and dispose the
                // dialog. The delay_time2 box sets IntervalTime.
                rig.UI(() =>
                {
                    var d = new ReleaseSetting(rig.Form);
                    d.Show();
                    Control<NumericUpDown>(d, "rel_count1").Value = 7;
                    Control<NumericUpDown>(d, "delay_time2").Value = 4;
                    Click(d, "button1");
                    Assert.True(d.IsDisposed);
                });
                // Closing the Rig writes the settings file, which must hold count 7, interval 4
                // and the untouched time 30.
                rig.Close();
                var saved = new Setting(Path.Combine(rig.Dir, main.settingfile)).current;
                Assert.Equal((7, 4, 30), (saved.exprose[0].count, saved.IntervalTime, saved.exprose[0].time));
            }
        }

        [Fact]
        public void ShrinkMakesTheDialogSmaller()
        {
            using (var m = new main(new Setting(Path.Combine(Path.GetTempPath(), "none.xml"))))
            using (var d = new ReleaseSetting(m))
            {
                // shrink is set after d was built, so only small is affected: four fifths of d's
                // width within one pixel, and a smaller font.
                m.S.current.shrink = true;
                using (var small = new ReleaseSetting(m))
                {
                    Assert.Equal(d.ClientSize.Width * 4 / 5, small.ClientSize.Width, 1.0);
                    Assert.True(small.Font.Size < d.Font.Size);
                }
            }
        }
    }
}
