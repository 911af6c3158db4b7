/*
 * Tests the main window's star measurement and scope handling: reading on a synthetic image,
 * Search recentring the scope, mouse drag and wheel on the video panel, and a dark image turning
 * hot pixels into holes. The last test runs two Rigs in turn on one folder, so the second starts
 * with the dark file the first wrote.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace StarTrek.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void ReadingIsTheWeightedCentroidNearTheBrightestPoint()
        {
            // The same image is tested as bright-on-dark and inverted, and reading is told which
            // one by its second argument.
            foreach (bool dark in new[] { false, true })
            {
                using (var b = new Bitmap(80, 60, PixelFormat.Format24bppRgb))
                {
                    for (int y = 0; y < 60; y++)
                        for (int x = 0; x < 80; x++)
                        {
                            // The image is a Gaussian peak of 200 over a floor of 20, centred at
                            // (40.3, 25.7). For example, pixel (40, 26) has d2 0.18 and gets 20 +
                            // (int)(200*exp(-0.045)) = 211.
                            double d2 = (x - 40.3) * (x - 40.3) + (y - 25.7) * (y - 25.7);
                            int v = 20 + (int)(200 * Math.Exp(-d2 / 4));
                            if (x == 5 && y == 5) v = 150; // a fainter hot pixel elsewhere
                            if (dark) v = 255 - v;
                            b.SetPixel(x, y, Color.FromArgb(v, v, v));
                        }
                    // The centre must match the sub-pixel peak to one decimal, which needs a
                    // weighted position rather than the brightest pixel. The fainter pixel at (5,
                    // 5) must not pull it. dB must fall within 190 to 230.
                    position p = main.reading(b, dark);
                    Assert.Equal(40.3, p.p.x, 1);
                    Assert.Equal(25.7, p.p.y, 1);
                    Assert.InRange(p.dB, 190, 230);
                }
            }
        }

        [Fact]
        public void SearchCentresTheScopeOnTheStar()
        {
            using (var rig = new Rig())
            {
                // Moving the camera window 60 in X and -40 in Y leaves the star more than 50
                // pixels left of centre. Search must then bring it within 2 pixels on both axes.
                rig.UI(() => { rig.Form.Camera.X += 60; rig.Form.Camera.Y -= 40; rig.Form.scope_changed(); });
                Thread.Sleep(1500);
                Assert.True(rig.Offset().x < -50);
                rig.UI(() => rig.Form.Search.PerformClick());
                Thread.Sleep(1500);
                point o = rig.Offset();
                Assert.InRange(o.x, -2, 2);
                Assert.InRange(o.y, -2, 2);
            }
        }

        [Fact]
        public void DragMovesAndWheelResizesTheScope()
        {
            using (var rig = new Rig())
            {
                // A left drag from (100, 50) to (120, 80) moves the scope. A later move with no
                // button held must leave the scope at (240, 160).
                rig.Call("VideoPanel_MouseDown", rig.Form, new MouseEventArgs(MouseButtons.Left, 1, 100, 50, 0));
                rig.Call("VideoPanel_MouseMove", rig.Form, new MouseEventArgs(MouseButtons.Left, 0, 120, 80, 0));
                rig.Call("VideoPanel_MouseUp", rig.Form, new MouseEventArgs(MouseButtons.Left, 0, 120, 80, 0));
                rig.Call("VideoPanel_MouseMove", rig.Form, new MouseEventArgs(MouseButtons.None, 0, 10, 10, 0));
                Assert.Equal((240, 160), rig.UI(() => (rig.Form.Camera.X, rig.Form.Camera.Y)));
                // A wheel delta of -120 must make the scope 288x216, with scale 0.9.
                rig.Call("VideoPanel_MouseWheel", rig.Form, new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120));
                Assert.Equal((288, 216), rig.UI(() => (rig.Form.Camera.W, rig.Form.Camera.H)));
                Assert.Equal(0.9, rig.Form.scale, 3);
            }
        }

        [Fact]
        public void DarkImageGivesHolesAtTheNextStart()
        {
            string dir;
            using (var rig = new Rig())
            {
                dir = rig.Dir;
                var texts = Dialogs.Answer(() =>
                {
                    // The dark image handler runs inside Answer because it shows a box, which must
                    // be message sett 60.
                    rig.Call("darkImageMenu_Click", rig.Form, EventArgs.Empty);
                    Rig.Until(() => File.Exists(Path.Combine(dir, main.darkfile)), 5, "no dark image");
                    Thread.Sleep(500);
                });
                Assert.Equal(new[] { MSG.sett(60, rig.S) }, texts.ToArray());
            }
            using (var rig = new Rig(s => s.fillspots = true, dir))
            {
                // (0.44*640, 0.63*480) is (281, 302), a pixel that must be among the holes read
                // from the dark file at start.
                var hot = new Point((int)(0.44 * 640), (int)(0.63 * 480));
                Assert.Contains(hot, rig.Form.holes);
                Assert.Equal(new Size(640, 480), rig.Form.DarkImageSize);
                // The hot pixel sits in the scope at (hot - scope corner) / scale and now reads as black there.
                Bitmap guide = null;
                DirectShowCapture.CaptureCompletedEventHandler h = b => { if (guide == null) guide = new Bitmap(b); };
                rig.UI(() => rig.Form.Camera.CaptureCompleted += h);
                Rig.Until(() => guide != null, 5, "no frame");
                // The code takes the scope corner as (160, 120) at scale 1, so the pixel checked
                // is (121, 182), and its red must be below 60.
                Assert.True(guide.GetPixel(hot.X - 160, hot.Y - 120).R < 60);
            }
        }
    }
}
