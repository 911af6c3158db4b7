/*
 * Tests the serial command path between the main window and the Mount program on the far end of
 * the pty. The Rig records every command that program logs, so the tests can check exact command
 * strings. These come from held and clicked buttons and from timed sends. The tests also cover the
 * box shown when nothing answers, and how responsed takes replies out of what arrived.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace StarTrek.Tests
{
    public class ControllerTests
    {
        [Fact]
        public void HoldingADirectionButtonRunsIt()
        {
            using (var rig = new Rig())
            {
                // The command monitor is opened first so that each send is listed in the CMDMON
                // list box checked at the end.
                rig.Call("commandMonitorMenu_Click", rig.Form, EventArgs.Empty);
                point before = rig.Offset();
                // The mouse handlers are called by reflection on the UI thread. Holding West for 2
                // seconds must send won on press and wof on release.
                rig.Call("move_MouseDown", rig.Form.West, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                Rig.Until(() => rig.UI(() => rig.Form.West.BackColor) == System.Drawing.Color.DarkRed, 3, "button not DarkRed");
                Thread.Sleep(2000);
                rig.Call("move_MouseUp", rig.Form.West, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                Rig.Until(() => rig.UI(() => rig.Form.West.BackColor) == System.Drawing.Color.DimGray, 3, "button not DimGray");
                // After release, a 1.2 second wait lets the star settle. Over the next second it
                // must move less than 1.5 pixels, while the 2 second hold moved it more than 8.
                Thread.Sleep(1200);
                point after = rig.Offset();
                Thread.Sleep(1000);
                Assert.True(after.x - before.x > 8, "the star did not move west");
                Assert.True(rig.Offset().x - after.x < 1.5, "the star did not stop");
                Assert.Equal(new[] { "won", "wof" }, rig.Commands.Select(c => c.c).Where(c => c.StartsWith("w")).ToArray());
                // ACC toggles: the first click must turn it DarkRed and send aon, the second
                // DimGray and send aof.
                rig.UI(() => rig.Form.ACC.PerformClick());
                Rig.Until(() => rig.UI(() => rig.Form.ACC.BackColor) == System.Drawing.Color.DarkRed, 3, "ACC not on");
                rig.UI(() => rig.Form.ACC.PerformClick());
                Rig.Until(() => rig.UI(() => rig.Form.ACC.BackColor) == System.Drawing.Color.DimGray, 3, "ACC not off");
                Assert.Equal(new[] { "aon", "aof" }, rig.Commands.Select(c => c.c).Where(c => c.StartsWith("a")).ToArray());
                var lines = rig.UI(() => ((ListBox)rig.Form.CMDMON.Controls[0]).Items.Cast<string>().ToList());
                // The press and the release each log one monitor line, ending in the amount passed
                // to send (100 and -1) and the result True.
                Assert.Contains(lines, l => l.EndsWith(" West(100) True"));
                Assert.Contains(lines, l => l.EndsWith(" West(-1) True"));
            }
        }

        [Fact]
        public void TimedSendReturnsAfterTheEndReply()
        {
            using (var rig = new Rig())
            {
                var clock = Stopwatch.StartNew();
                // send with 40 units blocks until the end reply, which must come between 0.4 and
                // 1.5 seconds later. The command goes out as e40.
                Assert.True(rig.Form.controlor.send(rig.Form.East, 40));
                Assert.InRange(clock.ElapsedMilliseconds, 400, 1500);
                Assert.Contains(rig.Commands, c => c.c == "e40");
            }
        }

        [Fact]
        public void StoppedControllerGivesTheNoResponseBox()
        {
            using (var rig = new Rig())
            {
                // With Mount killed nothing answers, so send returns false and shows one box:
                // message ctrl 2 followed by the command in parentheses.
                rig.StopController();
                bool ret = true;
                var texts = Dialogs.Answer(() => ret = rig.Form.controlor.send("VERSION", 0));
                Assert.False(ret);
                Assert.Equal(new[] { MSG.ctrl(2, rig.S) + "(VERSION)" }, texts.ToArray());
            }
        }

        [Fact]
        public void ResponsedTakesOnlyTheBytesItWasGiven()
        {
            using (var rig = new Rig())
            {
                // Mount is killed but socat keeps running, so the test itself can write replies
                // into ttyB.
                rig.StopController();
                using (var far = new FileStream(Path.Combine(rig.Dir, "ttyB"), FileMode.Open, FileAccess.Write))
                {
                    // Two replies arrive in one write, abc before won.
                    byte[] b = Encoding.ASCII.GetBytes("abc\rwon\r");
                    far.Write(b, 0, b.Length);
                }
                byte[] won = Encoding.ASCII.GetBytes("won\r"), abc = Encoding.ASCII.GetBytes("abc\r");
                // responsed finds won even though abc came first and removes only those bytes,
                // leaving abc for its own call. Each reply matches once and then no longer.
                Rig.Until(() => rig.Form.responsed(won), 3, "won\\r never arrived");
                Assert.False(rig.Form.responsed(won));
                Assert.True(rig.Form.responsed(abc));
                Assert.False(rig.Form.responsed(abc));
            }
        }
    }
}
