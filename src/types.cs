/*
 * Plain data types for telescope guiding: pixel coordinates on the guide monitor, timed positions
 * with a signal strength, and per-axis move records that controllog flattens into one
 * comma-separated line. Shrink scales a form by a fixed factor and then reduces every control's
 * font by the same factor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace StarTrek
{
    /// <summary>座標（GUIDEモニタのピクセル）</summary>
    public struct point
    {
        public double x;
        public double y;
        public point(double X, double Y)
        {
            x = X;
            y = Y;
        }
    }

    /// <summary>位置情報（時刻・位置・信号強度）</summary>
    public struct position
    {
        public DateTime t;
        public point p;
        public double dB;
        public position(DateTime T, point P, double DB)
        {
            t = T;
            p = P;
            dB = DB;
        }
    }

    /// <summary>一軸分の制御記録</summary>
    public class axislog
    {
        public int direction;
        public double distance;
        public double time;
        public double vfactor;
        public double backlash;
        public int commandtime;
        public bool resulte;
    }

    /// <summary>制御ログ（一回の移動）</summary>
    public class controllog
    {
        public DateTime made = DateTime.Now;
        public point from;
        public point to;
        public axislog Xaxis = new axislog();
        public axislog Yaxis = new axislog();

        public override string ToString()
        {
            // The line has 19 fields: the time, the from and to points (four fields), then seven
            // fields for X and seven for Y, in the order Row writes them.
            return made.ToString("HH:mm:ss.fff") + "," + from.x + "," + from.y + "," + to.x + "," + to.y + ","
                + Row(Xaxis) + "," + Row(Yaxis);
        }

        static string Row(axislog a)
        {
            return a.direction + "," + a.distance + "," + a.time + "," + a.vfactor + "," + a.backlash + "," + a.commandtime + "," + a.resulte;
        }
    }

    /// <summary>メトカーフ法彗星追尾の設定（この版では常に無効 0）</summary>
    public class metcalfe
    {
        public int metcalfemode;
    }

    /// <summary>フォームを一定の比率で縮小する</summary>
    public static class Shrink
    {
        const float factor = 0.8f;

        public static void do_it(Form f)
        {
            // Form.Scale changes only bounds and positions, not fonts, so the fonts are shrunk in
            // a separate pass.
            f.Scale(new SizeF(factor, factor));
            font(f);
        }

        static void font(Control c)
        {
            // Children first: a child that inherits its font takes it from the parent before the parent shrinks.
            foreach (Control child in c.Controls) font(child);
            // With factor 0.8, a 10 pt font becomes 8 pt.
            c.Font = new Font(c.Font.FontFamily, c.Font.Size * factor, c.Font.Style);
        }
    }
}
