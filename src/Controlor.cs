/*
 * Drives a two-axis guiding controller over a serial port from a WinForms form, and uses the guide
 * star's position in the captured picture to learn the mount's motion and then correct it.
 * Commands are written through send, which claims the form's shared portbusy flag and writes the
 * ASCII bytes built by getCommand. It then waits for a matching reply and, for timed moves, a
 * completion reply, and updates the direction button's colour and move state. LeanningWorker runs
 * the learning: a free-run sample, one continuous drive per direction with gotoInside bringing the
 * star back after each + drive, then adjust and a centring pass through moveTOpoint. moveTOpoint
 * splits the offset to the picture centre along the two learned directions that bracket it. It
 * runs XdriveWorker and YdriveWorker on separate threads sharing XDP and YDP, adding backlash
 * take-up and adapting speed factors from the measured residual.
 */
using System; // EventArgs して必要
using System.Windows.Forms; // Control して必要
using System.Threading;
using System.Diagnostics; // デバッグ用出力して必要

namespace StarTrek
{
    /// <summary>
    /// やどり制御班
    /// </summary>
    public class Controlor
    {
        /// <summary>
        /// Number of centring attempts LeanningWorker makes from the latest single star position;
        /// the loop ends earlier when the star is near the centre or a move fails.
        /// </summary>
        const int row_retry_limit = 50;
        /// <summary>
        /// Number of centring attempts made from the averaged star position after learning; the
        /// same value is also reused as the sleep interval in milliseconds of the polling loops in
        /// moveTOpoint and backlashCheck.
        /// </summary>
        const int avg_retry_limit = 25;

        /// <summary>
        /// Any timeunit of this value or more makes getCommand build the continuous-run form of a
        /// direction command, which is why the drive workers clamp timed moves to 99.
        /// </summary>
        private const int SW_ON = 100; // M100の時間単位1=10msにおいて1秒を意味する
        /// <summary>
        /// A negative timeunit builds the stop form of a direction command, tells send not to show
        /// error boxes, and clears the button's still state.
        /// </summary>
        private const int SW_OFF = -1;

        /// <summary>
        /// The owning form supplies the serial port, the shared portbusy flag, the direction
        /// buttons moveC, the learners LEAN, the position source P and the settings S used
        /// throughout.
        /// </summary>
        private main pForm; //スレッド以外はプロセスは呼び出し元のものが優先される

        /// <summary>
        /// X軸駆動用スレッドと結果管理
        /// </summary>
        private drive_params XDP;
        /// <summary>
        /// Y軸駆動用スレッドと結果管理
        /// </summary>
        private drive_params YDP;

        /// <summary>
        /// Backlash reduction rates used by moveTOpoint and backlashCheck; they start from the
        /// settings value and are scaled up or down by the dynamic correction in moveTOpoint.
        /// </summary>
        public double XBLreductrate;
        public double YBLreductrate;
        /// <summary>
        /// Counters of consecutive moves whose residual exceeded the threshold; a correction is
        /// applied only once a counter has reached DRtolerance, and the counter then resets to
        /// zero.
        /// </summary>
        int Xlastcal, Ylastcal;
        int XBLlastcal, YBLlastcal;

        /// <summary>
        /// Set while LeanningWorker centres from the latest single position, so that moveTOpoint
        /// skips its averaged residual measurement and factor correction.
        /// </summary>
        bool insttest = false;

        /// <summary>
        /// 傾きの単純平均
        /// </summary>
        double[] omega = new double[4];

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Controlor(main form)
        {
            this.pForm = form;

            // The X drive starts with learner LEAN[0] and the Y drive with LEAN[2]; moveTOpoint
            // replaces L with the pair it chooses for each move.
            XDP = new drive_params(this.pForm.XcontrolThread, this.pForm.LEAN[0], 0, false, null);
            YDP = new drive_params(this.pForm.YcontrolThread, this.pForm.LEAN[2], 0, false, null);

            // Both reduction rates start equal to the configured backlash reduction rate.
            this.XBLreductrate = pForm.S.current.BLreductrate;
            this.YBLreductrate = pForm.S.current.BLreductrate;            

        }

        /// <summary>
        /// Maps a direction button to the button of the opposite direction by its Name; any other
        /// name yields null.
        /// </summary>
        public Control get_opsitside(Control c)
        {
            switch (c.Name)
            {
                case "East": return pForm.West;
                case "West": return pForm.East;
                case "South": return pForm.North;
                case "North": return pForm.South;
                default: return null;
            }            
        }

        /// <summary>
        /// 方向ボタンにタイマタスクを割り当てて送信する
        /// </summary>
        /// <param name="c">方向ボタン</param>
        /// <param name="timeunit">時間</param>
        /// <returns></returns>
        public bool send(Control c , int timeunit )
        {
           // Records the button on its move_params so send(string, ...) can colour it and detach
           // it after the reply, and drops any thread reference held there.
           move_params p = pForm.getMP(c);
           p.send_control = c;
           p.command_interval = timeunit;
           p.th = null;      

            // The button's Name is used as the command word, so it must match one of the direction
            // cases in getCommand.
            return send(c.Name, timeunit);            
        }

        /// <summary>
        /// Disposes the current port with errors ignored, warns the user, and has the form build
        /// the port again.
        /// </summary>
        private void remake_port(object e)
        {
            try
            {
                this.pForm.COMport.Dispose();
            }
            catch
            {
                 
            }
               
            MSG.MSGBOX(MSG.ctrl(1, this.pForm.S), MSG.BeepType.MB_ICONEXCLAMATION);
            pForm.serialport();
        }

        /// <summary>
        /// 制御ダイアログ依頼したコマンドを送信する。自動割り込み用
        /// 共通出力線確保→待機状況確認→送信→応答チェック→共通出力線開放
        /// </summary>
        /// <param name="command">送信するコマンド文字列（大文字小文字問わず）</param>
        /// <param name="timeunit">時間パラメータ</param>
        /// <returns>戻りステート成功か失敗</returns>
        /// timeunit =-1のとき正当チェックの報告しないを意味する。
        /// note:このメソッドはviaTimer System.Windows.Forms.Timer から呼び出される為、
        /// try cachの中でもスレッド例外殺しが起こるので必ずPGFは書き込み後すぐに戻ること!
         /// 注意：このメソッドは呼び出したほうのスレッドで動く。(呼び出し先のメソッドでもスレッドを起こそうとして例外を起こすことがある現象が確認した)ため
        /// try処理して呼び出すこと。<br/>
        public bool send(String command, int timeunit)
        {
            bool ret = false;
            Control c = null;
            move_params mp = null;

           // A disconnected port is reopened once; openCOM reports through ret_openCOM, read after
           // a 100 ms pause, and a failure jumps straight to the cleanup at end_send.
           if (!pForm.COMport.IsOpen)
           {
               pForm.openCOM();  //C100をつなぎ直したときに再接続する。

               System.Threading.Thread.Sleep(100);
               ret = pForm.ret_openCOM;
               if (ret == false) goto end_send;
           }

            // Spins in 10 ms steps until portstatus claims the shared busy flag, so only one
            // caller writes at a time; the flag is released in the finally block below.
            while (!portstatus(true))
            {
                Thread.Sleep(10);
            }

            //この時点でポートは確保済

            bool DONOTSHOW = (timeunit < 0);

            // Built before the write, so the same bytes are also the pattern compared against the
            // controller's reply; for CHECK this call also greys the buttons and clears the X/Y
            // move state.
            byte[] b = getCommand(command, timeunit);
         

            // Only direction commands find a button; other commands such as LOCKON leave mp null,
            // so the colour and still handling here and at end_send is skipped.
            c = get_tarrget(command); // 送信先ボタンを求める

            

            if (c != null)
            {
                mp = pForm.getMP(c);
                // A continuous run (100 or more) marks the move as still active, so end_send keeps
                // the button red until a stop command clears it.
                if (timeunit >= 100)
                {
                    mp.still = true;
                }

                mp.send_control.BackColor = System.Drawing.Color.DarkRed;
            }

            try
            {
                // ret becomes true once the write returns; the reply check below then decides the
                // final result.
                pForm.COMport.Write(b, 0, b.Length);
                ret = true;

            }
            catch (UnauthorizedAccessException e)
            {
                remake_port(e);
            }
            catch (Exception e)
            {

                // An exception whose message equals the first control message text is treated as a
                // lost port and the port is rebuilt; other errors are shown unless timeunit was
                // negative.
                if (e.Message == MSG.ctrl(0, this.pForm.S))
                {
                    remake_port(e);
                }
                else if (DONOTSHOW == false)
                {
                    MSG.MSGBOX(e.ToString(), MSG.BeepType.MB_ICONHAND);
                }
                ret = false;
            }
            finally
            {
                portstatus(false);
            }

            if (ret)
            {
                // For CHECK the expected reply differs from the sent bytes, so the pattern is
                // rebuilt from the 100 form.
                if (command.ToUpper() == "CHECK")
                {
                    b = getCommand(command, 100);
                }
                

                // Polls every 10 ms, for up to one second, until the form reports a reply matching
                // b.
                long et = 1000 + Environment.TickCount; // 制御送信から制御応答が返るまで待機時間1秒
                while (et > Environment.TickCount)
                {
                    Thread.Sleep(10);

                    ret = pForm.responsed(b);
                    if (ret)
                    {
                        break;
                    }
                }

                if (ret == false)
                {
                    if (DONOTSHOW == false)
                    {
                        MSG.MSGBOX(MSG.ctrl(2, pForm.S) + "(" + command + ")", MSG.BeepType.MB_ICONEXCLAMATION);
                    }
                }
                else
                {
                    // Only timed moves of 1 to 99 units wait for a second reply; stops, continuous
                    // runs and negative timeunits return after the first reply.
                    if ((timeunit > 0) && (timeunit < 100) && (DONOTSHOW == false))
                    {

                        // The completion reply is the zero-timeunit form of the same command.
                        byte[] s = getCommand(command, 0);
                        // Example: with timeunit 40 and a minimumcontrolunit of 10, timeoutdly is
                        // 400 ms and the deadline becomes now + 400 + 40 + 1000, which allows 10
                        // percent plus one second beyond the expected run time.
                        long et2 = timeunit * pForm.minimumcontrolunit;
                        int timeoutdly = (int)et2;
                      

                        et2 += et2/10;
                        et2 +=1000;
                        et2 += Environment.TickCount;

                        // Waits out the expected run time first when it exceeds 100 ms, then polls
                        // for the completion reply until the deadline.
                        if (timeoutdly > 100 ) System.Threading.Thread.Sleep(timeoutdly); //モータが停止して応答が帰るまでの時間は送信とリンクしないため。
                                    
                        while (et2 > Environment.TickCount)
                        {
                            Thread.Sleep(10);

                            ret = pForm.responsed(s);
                            if (ret)
                            {
                                break;
                            }
                        }

                        // A missing completion reply for TEMPERLATURE produces no message.
                        if ((ret == false) && (command != "TEMPERLATURE"))
                        {
                            MSG.MSGBOX(MSG.ctrl(3, pForm.S), MSG.BeepType.MB_ICONEXCLAMATION);
                        } 
                    }
                }
            }

        end_send: // goto拡張でfinallyは抜けれないのでループの口に置く

            if (mp != null)
            {
                // A negative timeunit is a stop, so the move is no longer still and the button
                // returns to grey below.
                if (timeunit < 0)
                {
                    mp.still = false;
                }
                if (mp.still == false)
                {
                    if (mp.send_control != null)
                    {
                        mp.send_control.BackColor = System.Drawing.Color.DimGray;
                    }
                }

                // Stores the result on the move state and detaches the button, so the next send
                // through a button starts fresh.
                mp.controlThreadinfo = ret;
                mp.send_control = null;
            }

            // CHECK resets the colour of every direction button.
            if (command.ToUpper() == "CHECK")
            {
                foreach (Control q in pForm.moveC)
                {
                    q.BackColor = System.Drawing.Color.DimGray;
                }
            }

            // When a command monitor window is open, each send is logged with a millisecond
            // timestamp, the command, timeunit and result.
            if (pForm.CMDMON != null)
            {
                if (!pForm.CMDMON.IsDisposed)
                {
                    pForm.CMDMON.ADD(DateTime.Now.ToString("HH:mm:ss.fff") + " " + command + "(" + timeunit + ") " + ret);
                }
            }
            return ret;
        }

        /// <summary>
        /// Maps a case-insensitive command word and a time parameter to the ASCII bytes of a
        /// three-letter command plus carriage return; unknown words give an empty array.
        /// </summary>
        private byte[] getCommand(string command,  int dSec)
        {
            switch (command.ToUpper())
            {
                // CHECK has side effects here: it greys the buttons and clears both axes' still
                // flag and button, even when send calls it only to build the expected reply.
                case "CHECK":
                    BTclear();          //指令送信時だけ持ち主は消す
                    pForm.XMP.still = false;
                    pForm.XMP.send_control = null;
                    pForm.YMP.still = false;
                    pForm.YMP.send_control = null;
                    if (dSec >= 100)
                    {
                        return convert("iok\r");
                    }
                    else
                    {
                        return convert("ini\r");
                    }
                case "WEST":
                    // For each direction, 100 or more gives the continuous form, 1 to 99 a
                    // two-digit timed form, 0 the completion form, and a negative value the stop
                    // form.
                    if (dSec >= 100)
                    {
                        return convert("won\r");
                    }
                    else if (dSec > 0)
                    {
                        // Example: WEST with dSec 7 gives the text w07 followed by a carriage
                        // return.
                        return convert("w**\r".Replace("**", dSec.ToString("00")));
                    }
                    else if (dSec == 0)
                    {
                        return convert("wen\r");
                    }
                    else
                    {
                        return convert("wof\r");
                    }
                case "EAST":
                    if (dSec >= 100)
                    {
                        return convert("eon\r");
                    }
                    else if (dSec > 0)
                    {
                        return convert("e**\r".Replace("**", dSec.ToString("00")));
                    }
                    else if (dSec == 0)
                    {
                        return convert("een\r");
                    }
                    else
                    {
                        return convert("eof\r");
                    }
                case "NORTH":
                    if (dSec >= 100)
                    {
                        return convert("non\r");
                    }
                    else if (dSec > 0)
                    {
                        return convert("n**\r".Replace("**", dSec.ToString("00")));
                    }
                    else if (dSec == 0)
                    {
                        return convert("nen\r");
                    }
                    else
                    {
                        return convert("nof\r");
                    }
                case "SOUTH":
                    if (dSec >= 100)
                    {
                        return convert("son\r");
                    }
                    else if (dSec > 0)
                    {
                        return convert("s**\r".Replace("**", dSec.ToString("00")));
                    }
                    else if (dSec == 0)
                    {
                        return convert("sen\r");
                    }
                    else
                    {
                        return convert("sof\r");
                    }
                case "ACCELERATION ON":
                    return convert("aon\r");
                case "ACCELERATION OFF":
                    return convert("aof\r");
                case "RELEASE ON":
                    return convert("ron\r");
                case "RELEASE OFF":
                    return convert("rof\r");
                case "LOCKON":
                    return convert("lck\r");
                case "UNLOCK":
                    return convert("ulk\r");
                case "CUSTOM":
                    // The value is formatted with at least two digits, so values of 100 or more
                    // give three.
                    return convert("c**\r".Replace("**", dSec.ToString("00"))); //カスタムはチェックサムスキップが有る
                case "BYE":
                    return convert("bye\r");
                case "TEMPERLATURE":
                    // Zero selects the first temperature form and any other value the second.
                    if (dSec == 0)
                    {
                        return convert("txx\r");
                    }
                    else
                    {
                        return convert("tmp\r");
                    }
                case "VERSION":
                    return convert("vsn\r");
                default:
                    return convert("");
            }
        }

        /// <summary>
        /// ポートが空いているかどうか問う <br />
        /// 使用するためにポート状態を要求する。 <br />
        /// 使用する場合はポート開放を忘れないこと
        /// </summary>
        /// <returns>true:確保に成功した false:確保に失敗した（すでに誰か使用中である）</returns>
        private bool portstatus(bool allocate)
        {
            bool ret = false;
            // The lock makes the test-and-set of pForm.portbusy atomic among callers of this
            // instance; allocation succeeds only from free, and release only from busy.
            lock (this)
            {
                if (allocate) //ポート空き状態でないかどうか調べる
                {
                    if (!pForm.portbusy) //ポートが使えそうなら
                    {
                        pForm.portbusy = true;//ポートを占領する     
                        ret = true;//確保に成功                                
                    }
                }
                else      //ポート開放処理
                {
                    if (pForm.portbusy) //ポートが使用中なら
                    {
                        pForm.portbusy = false;//ポートを解放する     
                        ret = true;//開放に成功                                
                    }
                }
            }
            return ret;

        }

        /// <summary>
        /// アクティブ状態を表示したいボタンを求める
        /// </summary>
        /// <param name="name">名前</param>
        /// <returns></returns>
        private Control get_tarrget(string name)
        {
            // Case-insensitive match of the command word against the button names; the first match
            // wins.
            foreach (Control c in pForm.moveC)
            {
                if (c.Name.ToUpper() == name.ToUpper())
                {
                    return c;
                }
            }

            //見つからない場合null
            return null;
        }

        private void BTclear()
        {
            foreach (Control c in pForm.moveC)
            {
                c.BackColor = System.Drawing.Color.DimGray;
            }
        }

        /// <summary>
        /// 制御コマンドをシリアル送信するため
        ///  ASCIIバイトデータに変換します。
        /// </summary>
        /// <param name="command">制御コマンド</param>
        /// <returns>バイトデータ</returns>
        private byte[] convert(String command)
        {
            // The encoding object comes from the form.
            return pForm.asciiEncoding.GetBytes(command);
        }

        /// <summary>
        /// ガイディングランプが視界から期待する値以上出て行った元の位置
        /// </summary>
        /// <param name="margin">マージン相対比で指定</param>
        /// <param name="omit">除外する線番号（-1は除外なし）</param>
        /// <returns>線番号（0 はみ出してい居ない　1--4の線番号）</returns>
        private int OnTheLine(int margin, int omit)
        {

            // w and h are the last pixel indices inside the margin; example: a picture 640 pixels
            // wide with margin 10 gives w = 629, so a star at x = 635 reports edge 3.
            int w = pForm.CapturedPicBox.Width - 1 - margin;
            int h = pForm.CapturedPicBox.Height - 1 - margin;



            // Uses the latest single star position, not an average.
            point p = pForm.P.getnew().p;

            // Edges are tested in the order left 1, top 2, right 3, bottom 4, so a corner reports
            // the lower number; the omitted edge is skipped, and 0 or -1 skips none.
            if (p.x < margin && omit != 1) return 1;
            if (p.y < margin && omit != 2) return 2;
            if (p.x > w && omit != 3) return 3;
            if (p.y > h && omit != 4) return 4;
            return 0;
        }

        internal void LeanningWorker()
        {
            // Labels for the four direction learners in index order, followed by the free-run
            // stage at index 4.
            string[] D = { "RA-", "RA+", "DEC-", "DEC+", "FreeRun"};

            bool ret = false;

            int OnLine = pForm.S.current.LineWidth;

            int LastOnline = 0;
            int po = 0;

            // Lock-on is sent with timeunit 0 so send shows its errors; the result is not checked.
            send("lockon",0);

            // Greys the first five buttons of moveC.
            for (int i = 0; i <= 4; i++)  //テスト用
            {
                pForm.moveC[i].BackColor = System.Drawing.Color.DimGray;
            }

            // With a loaded calibration the learning runs are skipped, and only adjust and
            // centring run.
            if (pForm.load_CAL)
            {
                ret = true;
            }
            else
            {
                pForm.display(pForm.Leanning, D[4]);

               // Setting pForm.lean selects which learner collects star positions; 4 is free run
               // and 5 is used as stop.
               int lean = 4; //フリーランを最初にする

                pForm.lean = lean;
                // Waits until the free-run learner holds half of its point capacity, polling every
                // 100 ms and aborting if the star crosses an edge inset by LineWidth.
                while (pForm.LEAN[lean].B.P.count < (pForm.LEAN[lean].B.P.length/2))
                {

                    po = OnTheLine(OnLine, 0);
                    if (po > 0)
                    {
                        ret = false;

                        MSG.MSGBOX(MSG.ctrl(4, pForm.S), MSG.BeepType.MB_ICONEXCLAMATION);
                        goto end_Leanning;
                    }
                    Thread.Sleep(100);
                }

                pForm.lean = 5; //停止

                // freerun works out the drift of the star while no drive is applied.
                ret = pForm.LEAN[lean].freerun();

                if (ret == false) goto end_Leanning;

                //フリーランが cofig 内の Xfreerun , Yfreerun に格納された
                for (int i = 0; i <= 3; i++)
                {
                    // The four direction learners share the free-run drift so that later moves can
                    // subtract it.
                    pForm.LEAN[i].B.Xfreerun = pForm.LEAN[lean].B.Xfreerun;
                    pForm.LEAN[i].B.Yfreerun = pForm.LEAN[lean].B.Yfreerun;
                }

                for (int i = 0; i <= 3; i++) //学習
                {
                    //長辺100[px]　短辺権 20[px]  0.2　で学習100回　分割学習を試験的に2回行ったが、誤差計算で問題はなかった。

                    long restart = System.Environment.TickCount + (2 * pForm.S.current.CuptureInterval * pForm.LEAN[i].B.P.length);
                    // The deadline computed above allows twice CuptureInterval milliseconds per
                    // point of this learner's capacity.
                    pForm.display(pForm.Leanning, D[i]);

                    // Waits one control period before starting, so the previous stop has settled.
                    Thread.Sleep((int)(pForm.S.current.ControlPeriod * 1000));
                    // Starts a continuous run in direction i; it keeps running until the stop
                    // below.
                    ret = send(pForm.moveC[i], 100);

                    if (ret == false)
                    {
                        break; ; //start error
                    }

                    pForm.lean = i;    //学習する 
                    // Collects until the learner is full, the star reaches an edge other than the
                    // one it last touched, or the deadline passes.
                    while (pForm.LEAN[i].B.P.count < (pForm.LEAN[i].B.P.length ))
                    {

                    

                        po = OnTheLine(OnLine , LastOnline);

                        if (po > 0) break; //境界を越えたら抜ける
                        if (System.Environment.TickCount > restart) break; //学習点が揃わなければ

                     

                        Thread.Sleep(100);
                    }
                    // The edge touched is remembered so the next stage does not stop at once on
                    // that same edge.
                    LastOnline = po;
                  
                    pForm.lean = 5; //停止   
                    Console.Write(pForm.LEAN[i].B.direction.ToString() + ": ");

                    // SW_OFF stops the continuous run; its negative value also hides send's error
                    // boxes.
                    ret = send(pForm.moveC[i], SW_OFF); //運転停止

                    if (ret == false)
                    {
                        break; ; //close error
                    }


                    // analyze turns the collected points into the learner's speeds; a failure
                    // aborts learning.
                    ret = pForm.LEAN[i].analyze();       //学習点の修正 
                    if (ret == false)
                    {
                        break; ; //analyze error
                    }


                    //出線チェック　xx_D_ZZ yy_D_ZZ LeanPoints[i].xx[15], yy[15],const int D = 5,const int ZZ = 0
                    //BackLashでの出線チェックも兼ねる
                    if (i == 1 || i == 3)
                    {
                        // After each + direction (indices 1 and 3), the star is driven back with
                        // the matching − direction; po returns the edge touched, if any.
                        ret = gotoInside(i, LastOnline, ref po);
                        LastOnline = po; 
                    }

                    if (ret == false)
                    {
                        break; ; //出線/check error
                    }

                    Thread.Sleep(500);
                }
            }


            // ret is true here only if every stage succeeded or the calibration was loaded.
            if (ret)
            {
                // adjust classifies the learned directions; leaned is set only after it succeeds,
                // and moveTOpoint refuses to move without leaned.
                ret = adjust();
                if (ret)
                {
                    pForm.lockon_dB = 0;
                    pForm.display(pForm.Leanning, MSG.ctrl(5, pForm.S));
                    pForm.leaned = true;

                    // Coarse centring from single positions runs only for control periods of 2.5 s
                    // or less; insttest stops moveTOpoint from applying dynamic corrections during
                    // it.
                    if (pForm.S.current.ControlPeriod <= 2.5) //学習周期２．５secより長い場合は明るさ補正しない
                    {
                        insttest = true;
                        for (int i = 0; i < row_retry_limit; i++) //下限値へ移動させる
                        {
                            // Each attempt moves toward the centre and then tests the new latest
                            // position; 50 attempts without getting near leave ret false.
                            ret = moveTOpoint(this.pForm.CenterPoint, pForm.P.getnew().p);

                            if (ret == false) break;

                            ret = near_check(pForm.CenterPoint, pForm.P.getnew().p);
                            if(ret) break; 
                        }


                        insttest = false;
                        if (ret) Thread.Sleep((int)(pForm.S.current.ControlPeriod * 1000));//次の補正がかからないようにwait 
                       
                    }

                    if (ret)
                    {
                        // The brightness floor is the current average brightness times
                        // Contrast_rate; a drop below it ends the fine pass as a failure.
                        double limitdB = pForm.P.getaverage(pForm.S, 1, 0).dB * pForm.S.current.Contrast_rate;
                        for (int i = 0; i < avg_retry_limit; i++) //下限値へ移動させる
                        {
                            // Fine centring uses the averaged position and waits one control
                            // period after each move before measuring.
                            ret = moveTOpoint(this.pForm.CenterPoint, pForm.P.getaverage(pForm.S, 1, 0).p);
                            if (ret == false) break;
                            Thread.Sleep((int)(pForm.S.current.ControlPeriod * 1000));//次の補正がかからないようにwait 
                            position np = pForm.P.getaverage(pForm.S, 1, 0);
                            ret = (np.dB >= limitdB);
                            if(ret == false)  break;

                            ret = near_check(pForm.CenterPoint, np.p);
                            if(ret) break;
                        }
                    }

                    // Either centring pass failing shows one warning, and leaned ends false at
                    // end_Leanning.
                    if (ret == false)
                    {
                        MSG.MSGBOX(MSG.ctrl(14, this.pForm.S), MSG.BeepType.MB_ICONEXCLAMATION);
                    }

                }
            }

        // Reached after success, after any failure, and directly from the free-run abort.
        end_Leanning:

            pForm.leaned = ret;

            // On success the learning is saved unless it was loaded, the current average
            // brightness becomes the lock-on reference, and lock-on starts without waiting.
            if (pForm.leaned == true)
            {
                pForm.display(pForm.Leanning, MSG.ctrl(6, pForm.S));

                if(pForm.load_CAL == false )
                {
                    pForm.save_lean();
                }

                pForm.lockon_dB = pForm.P.getaverage(pForm.S, 1, 0).dB;

                pForm.Lock_ON_Click("No-wait",new System.EventArgs()); 

            }
            else
            {
                // On failure the learned state is cleared.
                pForm.LeanningClear();

            }

            // The loaded-calibration flag applies to one run only.
            pForm.load_CAL = false;
        }//void LeanningWorker()
   
        /// <summary>
        /// ロック済み モーター i を停止し、視野に戻る 
        /// 
        /// 停止までの挙動と速度を記録 
        /// </summary>
        /// <param name="i"></param>
        /// <param name="omitline">除外する線番号 OnTheLine Lineを参照  -1は除外なし</param>
        /// 注意：<see cref="LeanningWorker"/>メソッド中から呼び出すこと
        private bool gotoInside(int i, int omitline, ref int touchline)
        {
            // The star is driven back toward the centre with learner i - 1 after direction i was
            // learned; the run time is the offset divided by i - 1's learned speeds, treated as
            // milliseconds against TickCount, and the run fails if the star comes within one pixel
            // of an edge.
            const int line = 1;
            bool ret = true;
          
            //バックラッシュ処理

            position vp = pForm.P.getnew();
            // A negative coordinate means no valid star position.
            if (vp.p.x < 0 || vp.p.y < 0) return false; //学習点を復帰できません。


            point center = this.pForm.CenterPoint; //視野中心の座標

            double dx = (center.x - vp.p.x);
            double dy = (center.y - vp.p.y);

            // ox and oy are the times the reverse drive needs to cover the horizontal and vertical
            // offsets; each is set only when offset and speed have the same sign, and otherwise
            // stays 0.
            double vx = pForm.LEAN[i - 1].B.Xspeed;
            double vy = pForm.LEAN[i - 1].B.Yspeed;

            double ox = 0;
            double oy = 0;

            if (dx* vx > 0) ox = dx / vx;  //進行方向が一致しているときのみ
            if (dy* vy > 0) oy = dy / vy;  //進行方向が一致しているときのみ

            // pointY is where the star would be when it reaches the centre column after time ox,
            // and pointX where it would be when it reaches the centre row after oy; the time whose
            // end point lies closer to the centre is used. Example: with the star on the centre
            // row, dx = 50, vx = 0.1 and vy = 0.02 give ox = 500 and end 10 pixels off the row.
            point pointY = new point(center.x, vp.p.y + vy * ox);
            point pointX = new point(vp.p.x + vx * oy, center.y);

            double o = ox;
            if (distance(pointY, pForm.CenterPoint) > distance(pointX, pForm.CenterPoint)) o = oy;


            // A time of zero or less means the reverse drive cannot reach the centre, so no drive
            // is made.
            if (o > 0)
            {
                // Adds the backlash learned for direction i, scaled by the configured reduction
                // rate, because the reverse drive must first take up the slack.
                o += pForm.LEAN[i].B.backlash * pForm.S.current.BLreductrate; //バックラッシュ分を上乗せ


                // The same time limit as a learning run; a longer return drive is refused with a
                // warning.
                int tl = 2 * pForm.S.current.CuptureInterval * pForm.LEAN[i].B.P.length;
                if (o > tl)
                {
                    MSG.MSGBOX(MSG.ctrl(8, this.pForm.S), MSG.BeepType.MB_ICONEXCLAMATION);
                    return false;
                }

                // Marks direction i so that backlash is added the next time it drives.
                pForm.LEAN[i].B.backlashEnd = true; //バックラッシュをパスしない事にする


                ret = send(pForm.moveC[i - 1], 100);

                if (ret == false)
                {
                    return ret; ; //start error
                }

                //この間に視野に入ってくるか調べる
                long gi = ((long)(o)) + (System.Environment.TickCount);
                // Polls every 100 ms for o milliseconds; touching an edge other than omitline
                // stops the drive and fails.
                while (gi > System.Environment.TickCount)
                {
                    Thread.Sleep(100); //経過を見る
                    touchline = this.OnTheLine(line, omitline); //視野外に出て行った運転中の線を返す

                    if (touchline > 0)
                    {
                        send(pForm.moveC[i - 1], -1);//緊急停止 送信済み

                        MSG.MSGBOX(MSG.ctrl(7, this.pForm.S), MSG.BeepType.MB_ICONEXCLAMATION);//調整中、復帰する前に視界に移動し切った方位を
                        return false;
                    }
                }

                //自動停止タスクをキャンセルして明示的に止める                    
                ret = send(pForm.moveC[i - 1], -1);
            }
            else
            {
                // When no drive is needed, the reverse learner is marked instead.
                pForm.LEAN[i - 1].B.backlashEnd = true; //逆進済みにする;
            }
            return ret;
        }//void gotoInside(int i, int omitline, ref int touchline) {

        /// <summary>
        /// キー方向へ直交することを確かめる方向状態を確認する
        /// </summary>
        /// <returns></returns>
        bool adjust()
        {
            // Checks that each axis has learned speeds of both signs, records each direction's
            // angle in omega and its quadrant in actualdirection, then verifies the RA and DEC
            // pairs.
            double maxXspeed = double.MinValue;
            double minXspeed = double.MaxValue;

            double maxYspeed = double.MinValue;
            double minYspeed = double.MaxValue;

            bool ret = true;

            for (int i = 0; i <= 3; i++)
            {
                double spd;

                spd = pForm.LEAN[i].B.Xspeed;
                if (spd > maxXspeed) maxXspeed = spd;
                if (spd < minXspeed) minXspeed = spd;


                spd = pForm.LEAN[i].B.Yspeed;
                if (spd > maxYspeed) maxYspeed = spd;
                if (spd < minYspeed) minYspeed = spd;


                //傾きを角度に換算後、4D化
                pForm.LEAN[i].B.scale = pForm.scale; //動く速さを素早い演算用装填


                // omega is indexed by learner index; moveTOpoint reads it back through
                // B.direction.
                omega[i] = arcTan(pForm.LEAN[i].B.Xspeed, pForm.LEAN[i].B.Yspeed);

                // The quadrant code comes from get_4D: 0 around 0°, 2 around 90°, 1 around 180°,
                // and 3 for the rest.
                pForm.LEAN[i].B.actualdirection = get_4D(omega[i]); //スケール変更済み
            }

            //比較可能な状態にする
            if (omega[pForm.LEAN[get_direction(1)].B.direction] < 0) omega[pForm.LEAN[get_direction(1)].B.direction] += (2 * Math.PI);

            // The free-run learner also gets the current scale.
            pForm.LEAN[4].B.scale = pForm.scale; //フリーランもスケール変更済み

            // The product of the largest and smallest speed is negative only when one is positive
            // and the other negative; example: X speeds 0.1, -0.1, 0.01 and 0 give -0.01 and pass,
            // while four positive speeds fail.
            if ((maxXspeed * minXspeed >= 0) || (maxYspeed * minYspeed >= 0)) //各軸に正負両方向の速度が無ければエラー
            {
                ret = false;
                MSG.MSGBOX(MSG.ctrl(8, this.pForm.S), MSG.BeepType.MB_ICONEXCLAMATION); //ガイティングエラー対策しないと
            }
            else
            {
                // Each − direction learner receives the backlash value held by its + counterpart.
                pForm.LEAN[0].B.backlash = pForm.LEAN[1].B.backlash; //RA 副作用なし
                pForm.LEAN[2].B.backlash = pForm.LEAN[3].B.backlash; //DEC　副作用なし

                // Each button, in quadrant order, is labelled with its corner text.
                pForm.display(pForm.moveC[get_direction(0)], MSG.ctrl(9, this.pForm.S));  //左上
                pForm.display(pForm.moveC[get_direction(1)], MSG.ctrl(10, this.pForm.S)); //右上
                pForm.display(pForm.moveC[get_direction(2)], MSG.ctrl(11, this.pForm.S)); //左下
                pForm.display(pForm.moveC[get_direction(3)], MSG.ctrl(12, this.pForm.S)); //右下


                // Within each axis the two quadrant codes must differ by exactly one; example: RA-
                // in 0 and RA+ in 1 passes, while 0 and 2 fails.
                if ((Math.Abs(pForm.LEAN[0].B.actualdirection - pForm.LEAN[1].B.actualdirection) != 1)
                    || (Math.Abs(pForm.LEAN[2].B.actualdirection - pForm.LEAN[3].B.actualdirection) != 1))
                {
                    ret = false;
                    MSG.MSGBOX(MSG.ctrl(13, this.pForm.S), MSG.BeepType.MB_ICONEXCLAMATION); //注釈：交差角≠90度となっているかも・・
                }
            }


            return ret;
        }

        /// <summary>
        /// 最大 1.5PI , 最小 -0.5PI;
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <returns></returns>
        double arcTan(double X, double Y)
        {
            // Angle of the vector (X, Y) in the range -0.5π to 1.5π: X = 0 gives ±π/2 by the sign
            // of Y (Y = 0 gives +π/2), and a negative X adds π. Example: (-1, -1) gives π/4 + π =
            // 1.25π.
            if (X == 0) //垂直であることが確定しているから それとも Y > 0
            {
                if (Y < 0) return -(Math.PI / 2);
                return (Math.PI / 2);
            }
            else if (X < 0) return (Math.Atan(Y / X) + Math.PI);
            else return Math.Atan(Y / X);
        }

        /// <summary>
        /// XY方向の４つの方向を求める
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        int get_4D(double angle)
        {
            //Leane中ではまだ未採用だがConfig内には保存している 0=右上［RA-］　1=右下［DEC+］　2=左下［RA+］ 3=左上［DEC-］

            if (-(Math.PI * 0.25) < angle && angle <= Math.PI * 0.25) return 0;       //-45度 ～ < 45度
            // The first test gives 0 for (-45°, 45°]; example: 100°, about 1.75 rad, falls in
            // (45°, 135°] and gives 2.
            if (Math.PI * 0.25 < angle && angle <= Math.PI * 0.75) return 2;            // 45度 ～ < 135度
            // (135°, 225°] gives 1, the quadrant opposite 0.
            if (Math.PI * 0.75 < angle && angle <= ((Math.PI * 0.25) * 5)) return 1;    //135度 ～ < 225度
            // The remainder, (225°, 270°] and (-90°, -45°] for angles from arcTan, gives 3.
            return 3;                                                                 //225度 ～ < 315度

        }

        /// <summary>
        /// 2P間の距離
        /// </summary>
        /// <param name="p1">P1</param>
        /// <param name="p2">P2</param>
        /// <returns>距離 小数点以下すべて有効（誤差はデバイスの解像度に依存）</returns>
        private double distance(point p1, point p2)
        {
            double dx = p1.x - p2.x;
            double dy = p1.y - p2.y;

            return Math.Sqrt((dx*dx)+(dy*dy));
        }

        /// <summary>
        /// 2P中心に近いかどうか
        /// </summary>
        /// <param name="p1">P1</param>
        /// <param name="p2">P2</param>
        /// <returns>true:閾値以下の距離</returns>
        private bool near_check(point p1, point p2)
        {
            // Per-axis test, inclusive, against the dot thresholds divided by the form's scale.
            double dx = Math.Abs(p1.x - p2.x);
            double dy = Math.Abs(p1.y - p2.y);

            return (dx <= pForm.S.current.Xdotthreshold / this.pForm.scale) && (dy <= pForm.S.current.Ydotthreshold / this.pForm.scale);
        }

        /// <summary>
        ///  視野中心にガイディングランプを移動させる
        /// </summary>
        /// <param name="center">視野中心の座標</param>
        /// <param name="p">ガイディングランプの座標</param>
        /// <returns></returns>
        internal bool moveTOpoint(point center, point p)
        {
            // Returns false without moving if learning has not completed or the position is
            // invalid.
            bool ret = false;
            if (pForm.leaned == false) return ret;
            if (p.x < 0 || p.y < 0) return ret;

            controllog con = null;

            // A control log record is built only when logging is enabled; it collects start and
            // end offsets and each axis's distance, time and result.
            if (this.pForm.S.ControlLog)
            {
                con = new controllog();
                con.from = new point(p.x - center.x, p.y - center.y); //検証用
            }

            // Zero coordinates are rejected here as well.
            ret = (p.x > 0) && (p.y > 0);  

            if (ret) //位置の計算が可能なのか
            {
              
                Lean L1, L2;
                double V1, V2;

                // dx and dy point from the star to the centre, and atan is their angle in the same
                // range as omega.
                double dx = center.x - p.x;
                double dy = center.y - p.y;

                double x = dx;
                double y = dy;

                double atan = arcTan(dx, dy);


                //４方向から方向ベクトルが含まれているか求める


                //絶対的回転角度を比較
                double dirangel3 = omega[pForm.LEAN[get_direction(3)].B.direction];
                // Quadrant 3's angle is shifted into 0 to 2π so it can bound the third sector.
                if (dirangel3 < 0) dirangel3 += (2 * Math.PI);

                // Picks the two learned directions whose angles bracket atan, testing the sectors
                // quadrant 0 to 2, 2 to 1 and 1 to 3 in turn and falling back to 0 and 3; L1
                // drives through the X worker and L2 through the Y worker.
                if ((omega[pForm.LEAN[get_direction(0)].B.direction] < atan) && (atan <= omega[pForm.LEAN[get_direction(2)].B.direction])) //左上方向からの方向ベクトルが方向1,2 の間にはいって居るかどう調べる
                {
                    L1 = pForm.LEAN[get_direction(0)];
                    L2 = pForm.LEAN[get_direction(2)];
                }
                else if ((omega[pForm.LEAN[get_direction(2)].B.direction] < atan) && (atan <= omega[pForm.LEAN[get_direction(1)].B.direction])) //左方向からの方向ベクトルが方向1,2 の間にはいって居るかどう調べる
                {
                    L1 = pForm.LEAN[get_direction(1)];
                    L2 = pForm.LEAN[get_direction(2)];
                }
                else if ((omega[pForm.LEAN[get_direction(1)].B.direction] < atan) && (atan <= dirangel3)) //右下方向からの方向ベクトルが方向1,2 の間にはいって居るかどう調べる
                {
                    L1 = pForm.LEAN[get_direction(1)];
                    L2 = pForm.LEAN[get_direction(3)];
                }
                else //右上方向からの方向ベクトルが方向1,2 の間にはいって居る
                {
                    L1 = pForm.LEAN[get_direction(0)];
                    L2 = pForm.LEAN[get_direction(3)];
                }

                //それぞれの傾きをとって交点を求める
                if (L1.B.Xspeed != 0)
                {
                    // The offset is split along L1 and L2: a line with L1's slope through the star
                    // and a line with L2's slope through the centre meet at (ix, iy); x is the
                    // horizontal travel on L1 and y the vertical travel on L2.
                    double kL1_inv = L1.B.Yspeed / L1.B.Xspeed;

                    if (L2.B.Xspeed != 0)
                    {
                        double kL2_inv = L2.B.Yspeed / L2.B.Xspeed;

                        double bL1 = p.y - (kL1_inv * p.x);
                        double bL2 = center.y - (kL2_inv * center.x);

                        // Example: slope 0 for L1 and 10 for L2, star (100, 100) and centre (120,
                        // 120) give bL1 = 100, bL2 = -1080, ix = 118, iy = 100, so x = 18 and y =
                        // 20.
                        double ix = (bL1 - bL2) / (kL2_inv - kL1_inv);
                        double iy = ((kL2_inv * ix) + bL2);

                        x = ix - p.x;
                        y = center.y - iy;
                    }
                    else //k2が垂直だった場合
                    {
                        // When L2 is vertical, the meeting point lies on the centre column.
                        double ix = center.x;
                        double iy = kL1_inv * (center.x - p.x) + p.y;
                        x = ix - p.x;
                        y = center.y - iy;
                    }
                }
                else //ｋ1が垂直だった場合
                {
                    // When L1 is vertical, the raw offsets dx and dy are used unchanged.
                    double ix = center.x;
                    double iy = p.y;
                    x = ix - p.x;
                    y = center.y - iy;
                }


                double an = 0;
                double bn = 0;

                // Backlash time is added only for a direction flagged as reversing, scaled by that
                // axis's adaptive reduction rate.
                if (L1.B.backlashEnd) an = L1.B.backlash * this.XBLreductrate;
                if (L2.B.backlashEnd) bn = L2.B.backlash * this.YBLreductrate;

                // The larger backlash time is used for both axes, so the drift correction below
                // matches the longer run.
                if (an < bn) an = bn; //大きい方を使い2軸の同期を保養する
                // Subtracts the free-run drift expected during the backlash time.
                x -= L1.B.Xfreerun * an;
                y -= L2.B.Yfreerun * an;


                bool xtouch = false;
                bool ytouch = false;

                //閾値チェック、この閾値というのはAsync で直している時に
                //rowの方向に多き角度でぶれでいるのを防止するため
                xtouch = Math.Abs(x) < pForm.S.current.Xdotthreshold / this.pForm.scale;
                // An axis is bypassed only if its remaining distance is within the dot threshold
                // and its command length is under the configured threshold.
                ytouch = Math.Abs(y) < pForm.S.current.Ydotthreshold / this.pForm.scale;

                // Drive time is the distance over the learned speed, scaled by Vfactor and the
                // static rate. Example: x = 20 px, Xspeed 0.05, Vfactor 1 and Xstaticrate 1 give
                // V1 = 400, which is 40 units with a minimumcontrolunit of 10.
                V1 = L1.B.Vfactor * x / L1.B.Xspeed * this.pForm.S.current.Xstaticrate; // 指定距離を達成するための所要時間導出
                V2 = L2.B.Vfactor * y / L2.B.Yspeed * this.pForm.S.current.Ystaticrate; // 指定距離を達成するための所要時間導出

                //上下限値チェック
                xtouch &= ((int)(V1 / pForm.minimumcontrolunit) < pForm.S.current.Xthreshold);
                ytouch &= ((int)(V2 / pForm.minimumcontrolunit) < pForm.S.current.Ythreshold);


                //検証用
                if (con != null)
                {
                    con.Xaxis.direction = L1.B.direction;
                    con.Xaxis.distance = x;
                    con.Xaxis.time = V1;
                    con.Xaxis.vfactor = L1.B.Vfactor;

                    con.Yaxis.direction = L2.B.direction;
                    con.Yaxis.distance = y;
                    con.Yaxis.time = V2;
                    con.Yaxis.vfactor = L2.B.Vfactor;
                }


                //検証用　おわり

                //運転 
                ThreadCansel(XDP);
                // Any previous drive thread is aborted first; both axes then run at the same time
                // on fresh threads that share XDP and YDP.
                XDP.th = new Thread(new ThreadStart(XdriveWorker));
                XDP.L = L1;
                XDP.time = V1;
                XDP.Bypass = xtouch;
                XDP.ctrllog = con;
                try
                {
                    XDP.th.Start();
                }
                catch
                {
                    // A failed start leaves the thread not alive, so the wait below passes over it
                    // and the move fails.
                    XDP.returncode = false;
                }

                ThreadCansel(YDP);
                YDP.th = new Thread(new ThreadStart(YdriveWorker));
                YDP.L = L2;
                YDP.time = V2;
                YDP.Bypass = ytouch;
                YDP.ctrllog = con;
                try
                {
                    YDP.th.Start();
                }
                catch
                {
                    YDP.returncode = false;
                }
     

                // Polls every 25 ms until both worker threads finish.
                while ((XDP.th.IsAlive == true) || (YDP.th.IsAlive == true))
                {

                    //運転完了を待つ
                    System.Threading.Thread.Sleep(avg_retry_limit);
                }


                //運転完了
                ret =XDP.returncode && YDP.returncode;
                //検証用
                if (con != null)
                {
                    con.Xaxis.resulte = XDP.returncode;
                    con.Yaxis.resulte = YDP.returncode;
                }
                //検証用おわり

                if (ret)
                {
                    //改めて位置検出
                    position NEWP;
                    // Waits for a star position captured after the drives ended.
                    DateTime waitpoint = DateTime.Now;
                    do
                    {
                        Thread.Sleep(avg_retry_limit);
                        NEWP = pForm.P.getnew();
                        
                    } while (NEWP.t < waitpoint);

                    //移動量が無視出来るかテスト
                    if (insttest == false)
                    {
                        // Dynamic correction runs only outside coarse centring, and only for an
                        // axis that was driven and has a nonzero dynamic rate.
                        if (((!XDP.Bypass) && (pForm.S.current.Xdynamicrate != 0)) || ((!YDP.Bypass) && (pForm.S.current.Ydynamicrate != 0)))
                        {
                            //X軸またはY軸の動作量補正がかかる
                            int rt = (int)((pForm.S.current.AverageSpan * 1000) / pForm.S.current.CuptureInterval); //与えられた時間分のサンプル数を求める
                            // rt is the number of captures in AverageSpan seconds, and
                            // estimatetime is the part of it awaited before averaging over
                            // estimaterate.
                            long estimatetime = (long)(rt / pForm.S.current.estimaterate);

                            // Waits until the sample stream has passed that point after the new
                            // position.
                            waitpoint = NEWP.t.AddMilliseconds((double)(pForm.S.current.CuptureInterval * estimatetime)); //移動重心の期待値まで待つ
                            do
                            {
                                Thread.Sleep(avg_retry_limit);
                                NEWP = pForm.P.getnew();
                            } while (NEWP.t < waitpoint);

                            // Residuals are measured from the averaged position.
                            NEWP = pForm.P.getaverage(pForm.S, pForm.S.current.estimaterate, 0);

                            if ((NEWP.p.x > 0) && (NEWP.p.y > 0)) //今の星位置が計算ミスでないかどうか調べる
                            {
                                //実験用 平均の変化量が真値付近と近似している時は変化しないように最適化したい//効果薄
                                double movex = center.x - NEWP.p.x;  //後は1倍速分シフト分重心位置がずれる
                                // movex and movey are the distances still left to the centre after
                                // the move.
                                double movey = center.y - NEWP.p.y;  //どちらか一方の1秒移動分のみずらす
                                                                     //実験用　おわり

                                
                                if ((!XDP.Bypass) && ((Math.Abs(movex) > pForm.S.current.Xdotthreshold / this.pForm.scale)))
                                {

                                    double mst;

                                    // mst is the residual as a fraction of the offset before the
                                    // move, or 0 when there was no offset.
                                    if (dx == 0)
                                    {
                                        mst = 0.0D;
                                    }
                                    else
                                    {
                                        mst = movex / dx;
                                    }


                                    // When the previous move included backlash above BLtolerance,
                                    // the backlash reduction rate is corrected; otherwise the
                                    // speed factor is. Example: dx = 40 and movex = 10 give mst =
                                    // 0.25, and with Xdynamicrate 0.4 Vfactor is multiplied by
                                    // 1.1.
                                    if (XDP.lastBLend && (L1.B.backlash > pForm.S.current.BLtolerance))  //一つ前にBL補正が効いていたら ⇒　指定のBLを補正する
                                    {
                                        // The correction is applied only after DRtolerance
                                        // consecutive misses.
                                        if (XBLlastcal >= pForm.S.current.DRtolerance)
                                        {
                                            this.XBLreductrate *= (1d + (mst * pForm.S.current.Xdynamicrate * pForm.S.current.BLreductrate)); //効きが悪くなったら　BLkを修正減衰係数を大きくすることによってBL補正の効きをよくする
                                            XBLlastcal = 0;
                                        }
                                        else
                                        {
                                            XBLlastcal++;
                                        }
                                    }
                                    else
                                    {
                                        if (Xlastcal >= pForm.S.current.DRtolerance)
                                        {
                                            L1.B.Vfactor = L1.B.Vfactor * (1d + (mst * pForm.S.current.Xdynamicrate)); //運転速度を修正減衰係数で正規化   減衰工法
                                            Xlastcal = 0;
                                       }
                                        else
                                        {
                                            Xlastcal++;
                                        }
                                    }
                                }
                                else //動かなかったとき自動補正なし
                                {
                                    // A move that ended within the threshold, or was bypassed,
                                    // resets the relevant counter.
                                    if (XDP.lastBLend && (L1.B.backlash > pForm.S.current.BLtolerance))  //一つ前にBL補正が効いていたら ⇒　指定のBLを補正する
                                    {
                                        XBLlastcal = 0;
                                    }
                                    else
                                    {
                                        Xlastcal = 0;
                                    }
                                }


                                //-------------------------------------------------------------------------

                                if ((!YDP.Bypass) && (((Math.Abs(movey) > pForm.S.current.Ydotthreshold / this.pForm.scale))))
                                {
                                    // Mirrors the X axis using movey over dy, Ydynamicrate and the
                                    // Y counters.
                                    double mst;

                                    if (dy == 0)
                                    {
                                        mst = 0.0D;
                                    }
                                    else
                                    {
                                        mst = movey / dy;
                                    }

                                    if (YDP.lastBLend && (L2.B.backlash > pForm.S.current.BLtolerance))  //一つ前にBL補正が効いていたら ⇒　指定のBLを補正する
                                    {

                                        if (YBLlastcal >= pForm.S.current.DRtolerance)
                                        {
                                            this.YBLreductrate *= (1d + (mst * pForm.S.current.Ydynamicrate * pForm.S.current.BLreductrate));
                                            YBLlastcal = 0;
                                        }
                                        else
                                        {
                                            YBLlastcal++;
                                        }
                                    }
                                    else
                                    {

                                        if (Ylastcal >= pForm.S.current.DRtolerance)
                                        {
                                            L2.B.Vfactor = L2.B.Vfactor * (1d + (mst * pForm.S.current.Ydynamicrate));
                                            Ylastcal = 0;
                                        }
                                        else
                                        {
                                            Ylastcal++;
                                        }
                                    }
                                }
                                else
                                {

                                    if (YDP.lastBLend && (L2.B.backlash > pForm.S.current.BLtolerance))  //一つ前にBL補正が効いていたら ⇒　指定のBLを補正する
                                    {

                                        YBLlastcal = 0;
                                    }
                                    else
                                    {

                                        Ylastcal = 0;
                                    }

                                }
                            }

                            // ret is set true once the drives have succeeded; the correction does
                            // not change the result.
                            ret = true; //非常停止でなければ移動成功
                        }


                    }//if ( insttest==false )

                    //検証用
                    if (con != null)
                    {
                        // Logs the end offset.
                        con.to = new point(NEWP.p.x - center.x, NEWP.p.y - center.y);
                    }
                }//if ( ret )
            }//ret TARVISIBLE

            //検証用　Logging
            if(con != null) if (pForm.Control != null)
            {
                // The record is appended to the form's control log when one exists.
                pForm.Control.Add(con);
            }

        

            return ret;
        }//internal bool moveTOpoint(point center, point p)

        /// <summary>
        /// スレッドの存在するならキャンセルを送る
        /// </summary>
        /// <param name="DP"></param>
        void ThreadCansel(drive_params DP)
        {
            // Aborts a running drive thread and clears the reference; a finished thread is only
            // cleared.
            if (DP.th != null)
            {
                if (DP.th.IsAlive )
                {
                    DP.th.Abort();
                }
                DP.th = null;
            }
        }//void ThreadCansel(drive_params DP)


        /// <summary>
        /// X軸駆動 主にわくわくするタスク
        /// </summary>
        void XdriveWorker()
        {
            // Runs on its own thread: converts XDP.time into control units, adds backlash through
            // backlashCheck, clamps to 99 and sends a timed move in L1's direction; returncode
            // reports the result.
            bool ret = true;

           int t = (int)(XDP.time / pForm.minimumcontrolunit);


            // Skipped when bypassed or when the time is under one unit, leaving returncode true.
            if ((XDP.Bypass == false) && (t > 0))
            {
                ret = backlashCheck(ref XDP);
                if (ret)
                {
                    // Recomputed because backlashCheck may have added backlash to XDP.time.
                    t = (int)(XDP.time / pForm.minimumcontrolunit);
                    // 99 is the largest timed value; 100 would make getCommand build a continuous
                    // run.
                    if (t >= SW_ON) t = 99;
                    if (XDP.ctrllog != null) XDP.ctrllog.Xaxis.commandtime = t;
                    // The button is chosen by the learner's B.direction index.
                    if (t > 0) ret = send(pForm.moveC[XDP.L.B.direction], t);
                }
            }
            XDP.returncode = ret;
        }//void XdriveWorker()
        
        /// <summary>
        /// Y軸駆動 主にわくわくするタスク
        /// </summary>
        void YdriveWorker()
        {
            // Y counterpart of XdriveWorker, using YDP and the L2 learner.
            bool ret = true;

            int t = (int)(YDP.time / pForm.minimumcontrolunit);

            if ((YDP.Bypass == false) && (t > 0))
            {
                ret = backlashCheck(ref YDP);
                if (ret)
                {
                    t = (int)(YDP.time / pForm.minimumcontrolunit);
                    if (t >= 100) t = 99;
                    if (YDP.ctrllog != null) YDP.ctrllog.Yaxis.commandtime = t;
                    if (t > 0) ret = send(pForm.moveC[YDP.L.B.direction], t);
                }
            }
            YDP.returncode = ret;
        }//void YdriveWorker()
    
        /// <summary>
        /// バックラッシュ確認と補正
        /// </summary>
        /// <param name="DP"></param>
        /// <returns></returns>
        bool backlashCheck(ref drive_params DP)
        {
            // Adds backlash take-up for a direction flagged as reversing, then hands the flag to
            // the opposite direction.
            bool ret = true; //動いたかどうか調べるためのもの リターンコード

            // Remembers whether this move included backlash; moveTOpoint uses it to decide which
            // factor to correct.
            DP.lastBLend = DP.L.B.backlashEnd; 
            if (DP.L.B.backlashEnd)
            {

                double t = 0;

                // The X rate applies when DP equals XDP, and the Y rate otherwise.
                if (DP.Equals(XDP))
                {
                    t = DP.L.B.backlash * this.XBLreductrate;
                }
                else
                {
                    t = DP.L.B.backlash * this.YBLreductrate;
                }

                // If move plus backlash exceed 99 units, the backlash is taken up as a separate
                // continuous run of t ms before the timed move; otherwise it is folded into
                // DP.time. Example with unit 10: time 900 and t 200 split, while time 500 and t
                // 200 give 700.
                if ((DP.time + t ) > pForm.minimumcontrolunit *99) //リミット99を超える時
                {
                    if (DP.ctrllog != null)
                    {                        
                        if (DP.Equals(XDP))
                        {
                            DP.ctrllog.Xaxis.backlash = t;
                        }
                        else
                        {
                            DP.ctrllog.Yaxis.backlash = t;
                        }
                    }

                    ret = send(pForm.moveC[DP.L.B.direction], 100); //自動停止せする

                    if (ret)
                    {

                        //自動停止処理を待つ
                        //自動停止処理を待つ
                        long ti = (long)(t) + System.Environment.TickCount;
                        // Polls every 25 ms until t ms have passed, then stops.
                        while (ti > System.Environment.TickCount)
                        {
                            System.Threading.Thread.Sleep(avg_retry_limit);
                        }

                        //自動停止タスクをキャンセルして明示的にシングルでDouble pulse処理を行う
                        ret = send(pForm.moveC[DP.L.B.direction], SW_OFF);
                    }
                    

                }
                else
                {
                    DP.time = (DP.time + t);               //バックラッシュを制御回数に加算 
                }

                if (ret)
                {
                    // After a successful take-up, the reversal flag moves to the opposite
                    // direction.
                    backlashChange(DP);


                }
              
            }
            return ret; //guideingしてなくても事故にはならない
        }//bool backlashCheck(drive_params DP)

        void backlashChange(drive_params DP)
        {
            // This direction needs no backlash on its next move.
            DP.L.B.backlashEnd = false;

            //逆方向を求めて保存 
            int anti;
            // Quadrant codes 0 and 1, and 2 and 3, are paired as opposites.
            switch (DP.L.B.actualdirection)
            {
                case 0: anti = 1; break;
                case 1: anti = 0; break;
                case 2: anti = 3; break;
                default: anti = 2; break;
            }

            // The learner in the opposite quadrant is flagged, so its next drive adds backlash.
            pForm.LEAN[get_direction(anti)].B.backlashEnd = true;
        }//void backlashChange(drive_params DP)

        /// <summary>
        /// 操作ボタンから方向UD・RL（実数）を求める
        /// </summary>
        /// <param name="d">PictureBoxの座標</param>
        /// <remarks> 逆変換して座標を求める時は必ず、effective *-1 をする事と座標回転を忘れないこと</remarks>
        /// <returns>ガイディング方向（検出された方向）</returns>
        internal int get_direction(int d)
        {
            // Returns the index of the first learner whose quadrant code equals d.
            for (int i = 0; i <= 3; i++)
            {
                if (pForm.LEAN[i].B.actualdirection == d)
                {                    
                    return i;
                }
            }
            // With no match, the first learner is returned.
            return 0; //meybe safty code
        }//internal int get_direction(int d)

    } //end of main class
}
