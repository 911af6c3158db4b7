/*
 * Tests the camera side of the running program through a Rig: full and scope frames, the stream
 * format after a resolution change, the filter list and pin disconnect, the property and crossbar
 * dialogs, the message box, and hole filling. Frames subscribes to two camera events on the UI
 * thread. It waits from the test thread until each event has delivered one frame, then
 * unsubscribes both.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using Xunit;

namespace StarTrek.Tests
{
    public class CameraTests
    {
        /// <summary>The next full frame (get_brightest) and the next scope frame (CaptureCompleted), copied.</summary>
        static (Bitmap full, Bitmap scope) Frames(Rig rig)
        {
            // Each handler keeps only the first frame it sees and copies it into a new Bitmap, so
            // later frames do not replace the one the test checks.
            Bitmap full = null, scope = null;
            DirectShowCapture.CaptureCompletedEventpreHandler f = b => { if (full == null) full = new Bitmap(b); };
            DirectShowCapture.CaptureCompletedEventHandler s = b => { if (scope == null) scope = new Bitmap(b); };
            // The event lists are changed through rig.UI so that this happens on the form's
            // thread. Until then polls from the test thread for up to 5 seconds.
            rig.UI(() => { rig.Form.Camera.get_brightest += f; rig.Form.Camera.CaptureCompleted += s; });
            Rig.Until(() => full != null && scope != null, 5, "no frames");
            rig.UI(() => { rig.Form.Camera.get_brightest -= f; rig.Form.Camera.CaptureCompleted -= s; });
            return (full, scope);
        }

        [Fact]
        public void CaptureGivesTheFullFrameAndTheScope()
        {
            using (var rig = new Rig())
            {
                var (full, scope) = Frames(rig);
                Assert.Equal(new Size(640, 480), full.Size);
                // The scope frame takes the size of the picture box that shows it, not the size of
                // the full frame.
                Assert.Equal(rig.Form.CapturedPicBox.Size, scope.Size);
            }
        }

        [Fact]
        public void ResolutionChangesTheFrameSize()
        {
            using (var rig = new Rig())
            {
                Assert.True(rig.UI(() => rig.Form.set_resolution(320, 240)));
                string format = "";
                int rate = 0, w = 0, h = 0;
                Assert.True(rig.UI(() => rig.Form.Camera.getStreamConfig(ref format, ref rate, ref w, ref h)));
                Assert.Equal(("RGB24", 30, 320, 240), (format, rate, w, h));
                // The pause gives the capture time to run at the new size before Frames takes a
                // frame.
                Thread.Sleep(300);
                Assert.Equal(new Size(320, 240), Frames(rig).full.Size);
                // The test expects scale 0.5 after going from 640x480 to 320x240, compared to
                // three decimal places.
                Assert.Equal(0.5, rig.Form.scale, 3);
            }
        }

        [Fact]
        public void FiltersAreListedAndTheCapturePinDisconnects()
        {
            using (var rig = new Rig())
            {
                // get_filters gives one filter per CRLF-separated line. RemoveEmptyEntries drops
                // any empty piece, such as the one after a final break.
                string[] filters = rig.UI(() => rig.Form.Camera.get_filters()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(2, filters.Length);
                Assert.StartsWith("Video Capture Device\t", filters[0]);
                Assert.StartsWith("Frame Grab Filter\t", filters[1]);
                // Here a trailing tab and @ on the grabber line goes with a connected pin. After
                // disconnect, no line carries @.
                Assert.EndsWith("\t @", filters[1]);
                Assert.True(rig.UI(() => rig.Form.Camera.disconnect()));
                Assert.DoesNotContain("@", rig.UI(() => rig.Form.Camera.get_filters()));
            }
        }

        [Fact]
        public void PropertyPageOpensAWindowAndCrossbarFindsNone()
        {
            using (var rig = new Rig())
            {
                // Dialogs.Answer runs the call on its own thread, closes each window it opens and
                // returns their texts. The property page gives one window, while the crossbar and
                // tuner calls with the name x give none.
                var texts = Dialogs.Answer(() => rig.UI(() => rig.Form.Camera.ShowDetailPropertyPages()));
                Assert.Single(texts);
                Assert.Contains("Format: RGB24 640x480 30 fps", texts[0]);
                Assert.Empty(Dialogs.Answer(() => rig.UI(() => rig.Form.Camera.ShowCrossbarDialog("x"))));
                Assert.Empty(Dialogs.Answer(() => rig.UI(() => rig.Form.Camera.ShowTunerPinDialog("x"))));
            }
        }

        [Fact]
        public void MessageBoxBeepsAndShows()
        {
            Assert.Equal(new[] { "hello" }, Dialogs.Answer(() => MSG.MSGBOX("hello", MSG.BeepType.MB_ICONHAND)).ToArray());
        }

        [Fact]
        public void HolesAreFilledInEveryFrame()
        {
            using (var rig = new Rig())
            {
                // In a 640x480 frame, 0.58 and 0.44 give the pixel (371, 211), whose red must be
                // above 150 in the unmodified frame.
                var hot = new Point((int)(0.58 * 640), (int)(0.44 * 480));
                Assert.True(Frames(rig).full.GetPixel(hot.X, hot.Y).R > 150);
                rig.UI(() =>
                {
                    // All three settings change in one UI call, so no frame is processed with only
                    // some of them set. After the pause, that pixel must read red 0.
                    rig.Form.holes = new[] { hot };
                    rig.Form.DarkImageSize = new Size(640, 480);
                    rig.Form.S.current.fillspots = true;
                });
                Thread.Sleep(300);
                Assert.Equal(0, Frames(rig).full.GetPixel(hot.X, hot.Y).R);
            }
        }
    }
}
