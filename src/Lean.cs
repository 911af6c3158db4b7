/*
 * Turns recorded star positions into calibration numbers for one guide direction. config holds the
 * results and is the unit that main writes to and reads from XML. Its Position is kept out of the
 * file. freerun fits a straight line to points recorded while nothing is driven and stores that
 * drift. analyze fits the points after the star starts to move, then subtracts the stored drift to
 * get the direction's own speed, and takes the delay before motion as backlash. If freerun has not
 * run first, the drift is zero and nothing is subtracted. Every failure shows a message box and
 * returns false.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace StarTrek
{
    /// <summary>
    /// 学習結果（方向ごとのコンフィグ）。speeds are GUIDE-monitor pixels per millisecond, times milliseconds.
    /// </summary>
    public class config
    {
        /// <summary>
        /// XmlIgnore keeps the recorded points out of the calibration file. main.load_lean copies
        /// the live Position back into each loaded config.
        /// </summary>
        [XmlIgnore]
        public Position P;
        public double Xfreerun;
        public double Yfreerun;
        public int direction;
        public double Xspeed;
        public double Yspeed;
        public double backlash;
        public bool backlashEnd;
        public double scale;
        public int actualdirection;
        /// <summary>
        /// The initializer gives 1 to any config read from XML that lacks this element, because the
        /// serializer leaves unlisted fields at their defaults.
        /// </summary>
        public double Vfactor = 1;
    }

    /// <summary>
    /// 一方向の学習。B.P records the star while the direction runs (or, for free run, while nothing runs).
    /// </summary>
    public class Lean
    {
        /// <summary>この距離(pixel)を超えたら動き出したとみなす</summary>
        const double start_distance = 1.5;
        /// <summary>これより遅い方向は解析できない (pixel/msec)</summary>
        const double min_speed = 0.0005;

        public config B = new config();
        private main pForm;

        public Lean(main form, int direction)
        {
            pForm = form;
            // Each direction has its own Position, constructed with the LeanSamples setting.
            B.P = new Position(form.S.current.LeanSamples);
            B.direction = direction;
        }

        /// <summary>記録点から自然移動（ドリフト）を求めて Xfreerun, Yfreerun に格納する</summary>
        public bool freerun()
        {
            List<position> pts = points();
            // A line fit needs at least three points here.
            if (!valid(pts, 3)) return false;
            double vx, vy, ax, ay;
            fit(pts, pts[0].t, out vx, out ax, out vy, out ay);
            B.Xfreerun = vx;
            B.Yfreerun = vy;
            // The sum is NaN or infinite whenever either component is, so one test covers both.
            // This happens when all points share one timestamp, because the fit then divides by
            // zero.
            return check(vx + vy);
        }

        /// <summary>
        /// 記録点から、自然移動を除いた方向の速度と、動き出すまでの時間（バックラッシュ）を求める
        /// </summary>
        public bool analyze()
        {
            List<position> pts = points();
            // analyze needs four points, because it drops the still points before fitting.
            if (!valid(pts, 4)) return false;

            // 動き出した点を求める
            int k = 0;
            while (k < pts.Count && distance(pts[k].p, pts[0].p) <= start_distance) k++;
            // No point ever left the 1.5-pixel circle around the first point, so the star is
            // treated as not having moved.
            if (k >= pts.Count)
            {
                MSG.MSGBOX(MSG.lean(26, pForm.S), MSG.BeepType.MB_ICONEXCLAMATION);
                return false;
            }
            // The range starts at the last still point (k-1), so the fit includes the moment of
            // departure. For example, with 10 points and k = 3, it takes indices 2 to 9.
            List<position> moving = pts.GetRange(Math.Max(0, k - 1), pts.Count - Math.Max(0, k - 1));
            if (moving.Count < 3)
            {
                MSG.MSGBOX(MSG.lean(27, pForm.S), MSG.BeepType.MB_ICONEXCLAMATION);
                return false;
            }

            double vx, vy, ax, ay;
            // Times are still measured from the first recorded point, so the intercept (ax, ay) is
            // the fitted position at that first sample's time.
            fit(moving, pts[0].t, out vx, out ax, out vy, out ay);
            double v = Math.Sqrt(vx * vx + vy * vy);
            if (!check(v)) return false;
            // Below 0.0005 px/ms, which is 0.5 px/s, the motion is too slow to analyze.
            if (v < min_speed)
            {
                MSG.MSGBOX(MSG.lean(26, pForm.S), MSG.BeepType.MB_ICONEXCLAMATION);
                return false;
            }

            // 直線が出発点を離れる時刻がバックラッシュ
            double along = ((ax - pts[0].p.x) * vx + (ay - pts[0].p.y) * vy) / v;
            // The time the line takes to reach the start point is the backlash. For example, with
            // v = 0.01 px/ms and along = -2 px, the backlash is 200 ms. A positive along is
            // clamped to 0.
            B.backlash = Math.Max(0, -along / v);
            // The drift measured by freerun is subtracted, so Xspeed and Yspeed describe the drive
            // alone.
            B.Xspeed = vx - B.Xfreerun;
            B.Yspeed = vy - B.Yfreerun;
            B.backlashEnd = false;
            Console.WriteLine("speed " + B.Xspeed * 1000 + ", " + B.Yspeed * 1000 + " px/s, backlash " + B.backlash + " ms");
            return true;
        }

        /// <summary>有効な記録点を時刻順に</summary>
        private List<position> points()
        {
            var pts = new List<position>();
            foreach (position p in B.P.positions)
            {
                // Points are skipped if they have no timestamp, or if they have negative
                // coordinates. main.reading returns (-1, -1) when it finds no star.
                if ((p.t > DateTime.MinValue) && (p.p.x >= 0) && (p.p.y >= 0)) pts.Add(p);
            }
            // analyze and fit both rely on pts[0] being the earliest point.
            pts.Sort((a, b) => a.t.CompareTo(b.t));
            return pts;
        }

        /// <summary>記録点の数と、星がスコープ内に留まったか（信号強度が半分以下に落ちていないか）を調べる</summary>
        private bool valid(List<position> pts, int least)
        {
            if (pts.Count == 0)
            {
                MSG.MSGBOX(MSG.lean(25, pForm.S), MSG.BeepType.MB_ICONEXCLAMATION);
                return false;
            }
            double strongest = 0;
            // strongest is the largest dB of all the points, which is the reference for the fade
            // test.
            foreach (position p in pts) strongest = Math.Max(strongest, p.dB);
            foreach (position p in pts)
            {
                // Any point below half the strongest fails the whole run. For example, with a
                // strongest of 40, a point of 19 fails and a point of 20 passes.
                if (p.dB < strongest / 2)
                {
                    MSG.MSGBOX(MSG.lean(24, pForm.S), MSG.BeepType.MB_ICONEXCLAMATION);
                    return false;
                }
            }
            // The count is checked after the fade test, so a run that is both short and faded
            // reports the fade.
            if (pts.Count < least)
            {
                MSG.MSGBOX(MSG.lean(27, pForm.S), MSG.BeepType.MB_ICONEXCLAMATION);
                return false;
            }
            return true;
        }

        private bool check(double v)
        {
            if (double.IsNaN(v) || double.IsInfinity(v))
            {
                MSG.MSGBOX(MSG.lean(28, pForm.S), MSG.BeepType.MB_ICONEXCLAMATION);
                return false;
            }
            return true;
        }

        /// <summary>最小二乗法: x = ax + vx * t, y = ay + vy * t （t は t0 からの msec）</summary>
        private static void fit(List<position> pts, DateTime t0, out double vx, out double ax, out double vy, out double ay)
        {
            // These are ordinary least-squares sums over t (ms since t0) and the coordinates.
            // Example: t = 0, 10, 20 with x = 100, 101, 102 gives st = 30, stt = 500, sx = 303 and
            // stx = 3050.
            double n = pts.Count, st = 0, stt = 0, sx = 0, sy = 0, stx = 0, sty = 0;
            foreach (position p in pts)
            {
                double t = (p.t - t0).TotalMilliseconds;
                st += t;
                stt += t * t;
                sx += p.p.x;
                sy += p.p.y;
                stx += t * p.p.x;
                sty += t * p.p.y;
            }
            // d is zero when all the t values are equal. The speeds are then NaN or infinite, and
            // the callers catch this with check.
            double d = n * stt - st * st;
            vx = (n * stx - st * sx) / d;
            vy = (n * sty - st * sy) / d;
            // The intercept is the mean x minus vx times the mean t. In the example, d = 600, vx =
            // 0.1 and ax = (303 - 3) / 3 = 100.
            ax = (sx - vx * st) / n;
            ay = (sy - vy * st) / n;
        }

        private static double distance(point a, point b)
        {
            return Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
        }
    }
}
