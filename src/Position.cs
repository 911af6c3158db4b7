/*
 * Keeps a fixed-size buffer of timestamped positions with signal levels. Each add overwrites the
 * slot with the oldest timestamp. Three methods reduce the buffer to a single position: the latest
 * entry, a plain mean, or a time-weighted mean. An entry counts as valid only when its time is
 * later than DateTime.MinValue and both coordinates are non-negative, so slots left at MinValue
 * act as empty. When nothing usable is found, each reducer returns a marker at (-1, -1) with dB 0
 * and time DateTime.Now, and that marker itself fails the validity test.
 */
using System;

namespace StarTrek
{
    public class Position
    {
        /// <summary>
        /// [  5/10/2016] 位置情報の保存(1つから検索するとき用)
        /// </summary>
        public position[] positions;

        /// <summary>
        /// [  5/10/2016] デフォルト
        /// </summary>
        public Position()
        {
            // A one-slot buffer whose only entry sits at MinValue, so count is 0 until the first
            // add.
            this.positions = new position[1];
            this.positions[0] = new position(DateTime.MinValue, new point(0, 0), 0);
        }

        public Position(int n)
        {
            // Every slot is reset to MinValue and (0, 0) so that it reads as empty; n must be at
            // least 1 for add to have a slot to write into.
            this.positions = new position[n];
            for (int i = 0; i < this.positions.Length; i++)
            {
                this.positions[i].t = DateTime.MinValue;
                this.positions[i].p.x = 0;
                this.positions[i].p.y = 0;
            }
        }

        /// <summary>
        /// [  5/10/2016] 位置情報の配列へ追加登録
        ///               最も古いタイムスタンプを持つデータに上書き
        /// </summary>
        /// <param name="P">位置情報(位置と時間の集合)</param>
        public void add(position P)
        {
            // A linear scan finds the smallest timestamp, and the strict comparison keeps the
            // first of equal ones, so a fresh buffer fills from index 0 upward; for example, after
            // one add into three empty slots the next add picks index 1.
            DateTime oldest = DateTime.MaxValue;
            int oldindex = 0;
            for (int i = 0; i < this.positions.Length; i++)
            {
                if (this.positions[i].t < oldest)
                {
                    oldest = this.positions[i].t;
                    oldindex = i;
                }
            }
            this.positions[oldindex] = P;
        }

        /// <summary>
        /// [  5/10/2016] 位置情報の数(タイムスタンプ以前は無効データ)
        /// </summary>
        public int count
        {
            get
            {
                // Counts only valid entries, whereas length counts every slot, empty or not.
                int n = 0;
                for (int i = 0; i < this.positions.Length; i++)
                {
                    if ((this.positions[i].t > DateTime.MinValue) && (this.positions[i].p.x >= 0) && (this.positions[i].p.y >= 0))
                        n++;
                }
                return n;
            }
        }

        /// <summary>
        /// [  5/10/2016] 位置情報の数を取得
        /// </summary>
        public int length
        {
            get { return this.positions.Length; }
        }

        /// <summary>
        /// [  5/10/2016] 最新の位置情報を一つ取得
        /// </summary>
        /// <returns>位置情報(位置と時間の集合)</returns>
        public position getnew()
        {
            DateTime newest = DateTime.MinValue;
            // newindex stays -1 only when every slot is at MinValue; coordinates are not checked
            // here, so the newest entry is returned even if it has negative coordinates.
            int newindex = -1;

            for (int i = 0; i < this.positions.Length; i++)
            {
                if (this.positions[i].t > newest)
                {
                    newest = this.positions[i].t;
                    newindex = i;
                }
            }
            if (newindex >= 0)
                return this.positions[newindex];
            else
                return new position(DateTime.Now, new point(-1, -1), 0);
        }


        /// <summary>
        /// [  5/10/2016] 位置情報の平均を取る(旧仕様)
        /// </summary>
        /// <returns>平均化した位置情報(位置と時間の集合)</returns>
        public position getaverageOld(Setting S)
        {
            // Plain arithmetic mean of x, y and dB over valid entries, stamped with the newest
            // valid time.
            int n = 0;
            DateTime newest = DateTime.MinValue;
            double sum_x = 0;
            double sum_y = 0;
            double sum_d = 0;

            for (int i = 0; i < this.positions.Length; i++)
            {
                if ((this.positions[i].t > DateTime.MinValue) && (this.positions[i].p.x >= 0) && (this.positions[i].p.y >= 0))
                {
                    n++;
                    sum_x += this.positions[i].p.x;
                    sum_y += this.positions[i].p.y;
                    sum_d += this.positions[i].dB;
                    if (this.positions[i].t > newest)
                    {
                        newest = this.positions[i].t;
                    }
                }
            }
            if (n > 0)
            {
                return new position(newest, new point(sum_x / n, sum_y / n), sum_d / n);
            }
            else
                return new position(DateTime.Now, new point(-1, -1), 0);
        }



        /// <summary>
        /// [  5/10/2016] 位置情報の平均を取る(第二次新仕様:加重平均) custom_rate はユーザーが明示的に指定
        /// </summary>
        /// <param name="S">操作設定</param>
        /// <param name="custom_rate">加重平均のレート</param>
        /// <param name="slicelevel">有効とする信号強度の下限</param>
        /// <returns>平均化した位置情報(位置と時間の集合)</returns>
        public position getaverage(Setting S, double custom_rate, double slicelevel)
        {
            double weight,diff,weightsum=0;
            double sum_x=0, sum_y=0, sum_d=0;
            TimeSpan timediff;
            DateTime newest = DateTime.MinValue;

            // A non-positive rate is reset to 1.0, which then selects the configured weightrate
            // below.
            if (custom_rate <= 0) custom_rate = 1.0;

            // newest is taken over every slot, including ones filtered out later, so the returned
            // time can belong to an entry that does not contribute to the average.
            for (int i = 0; i < this.positions.Length; i++)
            {
                if (this.positions[i].t > newest)
                {
                    newest = this.positions[i].t;
                }
            }

            if (newest != DateTime.MinValue)
            {
                // AverageSpan は秒なので msec になおす
                weight = S.current.AverageSpan * 1000;
                // A rate of exactly 1.0, whether passed in or produced by the reset, means the
                // configured weightrate is used; any other positive value replaces it.
                if (custom_rate == 1.0)
                    weight = weight * S.current.weightrate;
                else
                    weight = weight * custom_rate;
                
                for (int i = 0; i < this.positions.Length; i++)
                {
                    // Besides the validity test, entries weaker than slicelevel are dropped.
                    if ((this.positions[i].t > DateTime.MinValue)
                        && (this.positions[i].p.x >= 0)
                        && (this.positions[i].p.y >= 0)
                        && (this.positions[i].dB >= slicelevel))
                    {
                        timediff = newest - this.positions[i].t;
                        if (timediff >= new TimeSpan(0))
                        {
                            diff = timediff.TotalMilliseconds;
                            // 以下、加重平均
                            diff = diff / weight;
                            // Gaussian falloff exp(-(Δt/w)^2): with AverageSpan 2 s and rate 1, w
                            // is 2000 ms, so the newest entry weighs 1, one 2000 ms older about
                            // 0.37 and one 4000 ms older about 0.018.
                            diff = Math.Exp(-(diff * diff));
                            weightsum += diff;
                            sum_x += this.positions[i].p.x * diff;
                            sum_y += this.positions[i].p.y * diff;
                            sum_d += this.positions[i].dB * diff;
                        }
                    }
                }
            }
            // weightsum stays 0 when every slot is empty or no entry passed the filters, which
            // leads to the marker.
            if (weightsum > 0)
            {
                return new position(newest, new point(sum_x / weightsum, sum_y / weightsum), sum_d / weightsum);
            }
            else
                return new position(DateTime.Now, new point(-1, -1), 0);
        }
    }

}
