/*
 * Groups a Thread, a Lean, a time value, a control log, a result flag and status flags into one
 * value-type record.
 */
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.IO.Ports;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;
using System.Media;
using System.Resources;

namespace StarTrek
{
    /// <summary>
    /// [  5/10/2016] (for AveragedRotateDrive) スレッド間で共有するパラメタ群。
    /// </summary>
    internal struct drive_params
    {
        internal bool Bypass; // 制御の強制終了を外から指示するためのフラグ
        internal Thread th;
        internal Lean L;
        internal double time;
        internal bool returncode;
        internal controllog ctrllog;
        internal bool lastBLend;

        /// <summary>
        /// Because this is a struct, assignment copies it, so a Bypass set on one copy is not seen
        /// through another copy; returncode and lastBLend start at false.
        /// </summary>
        internal drive_params(Thread TH, Lean LEAN, double Time, bool bypass, controllog log)
        {
            this.Bypass = bypass;
            this.th = TH;
            this.L = LEAN;
            this.time = Time;
            this.returncode = false;
            this.ctrllog = log;
            this.lastBLend = false;
        }
    }
}
