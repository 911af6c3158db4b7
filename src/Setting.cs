/*
 * Loads and stores the program's options as one XML document. Setting wraps a settings object. Its
 * constructor replaces the defaults with the file's contents when the file exists, and Save
 * overwrites the file with whatever current holds. exposure describes one shooting step, and
 * settings carries six of them.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace StarTrek
{
    /// <summary>
    /// 操作設定。current holds every value; it is read from one XML file at start and written back on close.
    /// </summary>
    public class Setting
    {
        public settings current = new settings();
        private string file;

        public Setting(string File)
        {
            file = File;
            // If there is no file, current keeps the initializer defaults.
            if (System.IO.File.Exists(file))
            {
                using (var r = new StreamReader(file))
                {
                    // Fields missing from the file keep their initializer values. A malformed file
                    // makes Deserialize throw out of the constructor.
                    current = (settings)new XmlSerializer(typeof(settings)).Deserialize(r);
                }
            }
        }

        /// <summary>制御ログを取る（ログフォルダが空白の場合は取らない）</summary>
        public bool ControlLog
        {
            get { return !string.IsNullOrEmpty(current.LogFolder); }
        }

        public void Save()
        {
            // The StreamWriter replaces the file's whole contents with the current values.
            using (var w = new StreamWriter(file))
            {
                new XmlSerializer(typeof(settings)).Serialize(w, current);
            }
        }
    }

    /// <summary>撮影ステップ（露出時間[秒]・枚数・ダーク補正・有効）</summary>
    public class exposure
    {
        public int time = 1;
        public int count = 1;
        public bool darkcomp;
        public bool enabled;
    }

    /// <summary>設定値。ratios are neutral at their defaults ("neutral in 1.00", "neutral 0.00").</summary>
    public class settings
    {
        public bool english;
        public bool darkpoint;
        public bool fillspots;
        public bool shrink;
        /// <summary>
        /// main sizes its Position from AverageSpan and this interval: with the defaults, 1.0 s ×
        /// 1000 / 100 ms gives 10 samples.
        /// </summary>
        public int CuptureInterval = 100;     // mSec
        public double AverageSpan = 1.0;      // sec
        public double weightrate = 0.5;
        public double estimaterate = 1.0;
        public double ControlPeriod = 1.0;    // sec
        public int LineWidth = 10;            // pixel
        public double Contrast_rate = 0.5;
        public double Xdotthreshold = 1.5;    // pixel
        public double Ydotthreshold = 1.5;
        public int Xthreshold = 10;           // unit(minimumcontrolunit)
        public int Ythreshold = 10;
        public double Xstaticrate = 1.0;
        public double Ystaticrate = 1.0;
        public double Xdynamicrate = 0.0;
        public double Ydynamicrate = 0.0;
        public double BLreductrate = 1.0;
        public double BLtolerance = 50;       // mSec
        public int DRtolerance = 2;           // times
        /// <summary>
        /// release_sequence and remaining in main both index steps 1 to 6 into this array.
        /// </summary>
        public exposure[] exprose = { new exposure(), new exposure(), new exposure(), new exposure(), new exposure(), new exposure() };
        public int DelayTime;                 // sec
        public int IntervalTime;              // sec
        public int loopcount = 1;
        public bool autorelease;
        public bool CanonMirrorUP;
        public bool ScreenOFF;
        public bool NikonTimeMode;
        /// <summary>
        /// main.serialport opens this port at 9600 baud, 8 data bits, no parity and one stop bit.
        /// </summary>
        public string ComPort = "COM1";
        public int CameraIndex;
        public string VideoFormat = "RGB24";
        public int FrameRate = 30;
        public int VideoWidth = 640;
        public int VideoHeight = 480;
        /// <summary>
        /// Each Lean passes this to the Position it records into.
        /// </summary>
        public int LeanSamples = 30;          // ｷｬﾘﾌﾞﾚｰｼｮﾝｻﾝﾌﾟﾙ
        public string LogFolder = "";
        /// <summary>
        /// main.load_holes marks a dark-image pixel as a hot spot when its average of the three
        /// channels is below DarkThreshold in darkpoint mode, or above BrightThreshold otherwise.
        /// </summary>
        public int DarkThreshold = 64;
        public int BrightThreshold = 128;
    }
}
