/*
 * Main window and the worker threads of a camera-based guiding program. The constructor wires up
 * the settings, five Lean objects and the display. Load opens the serial port and then starts
 * capture. A receive thread fills a shared Answer buffer that responsed searches and consumes.
 * Each guide frame goes through reading, which finds a brightness-weighted centroid, and is then
 * added to P and, during calibration, to the active LEAN entry. Guiding, calibration and the
 * release sequence each run on their own background thread, are stopped through volatile flags,
 * and reach the controller through controlor. Closing the form clears the flags, waits for the
 * threads, closes the port and saves the settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace StarTrek
{
    /// <summary>
    /// メイン画面: VIDEO monitor with the scope, GUIDE monitor, calibration, auto guide, manual moves and release.
    /// </summary>
    public partial class main : System.Windows.Forms.Form
    {
        internal const string settingfile = "StarTrek.xml";
        /// <summary>
        /// These file names are relative, so they resolve against the working directory. The
        /// settings file alone is combined with the current directory in Main.
        /// </summary>
        internal const string calibrationfile = "calibration.xml";
        internal const string darkfile = "dark.bmp";
        internal const string releaselogfile = "release log.csv";
        /// <summary>
        /// The centroid window is 2 × 5 + 1 = 11 pixels on a side, centred on the brightest pixel
        /// and clipped at the frame edges.
        /// </summary>
        private const int star_radius = 5;       // 重心を求める範囲 (pixel)
        /// <summary>
        /// short_shot holds the shutter ON for this long before sending OFF.
        /// </summary>
        private const int short_release = 200;    // ミラーアップ・Timeモード用の短いレリーズ (msec)

        public Setting S;
        public metcalfe mtcf = new metcalfe();

        // シリアル通信
        public SerialPort COMport;
        public bool ret_openCOM;
        public bool portbusy;
        public ASCIIEncoding asciiEncoding = new ASCIIEncoding();
        public int minimumcontrolunit = 10;       // 1 = 10 mSec
        /// <summary>
        /// receive writes into this buffer and responsed removes from it. Both lock on the object
        /// itself, and openCOM resets it under the same lock.
        /// </summary>
        private Answer answer = new Answer(1024);

        // 手動操作
        public System.Windows.Forms.Control[] moveC;
        internal move_params XMP;
        internal move_params YMP;
        public Thread XcontrolThread;
        public Thread YcontrolThread;
        public CommandMonitor CMDMON;

        // 画像と位置
        public DirectShowCapture Camera;
        internal BackPanel BP;
        public Position P;
        public double scale = 1;
        public point CenterPoint;
        public Point[] holes;
        public Size DarkImageSize;
        private bool dragging;
        /// <summary>
        /// A click sets one of these flags, and the next full frame handed to FullFrame clears it
        /// and acts on it. They are volatile because the frame handler and the click handlers may
        /// run on different threads.
        /// </summary>
        private volatile bool searching;
        private volatile bool takingdark;

        // 学習と自動ガイド
        internal Controlor controlor;
        public Lean[] LEAN;
        /// <summary>
        /// lean is the index of the LEAN entry that records frames. CaptureCompleted records only
        /// for 0 to 4, so 5 means that no entry records.
        /// </summary>
        public int lean = 5;
        /// <summary>
        /// Lock_ON_Click starts guiding only when this is true.
        /// </summary>
        public bool leaned;
        public bool load_CAL;
        /// <summary>
        /// guide treats an averaged reading weaker than lockon_dB × Contrast_rate as a lost star.
        /// </summary>
        public double lockon_dB;
        /// <summary>
        /// save_control copies and clears this list under its own lock.
        /// </summary>
        public List<controllog> Control = new List<controllog>();
        internal List<errorlog> ErrorLog = new List<errorlog>();
        private Thread leanThread;
        private Thread guideThread;
        private volatile bool guiding;

        // レリーズ
        private Thread releaseThread;
        private volatile bool releasing;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // The settings file is read before the form exists, because the constructor needs it
            // for the texts and sizes.
            Application.Run(new main(new Setting(Path.Combine(Environment.CurrentDirectory, settingfile))));
        }

        public main(Setting setting)
        {
            S = setting;
            InitializeComponent();
            texts();
            moveC = new System.Windows.Forms.Control[] { East, West, South, North, ACC };
            XMP = new move_params(XcontrolThread, null, 0, false);
            YMP = new move_params(YcontrolThread, null, 0, false);
            // AverageSpan in seconds divided by the capture interval in ms gives the sample count:
            // 1.0 s at 100 ms gives 10. It is at least 1, so 0.05 s at 100 ms still gives 1.
            P = new Position(Math.Max(1, (int)(S.current.AverageSpan * 1000 / S.current.CuptureInterval)));
            // This is the centre of the guide picture box, (160, 120) at its designed 320 × 240
            // size. guide steers the star toward this point.
            CenterPoint = new point(CapturedPicBox.Width / 2.0, CapturedPicBox.Height / 2.0);
            newLeans();
            // Hot spots are read only here, at start-up, and only when fillspots is on.
            if (S.current.fillspots) load_holes();
            controlor = new Controlor(this);
            BP = new BackPanel(this);
            single_buffer(Backpanel);
            single_buffer(CapturedPicBox);
            foreach (System.Windows.Forms.Control c in moveC) single_buffer(c);
            // Shrinking runs last so it acts on the fully laid-out controls.
            if (S.current.shrink) Shrink.do_it(this);
        }

        /// <summary>画面の文字（english の設定で切り替わる）</summary>
        private void texts()
        {
            fileMenu.Text = MSG.main(44, S);
            saveErrorLogMenu.Text = MSG.main(49, S);
            closeMenu.Text = MSG.main(51, S);
            settingMenu.Text = MSG.main(52, S);
            cameraSettingMenu.Text = MSG.main(10, S);
            videoDetailMenu.Text = MSG.main(54, S);
            resolutionMenu.Text = MSG.main(102, S);
            crossbarMenu.Text = MSG.main(127, S);
            tunerPinMenu.Text = MSG.main(128, S);
            darkImageMenu.Text = MSG.sett(59, S);
            commandMonitorMenu.Text = MSG.main(60, S);
            videoLabel.Text = MSG.main(2, S);
            guideLabel.Text = MSG.main(3, S);
            guideGroup.Text = MSG.main(4, S);
            Lock_ON.Text = MSG.main(5, S);
            Leanning.Text = MSG.main(7, S);
            Search.Text = MSG.main(34, S);
            averageLabel.Text = S.current.AverageSpan.ToString("0.0") + MSG.main(36, S);
            XLabel.Text = MSG.main(39, S);
            YLabel.Text = MSG.main(37, S);
            errorLabel.Text = MSG.main(40, S);
            dXLabel.Text = MSG.main(42, S);
            dYLabel.Text = MSG.main(41, S);
            manualGroup.Text = MSG.main(24, S);
            moveTexts();
            decPlusLabel.Text = MSG.main(30, S);
            raPlusLabel.Text = MSG.main(31, S);
            raMinusLabel.Text = MSG.main(32, S);
            decMinusLabel.Text = MSG.main(33, S);
            cameraGroup.Text = MSG.main(9, S);
            release.Text = MSG.main(15, S);
            releaseStatus.Text = MSG.main(80, S);
            toolTip1.SetToolTip(VideoPanel, MSG.main(0, S) + "\r\n" + MSG.main(65, S));
            toolTip1.SetToolTip(CapturedPicBox, MSG.main(1, S));
            toolTip1.SetToolTip(Lock_ON, MSG.main(6, S));
            toolTip1.SetToolTip(Leanning, MSG.main(8, S));
            toolTip1.SetToolTip(release, MSG.main(16, S));
            toolTip1.SetToolTip(Search, MSG.main(35, S));
            toolTip1.SetToolTip(Xvalue, MSG.main(38, S));
            toolTip1.SetToolTip(dXvalue, MSG.main(43, S));
            foreach (string r in new string[] { "320x240", "640x480", "800x600", "1024x768" })
            {
                // resolution_Click splits the item text on 'x' to get the width and height, so
                // entries must keep the WxH form.
                resolutionMenu.DropDownItems.Add(r, null, resolution_Click);
            }
        }

        /// <summary>方向ボタンの文字（学習前の矢印）</summary>
        private void moveTexts()
        {
            display(West, MSG.main(25, S));
            display(ACC, MSG.main(26, S));
            display(East, MSG.main(27, S));
            display(South, MSG.main(28, S));
            display(North, MSG.main(29, S));
        }

        private void main_Load(object sender, EventArgs e)
        {
            // The port is opened first. CHECK is sent on a background thread, so a slow reply does
            // not hold up form loading.
            serialport();
            if (ret_openCOM)
            {
                new Thread(() => controlor.send("CHECK", 0)) { IsBackground = true }.Start();
            }
            else
            {
                MSG.MSGBOX(MSG.main(77, S), MSG.BeepType.MB_ICONEXCLAMATION);
            }
            try
            {
                Camera = new DirectShowCapture(this, VideoPanel, S.current.CameraIndex, CapturedPicBox,
                    S.current.VideoFormat, S.current.FrameRate, S.current.VideoWidth, S.current.VideoHeight);
            }
            catch (ArgumentOutOfRangeException)
            {
                // An ArgumentOutOfRangeException from the capture constructor is handled the same
                // way as an inactive camera.
                Camera = null;
            }
            if (Camera == null || !Camera.isActive)
            {
                MSG.MSGBOX(MSG.main(73, S), MSG.BeepType.MB_ICONHAND);
                // Without a camera, the frame handlers are never attached, so no positions are
                // ever recorded.
                return;
            }
            Camera.CaptureCompleted += CaptureCompleted;
            Camera.get_brightest += FullFrame;
            scope_changed();
        }

        private void main_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Clearing both flags makes the guide and release loops leave their next pause. pause
            // polls every 20 ms, and each Join waits up to 5 s. The calibration thread has no
            // flag, so it is aborted instead.
            releasing = false;
            guiding = false;
            if (leanThread != null && leanThread.IsAlive) leanThread.Abort();
            if (guideThread != null) guideThread.Join(5000);
            if (releaseThread != null) releaseThread.Join(5000);
            if (COMport != null && COMport.IsOpen)
            {
                // BYE is sent while the port is still open, and only then is the port closed,
                // which also ends the receive thread's loop.
                controlor.send("BYE", 0);
                COMport.Close();
            }
            if (Camera != null) Camera.Dispose();
            // Settings are written last, so values changed during the session, such as a
            // resolution set by set_resolution, are kept.
            S.Save();
        }

        // ------------------------------------------------------------------ シリアル通信

        /// <summary>設定のポートを作り直して開く</summary>
        public void serialport()
        {
            // A new SerialPort is built on each call, so a changed ComPort setting takes effect
            // here.
            COMport = new SerialPort(S.current.ComPort, 9600, Parity.None, 8, StopBits.One);
            openCOM();
        }

        /// <summary>ポートを開く（結果は ret_openCOM）。受信はスレッドで Answer に溜める</summary>
        public void openCOM()
        {
            try
            {
                COMport.Open();
                // Bytes left from an earlier port are discarded before the new reader starts.
                lock (answer) answer.pointer = 0;
                SerialPort port = COMport;
                // The port is captured in a local, so the thread keeps reading the port it was
                // started for even if COMport is later replaced. The thread ends when that port
                // closes.
                new Thread(() => receive(port)) { IsBackground = true, Name = "receive" }.Start();
                ret_openCOM = true;
            }
            catch (Exception)
            {
                // Any failure to open, such as a port that does not exist or is in use, reports
                // false.
                ret_openCOM = false;
            }
        }

        private void receive(SerialPort port)
        {
            byte[] b = new byte[256];
            try
            {
                while (port.IsOpen)
                {
                    // The thread polls every 5 ms and reads at most 256 bytes at a time.
                    int n = port.BytesToRead;
                    if (n <= 0)
                    {
                        Thread.Sleep(5);
                        continue;
                    }
                    n = port.Read(b, 0, Math.Min(n, b.Length));
                    lock (answer)
                    {
                        // When the new bytes would not fit, only the newest half of the buffer is
                        // kept. For example, with a 1024-byte buffer, pointer 1000 and n = 50,
                        // bytes 488 to 999 move to 0 and the pointer becomes 512 before the
                        // append.
                        if (answer.pointer + n > answer.text.Length)
                        {
                            // 古い受信を捨てる
                            int keep = answer.text.Length / 2;
                            Array.Copy(answer.text, answer.pointer - keep, answer.text, 0, keep);
                            answer.pointer = keep;
                        }
                        Array.Copy(b, 0, answer.text, answer.pointer, n);
                        answer.pointer += n;
                    }
                }
            }
            catch (Exception)
            {
                // ポートが閉じられた
            }
        }

        /// <summary>b が受信済みなら、そのバイトだけを受信バッファから除いて true</summary>
        public bool responsed(byte[] b)
        {
            lock (answer)
            {
                // The loop finds the first place where all of b matches. A b of length zero
                // matches at once and removes nothing.
                for (int i = 0; i + b.Length <= answer.pointer; i++)
                {
                    int j = 0;
                    while (j < b.Length && answer.text[i + j] == b[j]) j++;
                    if (j == b.Length)
                    {
                        // Only the matched bytes are removed: the tail shifts left, so other
                        // replies before and after it stay for later searches. For example, with
                        // "ABC" buffered and b = "B", the buffer becomes "AC" and pointer is 2.
                        Array.Copy(answer.text, i + b.Length, answer.text, i, answer.pointer - i - b.Length);
                        answer.pointer -= b.Length;
                        return true;
                    }
                }
            }
            return false;
        }

        // ------------------------------------------------------------------ 手動操作

        /// <summary>方向ボタンの軸の移動パラメータ</summary>
        internal move_params getMP(System.Windows.Forms.Control c)
        {
            // East and West map to the X parameters and South and North to Y. ACC or any other
            // control gives null.
            return (c == East || c == West) ? XMP : (c == South || c == North) ? YMP : null;
        }

        private void move_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            System.Windows.Forms.Control c = (System.Windows.Forms.Control)sender;
            // Press sends 100 and release sends -1, each on its own thread, so the UI stays
            // responsive while controlor.send waits.
            new Thread(() => controlor.send(c, 100)) { IsBackground = true }.Start();
        }

        private void move_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            System.Windows.Forms.Control c = (System.Windows.Forms.Control)sender;
            new Thread(() => controlor.send(c, -1)) { IsBackground = true }.Start();
        }

        private void ACC_Click(object sender, EventArgs e)
        {
            // The button's colour holds the acceleration state. Only a successful send switches
            // the colour, so a failed command leaves the state shown unchanged.
            bool on = ACC.BackColor != Color.DarkRed;
            new Thread(() =>
            {
                if (controlor.send(on ? "ACCELERATION ON" : "ACCELERATION OFF", 0))
                {
                    ACC.BeginInvoke((MethodInvoker)(() => ACC.BackColor = on ? Color.DarkRed : Color.DimGray));
                }
            }) { IsBackground = true }.Start();
        }

        private void commandMonitorMenu_Click(object sender, EventArgs e)
        {
            // A closed modeless form is disposed, so a new monitor is created after the user
            // closes it.
            if (CMDMON == null || CMDMON.IsDisposed) CMDMON = new CommandMonitor(this);
            CMDMON.Show(this);
        }

        /// <summary>コントロールの文字を変える（どのスレッドからでも可）</summary>
        public void display(System.Windows.Forms.Control c, string text)
        {
            if (c.InvokeRequired)
            {
                c.BeginInvoke((MethodInvoker)(() => c.Text = text));
            }
            else
            {
                c.Text = text;
            }
        }

        // ------------------------------------------------------------------ 画像と星の位置

        /// <summary>ガイド星の位置: 最輝点（darkpoint では最暗点）付近の輝度加重重心と、その強さ</summary>
        internal static position reading(Bitmap b, bool darkpoint)
        {
            int w = b.Width, h = b.Height, stride;
            byte[] px = pixels(b, out stride);

            // Each pixel's level is the average of its three colour bytes, so byte order does not
            // matter. darkpoint inverts the level, so the darkest pixel scores highest.
            int[] v = new int[w * h];
            long sum = 0;
            int best = 0;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // Rows are stride bytes apart, which can be more than w × 3 because of row
                    // padding.
                    int o = y * stride + x * 3;
                    int l = (px[o] + px[o + 1] + px[o + 2]) / 3;
                    if (darkpoint) l = 255 - l;
                    v[y * w + x] = l;
                    sum += l;
                    // The strict > keeps the first maximum in row-major order.
                    if (l > v[best]) best = y * w + x;
                }
            }
            // The mean of the whole frame serves as background. Only pixels above it get weight in
            // the centroid.
            double mean = (double)sum / (w * h);
            int bx = best % w, by = best / w;
            double sw = 0, sx = 0, sy = 0;
            for (int y = Math.Max(0, by - star_radius); y <= Math.Min(h - 1, by + star_radius); y++)
            {
                for (int x = Math.Max(0, bx - star_radius); x <= Math.Min(w - 1, bx + star_radius); x++)
                {
                    double wt = v[y * w + x] - mean;
                    if (wt <= 0) continue;
                    sw += wt;
                    sx += wt * x;
                    sy += wt * y;
                }
            }
            // If no pixel in the window is above the mean, as in a uniform frame, the result is
            // (-1, -1) with strength 0, and Lean.points later drops it.
            if (sw <= 0) return new position(DateTime.Now, new point(-1, -1), 0);
            // The centroid is weighted by level above the mean. For example, weights 30 at x = 10
            // and 10 at x = 11 give x = 10.25. Strength is the peak minus the mean: 200 - 20 =
            // 180.
            return new position(DateTime.Now, new point(sx / sw, sy / sw), v[best] - mean);
        }

        /// <summary>24-bit pixels of a bitmap (top row first), and the bytes of a row</summary>
        private static byte[] pixels(Bitmap b, out int stride)
        {
            // LockBits converts to 24 bits per pixel for the copy. The bitmap is unlocked at once,
            // so the returned array does not depend on it.
            BitmapData d = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            byte[] px = new byte[d.Stride * b.Height];
            System.Runtime.InteropServices.Marshal.Copy(d.Scan0, px, 0, px.Length);
            stride = d.Stride;
            b.UnlockBits(d);
            return px;
        }

        /// <summary>ガイド画像一枚ごとに位置を一つ記録する</summary>
        private void CaptureCompleted(Bitmap b)
        {
            position r = reading(b, S.current.darkpoint);
            P.add(r);
            // The value is read once into a local, so the range test and the array index see the
            // same value even if another thread changes lean.
            int l = lean;
            if (l >= 0 && l <= 4) LEAN[l].B.P.add(r);
            CapturedPicBox.Image = b;
            CapturedPicBox.Invalidate();
            position a = P.getaverage(S, 1, 0);
            Xvalue.Text = a.p.x.ToString("0.0");
            Yvalue.Text = a.p.y.ToString("0.0");
        }

        /// <summary>Mono's double-buffered PictureBox shows no 24-bit image, so the two monitors paint straight to the screen;
        /// the direction buttons too, since Controlor.send colours them from other threads and Mono's back buffer is not thread-safe.</summary>
        private static void single_buffer(System.Windows.Forms.Control box)
        {
            // SetStyle is protected, so it is called through reflection, and both double-buffer
            // styles are turned off.
            typeof(System.Windows.Forms.Control).GetMethod("SetStyle", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(box, new object[] { ControlStyles.OptimizedDoubleBuffer | ControlStyles.DoubleBuffer, false });
        }

        /// <summary>全画面の一枚: サーチとダークイメージの取得に使う</summary>
        private void FullFrame(Bitmap b)
        {
            if (searching)
            {
                // The flag is cleared first, so one click handles exactly one frame.
                searching = false;
                // The centroid near the brightest (darkest) point of the full frame, in video pixels.
                point p = reading(b, S.current.darkpoint).p;
                // The scope is centred on the star found in the full frame. scope_changed then
                // clamps it and redraws the frame marks.
                Camera.X = (int)Math.Round(p.x);
                Camera.Y = (int)Math.Round(p.y);
                scope_changed();
            }
            if (takingdark)
            {
                takingdark = false;
                // This overwrites dark.bmp in the working directory. load_holes reads it only at
                // the next start with fillspots on.
                b.Save(darkfile, ImageFormat.Bmp);
                MSG.MSGBOX(MSG.sett(60, S), MSG.BeepType.MB_ICONASTERISK);
            }
        }

        /// <summary>ダークイメージからホットスポット（輝点サンプルレベルを超える点、darkpoint では暗点サンプルレベル未満の点）を求める</summary>
        private void load_holes()
        {
            if (!File.Exists(darkfile)) return;
            var list = new List<Point>();
            using (Bitmap dark = new Bitmap(darkfile))
            {
                int stride;
                byte[] px = pixels(dark, out stride);
                for (int y = 0; y < dark.Height; y++)
                {
                    for (int x = 0; x < dark.Width; x++)
                    {
                        int o = y * stride + x * 3;
                        int l = (px[o] + px[o + 1] + px[o + 2]) / 3;
                        // With the default BrightThreshold of 128, a pixel averaging 129 is a hot
                        // spot and one averaging 128 is not.
                        if (S.current.darkpoint ? l < S.current.DarkThreshold : l > S.current.BrightThreshold) list.Add(new Point(x, y));
                    }
                }
                DarkImageSize = dark.Size;
            }
            // holes stays null when there is no dark file.
            holes = list.ToArray();
        }

        private void darkImageMenu_Click(object sender, EventArgs e)
        {
            // A dark image cannot be taken while fillspots is on.
            if (S.current.fillspots)
            {
                MSG.MSGBOX(MSG.sett(66, S), MSG.BeepType.MB_ICONEXCLAMATION);
                return;
            }
            // An existing dark file is replaced only after the user answers Yes.
            if (File.Exists(darkfile)
                && MessageBox.Show(MSG.sett(61, S), MSG.sett(59, S), MessageBoxButtons.YesNo) != DialogResult.Yes) return;
            takingdark = true;
        }

        private void Search_Click(object sender, EventArgs e)
        {
            searching = true;
        }

        /// <summary>スコープが動いたとき: 縮尺・中心と、Backpanel の枠表示</summary>
        internal void scope_changed()
        {
            if (Camera == null || Camera.videoWidth <= 0) return;
            // W is clamped to between 32 and the video width.
            Camera.W = Math.Max(32, Math.Min(Camera.videoWidth, Camera.W));
            // H keeps the guide box's aspect ratio: W = 320 gives H = 240 for a 320 × 240 box.
            Camera.H = Camera.W * CapturedPicBox.Height / CapturedPicBox.Width;
            Camera.X = Math.Max(0, Math.Min(Camera.videoWidth - 1, Camera.X));
            Camera.Y = Math.Max(0, Math.Min(Camera.videoHeight - 1, Camera.Y));
            // scale is video pixels per guide pixel. For example, W = 160 on a 320-wide box gives
            // 0.5.
            scale = (double)Camera.W / CapturedPicBox.Width;
            CenterPoint = new point(CapturedPicBox.Width / 2.0, CapturedPicBox.Height / 2.0);

            // kx and ky map video pixels to VideoPanel pixels. For example, 640 video pixels on a
            // 320-wide panel give 0.5.
            double kx = (double)VideoPanel.Width / Camera.videoWidth;
            double ky = (double)VideoPanel.Height / Camera.videoHeight;
            // mx and my are the margins of VideoPanel inside Backpanel, 8 and 8 with the designed
            // locations.
            int mx = VideoPanel.Left - Backpanel.Left, my = VideoPanel.Top - Backpanel.Top;
            int left = mx + (int)((Camera.X - Camera.W / 2) * kx), right = mx + (int)((Camera.X + Camera.W / 2) * kx);
            int top = my + (int)((Camera.Y - Camera.H / 2) * ky), bottom = my + (int)((Camera.Y + Camera.H / 2) * ky);
            // Four strips in that margin mark the scope: its horizontal extent above and below the
            // panel, and its vertical extent to the left and right. With the designed 256-pixel
            // Backpanel, the lower strip starts at 249 and is 7 pixels high.
            Region r = new Region(new Rectangle(left, 0, right - left, my - 1));
            r.Union(new Rectangle(left, Backpanel.Height - my + 1, right - left, my - 1));
            r.Union(new Rectangle(0, top, mx - 1, bottom - top));
            r.Union(new Rectangle(Backpanel.Width - mx + 1, top, mx - 1, bottom - top));
            BP.DrawLine(Color.Red, r);
            Backpanel.Invalidate();
        }

        private void VideoPanel_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || Camera == null) return;
            dragging = true;
            VideoPanel_MouseMove(sender, e);
        }

        private void VideoPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (!dragging || Camera.videoWidth <= 0) return;
            // Panel coordinates are scaled to video pixels: x = 160 on a 320-wide panel with
            // 640-pixel video gives 320.
            Camera.X = e.X * Camera.videoWidth / VideoPanel.Width;
            Camera.Y = e.Y * Camera.videoHeight / VideoPanel.Height;
            scope_changed();
        }

        private void VideoPanel_MouseUp(object sender, MouseEventArgs e)
        {
            dragging = false;
        }

        private void VideoPanel_MouseEnter(object sender, EventArgs e)
        {
            // The panel takes focus when the mouse enters, so it gets the MouseWheel events.
            VideoPanel.Focus();
        }

        private void VideoPanel_MouseWheel(object sender, MouseEventArgs e)
        {
            if (Camera == null) return;
            // Wheel up widens the scope by 10/9 and wheel down narrows it by 9/10, both in integer
            // steps: 320 becomes 355 or 288. scope_changed then clamps the result.
            Camera.W = e.Delta > 0 ? Camera.W * 10 / 9 : Camera.W * 9 / 10;
            scope_changed();
        }

        // ------------------------------------------------------------------ カメラ設定

        private void videoDetailMenu_Click(object sender, EventArgs e)
        {
            if (Camera != null) Camera.ShowDetailPropertyPages();
        }

        private void crossbarMenu_Click(object sender, EventArgs e)
        {
            if (Camera != null) Camera.ShowCrossbarDialog(MSG.main(127, S));
        }

        private void tunerPinMenu_Click(object sender, EventArgs e)
        {
            if (Camera != null) Camera.ShowTunerPinDialog(MSG.main(128, S));
        }

        /// <summary>現在の解像度に印を付ける</summary>
        private void resolutionMenu_DropDownOpening(object sender, EventArgs e)
        {
            string format = "";
            int rate = 0, w = 0, h = 0;
            if (Camera == null || !Camera.getStreamConfig(ref format, ref rate, ref w, ref h)) return;
            // Each item is checked only if its text equals the stream's current size.
            foreach (ToolStripMenuItem m in resolutionMenu.DropDownItems) m.Checked = m.Text == w + "x" + h;
        }

        private void resolution_Click(object sender, EventArgs e)
        {
            string[] wh = ((ToolStripItem)sender).Text.Split('x');
            if (Camera != null) set_resolution(int.Parse(wh[0]), int.Parse(wh[1]));
        }

        /// <summary>解像度を変えて、スコープを中央に戻す</summary>
        internal bool set_resolution(int w, int h)
        {
            Camera.stop();
            // Capture is stopped around the format change and then restarted whether or not the
            // change succeeded.
            bool ret = Camera.setStreamConfig(S.current.VideoFormat, S.current.FrameRate, w, h);
            Camera.run();
            // The settings keep the new size only when the change succeeded.
            if (ret)
            {
                S.current.VideoWidth = w;
                S.current.VideoHeight = h;
            }
            // The scope is reset to half the video width, centred in the frame, in either case.
            Camera.W = Camera.videoWidth / 2;
            Camera.X = Camera.videoWidth / 2;
            Camera.Y = Camera.videoHeight / 2;
            scope_changed();
            return ret;
        }

        private void cameraSettingMenu_Click(object sender, EventArgs e)
        {
            using (ReleaseSetting r = new ReleaseSetting(this))
            {
                left_align(r);
                r.ShowDialog(this);
            }
        }

        /// <summary>Mono's NumericUpDown shows no right-aligned text, so the dialog's numbers are aligned left.</summary>
        private static void left_align(System.Windows.Forms.Control c)
        {
            if (c is NumericUpDown) ((NumericUpDown)c).TextAlign = HorizontalAlignment.Left;
            // The method recurses, so NumericUpDowns nested inside groups are reached too.
            foreach (System.Windows.Forms.Control child in c.Controls) left_align(child);
        }

        private void closeMenu_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        // ------------------------------------------------------------------ 学習

        private void newLeans()
        {
            LEAN = new Lean[5];
            for (int i = 0; i < LEAN.Length; i++) LEAN[i] = new Lean(this, i);
        }

        /// <summary>学習を破棄する（新しい Lean、未学習、ボタンの文字を戻す）</summary>
        public void LeanningClear()
        {
            lean = 5;
            newLeans();
            leaned = false;
            moveTexts();
            display(Leanning, MSG.main(7, S));
        }

        /// <summary>学習結果 LEAN[0..4].B をファイルに保存する</summary>
        public void save_lean()
        {
            config[] c = new config[LEAN.Length];
            // Only the config objects are written, and their Position fields stay out of the file
            // through XmlIgnore.
            for (int i = 0; i < LEAN.Length; i++) c[i] = LEAN[i].B;
            using (var w = new StreamWriter(calibrationfile))
            {
                new XmlSerializer(typeof(config[])).Serialize(w, c);
            }
        }

        /// <summary>保存した学習結果を読み込む（記録点は新しくする）</summary>
        internal void load_lean()
        {
            config[] c;
            using (var r = new StreamReader(calibrationfile))
            {
                c = (config[])new XmlSerializer(typeof(config[])).Deserialize(r);
            }
            // When the file has fewer entries than LEAN, the rest keep their fresh configs. Each
            // loaded config takes over the live Position.
            for (int i = 0; i < LEAN.Length && i < c.Length; i++)
            {
                c[i].P = LEAN[i].B.P;
                LEAN[i].B = c[i];
            }
            load_CAL = true;
        }

        private void Leanning_Click(object sender, EventArgs e)
        {
            // A second click while calibration runs aborts it and waits for it to end. It then
            // sends -1 for all four direction buttons on a background thread, drops any loaded
            // calibration and resets to uncalibrated.
            if (leanThread != null && leanThread.IsAlive)
            {
                leanThread.Abort();
                leanThread.Join();
                new Thread(() =>
                {
                    foreach (System.Windows.Forms.Control c in new System.Windows.Forms.Control[] { East, West, South, North }) controlor.send(c, -1);
                }) { IsBackground = true }.Start();
                load_CAL = false;
                LeanningClear();
                return;
            }
            // Calibration does not start while guiding.
            if (guiding) return;
            // Clearing comes first, so a loaded calibration is applied to fresh Lean objects.
            LeanningClear();
            if (File.Exists(calibrationfile))
            {
                // Yes loads the file and No keeps the fresh objects. Closing the dialog returns
                // Cancel and aborts the start.
                DialogResult r = choose(MSG.main(125, S), MSG.main(124, S));
                if (r == DialogResult.Cancel) return;
                if (r == DialogResult.Yes) load_lean();
            }
            // If the user cancels the warning, load_CAL is reset so that a file loaded just before
            // is not marked as in use.
            if (MessageBox.Show(MSG.main(86, S), MSG.main(87, S), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
            {
                load_CAL = false;
                return;
            }
            Leanning.Text = MSG.main(88, S);
            // The calibration itself runs in controlor.LeanningWorker on this thread.
            leanThread = new Thread(controlor.LeanningWorker) { IsBackground = true, Name = "calibration" };
            leanThread.Start();
        }

        /// <summary>二択の問い合わせ: yes の文字のボタンは Yes、no の文字のボタンは No</summary>
        private DialogResult choose(string yes, string no)
        {
            using (Form f = new Form())
            {
                f.Text = MSG.main(89, S);
                f.FormBorderStyle = FormBorderStyle.FixedDialog;
                f.StartPosition = FormStartPosition.CenterParent;
                f.MaximizeBox = f.MinimizeBox = false;
                f.ClientSize = new Size(300, 56);
                Button y = new Button { Text = yes, DialogResult = DialogResult.Yes, Location = new Point(10, 12), Size = new Size(135, 32) };
                Button n = new Button { Text = no, DialogResult = DialogResult.No, Location = new Point(155, 12), Size = new Size(135, 32) };
                f.Controls.Add(y);
                f.Controls.Add(n);
                return f.ShowDialog(this);
            }
        }

        // ------------------------------------------------------------------ 自動ガイド

        /// <summary>自動ガイドの開始・停止（学習済みの場合のみ）。sender "No-wait" は待たずに開始する</summary>
        public void Lock_ON_Click(object sender, EventArgs e)
        {
            // A click during guiding only clears the flag. The loop ends at its next check, and
            // the thread's own cleanup then sends UNLOCK.
            if (guideThread != null && guideThread.IsAlive)
            {
                guiding = false;
                return;
            }
            if (!leaned) return;
            guiding = true;
            // The string "No-wait" as the sender skips the first ControlPeriod pause. A real click
            // always waits.
            bool wait = !"No-wait".Equals(sender);
            guideThread = new Thread(() => guide(wait)) { IsBackground = true, Name = "guide" };
            guideThread.Start();
        }

        private bool pause(double seconds, Func<bool> going)
        {
            // end is taken in milliseconds from TickCount. For example, 1.0 s gives about 50
            // sleeps of 20 ms.
            long end = Environment.TickCount + (long)(seconds * 1000);
            while (going() && Environment.TickCount < end) Thread.Sleep(20);
            // The result is true when the period ran out with going still true, and false when
            // going was stopped.
            return going();
        }

        private void guide(bool wait)
        {
            Lock_ON.BeginInvoke((MethodInvoker)(() => { Lock_ON.BackColor = Color.DarkRed; Lock_ON.ForeColor = Color.White; }));
            display(Lock_ON, MSG.main(93, S));
            controlor.send("LOCKON", 0);
            // start_release changes the release button's colour, so it is queued onto the UI
            // thread.
            if (S.current.autorelease) BeginInvoke((MethodInvoker)start_release);
            if (wait) pause(S.current.ControlPeriod, () => guiding);
            while (guiding)
            {
                position p = P.getaverage(S, 1, 0);
                // For example, with lockon_dB 100 and the default Contrast_rate of 0.5, a reading
                // under 50 is treated as lost and nothing is moved that period.
                if (p.dB < lockon_dB * S.current.Contrast_rate)
                {
                    display(Lock_ON, MSG.main(123, S));
                }
                else
                {
                    display(Lock_ON, MSG.main(93, S));
                    // The error is the star minus the centre. A star at (165, 118) with the centre
                    // at (160, 120) gives (5, -2).
                    point err = new point(p.p.x - CenterPoint.x, p.p.y - CenterPoint.y);
                    display(dXvalue, err.x.ToString("0.0"));
                    display(dYvalue, err.y.ToString("0.0"));
                    bool ret = controlor.moveTOpoint(CenterPoint, p.p);
                    lock (ErrorLog) ErrorLog.Add(new errorlog(1, new position(p.t, err, p.dB), 0));
                    // A failed move ends guiding. It is still logged, as an entry with status 1,
                    // before the break.
                    if (!ret) break;
                }
                pause(S.current.ControlPeriod, () => guiding);
            }
            guiding = false;
            controlor.send("UNLOCK", 0);
            save_control();
            // If a release sequence is still running when guiding stops, it is stopped and the
            // user is warned.
            if (releasing)
            {
                releasing = false;
                MSG.MSGBOX(MSG.main(93, S) + MSG.main(96, S), MSG.BeepType.MB_ICONEXCLAMATION);
            }
            display(Lock_ON, MSG.main(5, S));
            Lock_ON.BeginInvoke((MethodInvoker)(() => { Lock_ON.BackColor = SystemColors.Control; Lock_ON.ForeColor = SystemColors.ControlText; }));
        }

        /// <summary>制御ログ（移動一回が一行）をログフォルダに書く</summary>
        internal void save_control()
        {
            List<controllog> logs;
            lock (Control)
            {
                // The list is copied and cleared under the lock, so new entries can be added
                // during the write. The entries are discarded even when control logging is off.
                logs = new List<controllog>(Control);
                Control.Clear();
            }
            if (!S.ControlLog || logs.Count == 0) return;
            try
            {
                Directory.CreateDirectory(S.current.LogFolder);
            }
            catch (Exception)
            {
                MSG.MSGBOX(MSG.main(97, S), MSG.BeepType.MB_ICONHAND);
                return;
            }
            // Each guiding session gets its own file, named with the current time down to the
            // second.
            string file = Path.Combine(S.current.LogFolder, DateTime.Now.ToString("yyyyMMdd_HHmmss") + MSG.main(98, S) + ".csv");
            using (var w = new StreamWriter(file, false, Encoding.UTF8))
            {
                w.WriteLine(MSG.main(99, S));
                foreach (controllog c in logs) w.WriteLine(c);
            }
        }

        private void saveErrorLogMenu_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog d = new FolderBrowserDialog())
            {
                if (d.ShowDialog(this) == DialogResult.OK) save_errorlog(d.SelectedPath);
            }
        }

        /// <summary>エラーログを CSV で書く</summary>
        internal void save_errorlog(string folder)
        {
            List<errorlog> logs;
            // The list is copied without clearing, so each save includes every earlier entry.
            lock (ErrorLog) logs = new List<errorlog>(ErrorLog);
            if (logs.Count == 0)
            {
                MSG.MSGBOX(MSG.main(100, S), MSG.BeepType.MB_ICONEXCLAMATION);
                return;
            }
            try
            {
                Directory.CreateDirectory(folder);
            }
            catch (Exception)
            {
                MSG.MSGBOX(MSG.main(101, S), MSG.BeepType.MB_ICONHAND);
                return;
            }
            string file = Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd_HHmmss") + " error log.csv");
            using (var w = new StreamWriter(file, false, Encoding.UTF8))
            {
                w.WriteLine(MSG.main(105, S));
                w.WriteLine(MSG.main(106, S));
                for (int i = 0; i < logs.Count; i++)
                {
                    errorlog l = logs[i];
                    // Each row holds the entry number, its time to the millisecond, the error in
                    // pixels, then temp and status. The status codes written in this file are 1
                    // for a guide step, 2 before the shutter opens and 3 after it closes.
                    w.WriteLine((i + 1) + "," + l.pos.t.ToString("yyyy/MM/dd HH:mm:ss.fff") + "," + l.pos.p.x.ToString("0.00") + ","
                        + l.pos.p.y.ToString("0.00") + "," + l.temp + "," + l.status);
                }
            }
            MSG.MSGBOX(MSG.main(71, S), MSG.BeepType.MB_ICONASTERISK);
        }

        // ------------------------------------------------------------------ レリーズ

        private void release_Click(object sender, EventArgs e)
        {
            // Clearing the flag stops the running sequence at its next pause poll.
            if (releasing) releasing = false;
            else start_release();
        }

        private void start_release()
        {
            // This guard stops a click and autorelease from starting two sequences.
            if (releasing) return;
            releasing = true;
            release.BackColor = Color.DarkRed;
            releaseThread = new Thread(release_sequence) { IsBackground = true, Name = "release" };
            releaseThread.Start();
        }

        /// <summary>現在の誤差（画面中心から）</summary>
        private position error_now()
        {
            position p = P.getaverage(S, 1, 0);
            return new position(DateTime.Now, new point(p.p.x - CenterPoint.x, p.p.y - CenterPoint.y), p.dB);
        }

        /// <summary>残り時間（秒）: 撮影計画の残り</summary>
        private double remaining(int turn, int step, int shot)
        {
            double t = 0;
            for (int r = turn; r <= S.current.loopcount; r++)
            {
                for (int i = 0; i < 6; i++)
                {
                    exposure x = S.current.exprose[i];
                    if (!x.enabled) continue;
                    for (int k = 1; k <= x.count; k++)
                    {
                        // Shots before (turn, step, shot) in the current turn are skipped. Every
                        // later one counts its time, doubled with darkcomp, plus IntervalTime. For
                        // example, one enabled step of 30 s × 2 with a 5 s interval, counted from
                        // shot 1, gives 70 s. DelayTime is not included.
                        if (r == turn && (i + 1 < step || (i + 1 == step && k < shot))) continue;
                        t += x.time * (x.darkcomp ? 2 : 1) + S.current.IntervalTime;
                    }
                }
            }
            return t;
        }

        private void status(string text, double left)
        {
            // The remainder is shown in whole minutes rounded up: 70 s shows as 2.
            display(releaseStatus, text + "\r\n" + MSG.main(20, S) + " " + Math.Ceiling(left / 60));
        }

        private bool shutter(bool open)
        {
            return controlor.send(open ? "RELEASE ON" : "RELEASE OFF", 0);
        }

        private bool short_shot()
        {
            bool ret = shutter(true);
            Thread.Sleep(short_release);
            // OFF is sent even when ON failed, and the result is true only if both sends
            // succeeded.
            return shutter(false) && ret;
        }

        /// <summary>
        /// レリーズ・シーケンス: DelayTime, then loopcount times over the enabled steps, count shots of time each,
        /// IntervalTime between shots.
        /// </summary>
        private void release_sequence()
        {
            Func<bool> going = () => releasing;
            bool first = true;
            status(MSG.main(18, S) + " " + S.current.DelayTime, remaining(1, 1, 1));
            // The DelayTime wait can be stopped by clearing releasing.
            pause(S.current.DelayTime, going);
            for (int turn = 1; turn <= S.current.loopcount && releasing; turn++)
            {
                for (int step = 1; step <= 6 && releasing; step++)
                {
                    exposure x = S.current.exprose[step - 1];
                    if (!x.enabled) continue;
                    for (int shot = 1; shot <= x.count && releasing; shot++)
                    {
                        // The interval comes before every shot except the very first. A stop
                        // during it breaks the shot loop, and the outer loops then see releasing
                        // as false.
                        if (!first)
                        {
                            status(MSG.main(21, S) + " " + S.current.IntervalTime, remaining(turn, step, shot));
                            if (!pause(S.current.IntervalTime, going)) break;
                        }
                        first = false;
                        status(MSG.main(19, S) + " " + step + "-" + shot + " " + MSG.main(22, S) + " " + turn + "\r\n"
                            + MSG.main(17, S) + " " + x.time, remaining(turn, step, shot));
                        // Mirror-up mode fires a short pulse and waits 1 s before the exposure
                        // itself.
                        if (S.current.CanonMirrorUP)
                        {
                            short_shot();
                            Thread.Sleep(1000);
                        }
                        releaselog log = new releaselog("", turn, step, shot);
                        lock (ErrorLog) ErrorLog.Add(new errorlog(2, error_now(), 0));
                        // In Nikon time mode, one short pulse opens the shutter and another closes
                        // it. Otherwise the shutter is held ON for the whole exposure.
                        if (S.current.NikonTimeMode) short_shot();
                        else shutter(true);
                        // A stop during the exposure ends the wait early, but the lines that
                        // follow still close the shutter and write the logs.
                        pause(x.time, going);
                        if (S.current.NikonTimeMode) short_shot();
                        else shutter(false);
                        log.Close("");
                        lock (ErrorLog) ErrorLog.Add(new errorlog(3, error_now(), 0));
                        save_release(log);
                        // With dark compensation, the sequence waits one more exposure length
                        // before going on.
                        if (x.darkcomp) pause(x.time, going);
                    }
                }
            }
            releasing = false;
            display(releaseStatus, MSG.main(80, S));
            // The button colour must change on the UI thread, so the reset is queued there.
            release.BeginInvoke((MethodInvoker)(() => release.BackColor = Color.DimGray));
        }

        /// <summary>レリーズ記録をログフォルダのレリーズログに追加する</summary>
        private void save_release(releaselog l)
        {
            if (!S.ControlLog) return;
            try
            {
                Directory.CreateDirectory(S.current.LogFolder);
                string file = Path.Combine(S.current.LogFolder, releaselogfile);
                // The header line is written only when the log file is new. Every later record is
                // appended.
                bool header = !File.Exists(file);
                using (var w = new StreamWriter(file, true, Encoding.UTF8))
                {
                    if (header) w.WriteLine(MSG.main(122, S));
                    w.WriteLine(l.turn + "," + l.scene + "," + l.cut + "," + l.open.ToString("HH:mm:ss.fff") + ","
                        + l.close.ToString("HH:mm:ss.fff") + "," + l.period.ToString("0.000") + "," + l.opentemp + "," + l.closetemp);
                }
            }
            catch (IOException)
            {
                // Only IOException is reported here. Any other exception is not caught in this
                // method.
                MSG.MSGBOX(MSG.main(101, S), MSG.BeepType.MB_ICONHAND);
            }
        }
    }
}
