/*
 * Holds the program's user-facing text as pairs of string arrays, one Japanese and one English per
 * group of messages, and returns entries by index. It also wraps the Win32 MessageBeep call to
 * play system sounds. A caller passes a position and a Setting to the accessor for a group. The
 * accessor checks the position against the Japanese array, then reads S.current.english to choose
 * which array of the pair to return from. Positions are shared between the two arrays of a pair,
 * so an entry must sit at the same index in both. MSGBOX plays a sound and then shows a modal
 * message box with a fixed caption.
 */
using System;
using System.Runtime.InteropServices;

namespace StarTrek
{
    /// <summary>
    /// Every member is static, so the tables and accessors are used through the class name without
    /// creating an instance.
    /// </summary>
    public class MSG
    {
        /// <summary>
        /// Platform call into user32 that asks Windows to play the sound chosen by uType. The enum
        /// is marshalled as its 32-bit integer value, and the returned flag tells whether the
        /// request was accepted.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool MessageBeep(BeepType uType);
        /// <summary>
        /// Thin wrapper that drops MessageBeep's result, so a sound that cannot be played does not
        /// stop the caller; MSGBOX calls it before showing its text.
        /// </summary>
        public static void beep(BeepType BeepType)
        {
            MessageBeep(BeepType);
        }
        /// <summary>
        /// Sound identifiers passed unchanged to MessageBeep; each value below is its Win32 numeric
        /// code.
        /// </summary>
        public enum BeepType
        {
            /// <summary>
            /// -1 reaches MessageBeep as the all-ones 32-bit value 0xFFFFFFFF, which plays the
            /// plain speaker beep instead of a configured system sound.
            /// </summary>
            SimpleBeep = -1,
            /// <summary>
            /// The remaining members carry the Win32 MB_ sound codes: the default sound, then the
            /// hand, question, exclamation and asterisk sounds.
            /// </summary>
            MB_OK = 0x00000000,
            MB_ICONHAND = 0x00000010,
            MB_ICONQUESTION = 0x00000020,
            MB_ICONEXCLAMATION = 0x00000030,
            MB_ICONASTERISK = 0x00000040,
        }

        /// <summary>
        /// English text for main(); the trailing //n markers give indexes shared with maintxts.
        /// Empty strings hold positions that have no English text, so main returns an empty string
        /// for them when English is on. Removing one would shift every later entry out of step with
        /// the Japanese array.
        /// </summary>
        public static string[] maintxtsEN =
        {
            "", "",
            "VIDEO monitor", //2
            "GUIDE monitor",
            "Guide operation",
            "Auto guide",
            "",
            "Calibration", //7
            "",
            "Camera operation",//9
            "Setting",//10
            "",
            "",
            "",
            "",
            "Release",//15
            "",
            "Exposure",//17
            "Delay",
            "Shot",
            "Left MIN",//20
            "",
            "Times",//22
            "",
            "Manual operation", //24
            "<", "ACC", ">", "V", "A", "DEC+", "RA+", "RA-", "DEC-",
            "Search",
            "",
            " sec Average",
            "Y=",
            "",
            "X=",
            "LockON error",
            "dY =",
            "dX =",
            "",
            "File",
            "Select VIDEO source",
            "Select Control port",
            "Load settings",
            "Save setting as",
            "Save error log",
            "Save calibration data",
            "Close",
            "Setting",
            "VIDEO basic propertys",
            "VIDEO detail propertys",
            "Control propertys",
            "",
            "",
            "",
            "Open Calibration monitor",
            "Open Contol command monitor",
            "Version",
            "",
            "",
            "",
            "",
            "Manual guide",
            "",
            "Temp.",
            "Scope size",
            "Load completed.",
            "Save completed.",
            "sec Average",
            "NO VIDEP source available!",
            "NO Controller available!",
            "Communication error!",
            "NO Controller selected!",
            "Controller open error!",
            "not available",
            "Temperature measurement aborted.",
            "Waiting",
            "",
            "",
            "",
            "",
            "",
            "Check your HIGH speed drive OFF!",
            "Safety Warning",
            "Started",
            "Calibration",
            "Select Folder to save Calibration data",
            "NO Data available.",
            "EVAL",
            "LOCKON",
            "Control exceeded allowance ",
            "times. LOCKON has dissolved.",
            "\r\nrelease sequence also canceled.",
            "Creat Directry Error!",
            " Control log",
            "Time,Xstart,Ystart,Xend,Yend,Xdirection,Xdistance,Xtime,Xcompensation ,XBL,Xcommand,Xresult,Ydirection,Ydistance,Ytime,Ycompensation,YBL,Ycommand,Yresult",
            "NO ErrorLog available",
            "CreatDirectry Error!",
            "Resolution",
            "Use avwrage",
            "Use sample value",
            "\"Status 0:manual,1:auto,2:shutter ON,3:shutter OFF\"",
            "\"Order\",\"Time\",\"Xerror\",\"Yerror\",\"Temp\",\"Status\"",
            "NO VIDEO source selected.",
            "Setting will be initialized.(present setting should be lost.) Continue?",
            "Initialize settings",
            "Settings have Initialized.",
            "[METCALF method settings]",
            "Set P1",
            "Set P2",
            "Set Difference/Period",
            "Show settings",
            "Enabled METCALF",
            "Disabled METCALF",
            "Accept settings",
            "Return to setting",
            "Period value is needed!.",
            "NO privilege to raise process priority.",
            "Repeat,Shot,Times,OpenTime,CloseTime,Exposure,OpenTemp,CloseTemp",
            "LockON break",
            "Edit parameters",
            "Load existing paramwter",
            "Are you sure you terminate a-SGR?",
            "Crossbar",
            "TunerPin"
        };
        /// <summary>
        /// Japanese text for main(), and the array whose Length bounds main's index check. Example:
        /// main(2, S) returns the Japanese video-monitor label from here, or "VIDEO monitor" from
        /// maintxtsEN when S.current.english is true.
        /// </summary>
        public static string[] maintxts =
        {   
           "マウスの左ドラッグでスコープ移動を、ホイールでスコープ・サイズを変更します",
            "スコープ内の表示です",
            "ビデオモニタ",//2
            "ガイド星モニタ",//3
            "追尾操作",//4
            "自動ガイド",//5
            "自動ガイド・モードの開始・停止を行います（学習が完了している場合のみ有効です）",//6
            "ｷｬﾘﾌﾞﾚｰｼｮﾝ",//7
            "学習の開始・停止を行います（学習が成功すると自動ガイド・モードとなります）",//8
            "カメラ操作",//9
            "撮影設定",//10
            "自動ガイド開始時にレリーズ・シーケンスを開始します",//11
            "レリーズの繰り返し回数を設定します",//12
            "レリーズON時間を設定します",//13
            "各レリーズ間の休止時間を設定します",//14
            "レリーズ",//15
            "レリーズ・シーケンスを開始・停止します",//16
            "露出時間",//17
            "遅延",
            "撮影",
            "残り分",//20
            "インターバル(秒)",//21
            "枚数",//22
            "レリーズ・シーケンス開始時の遅延時間を設定します",//23
            "手動操作",//24
            "←", "ACC", "→", "↓", "↑", "DEC+", "RA+", "RA-", "DEC-",
            "ガイトサーチ",
            "最輝点が中心になる様スコープを移動します",
            " 秒移動平均",
            "Y=",
            "移動平均したスコープ内位置（自動追尾の対象）です",
            "X=",
            "ロックオン誤差",
            "⊿Y =",
            "⊿X =",
            "ガイド中の誤差を表示します",
            "ファイル",
            "ビデオ入力選択",
            "制御出力選択",
            "設定の読込",
            "設定の別名保存",
            "エラーログの保存",
            "学習データの保存",
            "閉じる",
            "設定",
            "ビデオの基本設定",
            "ビデオの詳細設定",
            "ガイド設定",
            "スコープの表示",
            "スコープ常時表示",
            "スコープ固定時非表示",
           "キャリブレーションモニタ",
            "制御コマンドモニタ",
            "バージョン",
            "設定ファイルの入力",
            "設定ファイルの出力先",
            "現在の測定温度",
            "スコープのサイズを変更します",
            "手動ガイド",
            "手動ガイトモードの開始・停止を行います(手動ガイド時には設定メニューが禁止されます)",
            "環境温度",//68
            "スコープサイズ",
           "読込み完了",
            "書込み完了",
            "秒移動平均",
            "有効なVIDEOソースがありません。",
            "有効な制御ポートがありません。",
            "通信エラーが発生しました。",
            "制御装置が選択されていません。",
            "制御装置がオープンできません。",
            "無効",
            "温度の計測を停止します。",
            "待機中",
            "中間\r\nインターバル",
            "撮影1",
            "撮影2",
            ")\r\n露出中",
            ")\r\nインターバル",
            "ハイスピードモードは解除してありますか？",
            "ご注意",
            "学習開始",
            "ｷｬﾘﾌﾞﾚｰｼｮﾝ",
            "フォルダを指定してください。",
            "データが初期化されていません。",
            "評価中",
            "LOCKON",
            "許容誤差を連続 ",
            "回オーバーしました。\r\nロックオンは解除されました。",
            "\r\nレリーズ・シーケンスは解除されました。",
            "ディレクトリの作成に失敗しました。\r\n制御データの出力は中止されました。",
            " 制御ログ",
            "時刻,X開始,Y開始,X終了,Y終了,X方向,X距離,X時間,X補正,XBL,X指令,X結果,Y方向,Y距離,Y時間,Y補正,YBL,Y指令,Y結果",
            "エラーログがありません。",
            "ディレクトリの作成に失敗しました。\r\nログの出力は中止されました。",
            "解像度",
            "移動平均使用",
            "サンプル値使用",
            "\"状態凡例 0:手動,1:自動,2:シャターON,3:シャターOFF\"",
            "\"順\",\"時刻\",\"X誤差\",\"Y誤差\",\"温度\",\"状態\"",
            "有効なVIDEOソースが選択されていません。",
            "現状の設定を破棄して,インストール直後の状態に戻します。実行しますか？",
            "設定の初期化",
            "設定を初期化しました",
            "【 メトカーフ法彗星追尾設定 】",
            "P1設定",
            "P2設定",
            "設定(相対位置・移動時間)",
            "設定の参照",
            "メトカーフ有効",
            "メトカーフ無効",
            "設定を完了",
            "再度設定へ",
            "設定が完了していません。移動時間が必要です。",
            "プロセスの優先度を変更する権限がありません。（管理者権限が必要です）",
            "繰返,撮影,枚数,開始時刻,終了時刻,露出時間,開始温度,終了温度",
            "LockON休止中",
            "パラメータの編集",
            "既存パラメータ使用",
            "α-SGRを終了していいですか？",
            "クロスバーの設定",
            "テレビ・チューナー",
       };

        /// <summary>
        /// English text for ctrl(), matched position by position with Controlortxts. Entries 9 to
        /// 12 are the ASCII direction marks shown where the Japanese array uses arrow glyphs.
        /// </summary>
        static string[] ControlortxtsEN = 
        {
"パスへのアクセスは拒否されました。",//0
"NO Controller available!",
"Controller has not responeded!",
"Controller has not responeded to command!",
"Guide star run out of scope!",//4
"EVAL",//5
"Calibration",
"Guide star touched frame. Evaluation aborted!",
"Irremovable direction was found. Uncontrolable!",
">",//9
"<",
"V",
"A",
"Directions of motion are not in pairs. Uncontrolable!",
"Evaluation finished unsuccessfully.\r\nCalibration has been dispose. Try again."//14
       };

       /// <summary>
       /// Japanese text for ctrl(); its Length is the bound that ctrl checks before either array is
       /// indexed.
       /// </summary>
       static string[] Controlortxts =
       {
           "パスへのアクセスは拒否されました。",
           "制御装置が見つかりません。",
            "制御装置が応答しません。",
            "制御装置が完了応答しません。",
            "スコープの内側にガイド星を入れてください。",
            "評価中",
            "ｷｬﾘﾌﾞﾚｰｼｮﾝ",
            "枠に接触します。補正に失敗しました。設定を見直してください。",
            "移動出来ない方向があります。コントロール不能です。",
            "→",
            "←",
            "↓",
            "↑",
            "移動方向がペアになっていません。コントロール不能です。",
            "ロックオン評価に失敗しました。\r\nキャリブレーションは破棄されます。\r\n再試行してください。"
       };

        /// <summary>
        /// English text for dscp(); the //n markers give the indexes callers pass, and they match
        /// DsCapturetxts.
        /// </summary>
        static string[] DsCapturetxtsEN =
        {
 "This application need DirectX ver 8.1 or later.",//0
"NO capture device available!",//1
"Failed to get VIDEO stream.\r\n",//2
"Failed to create capture device.\r\n",//3
"Failed to create FiterGraph.",//4
"Failed to create SampleGrabber.",//5
"Failed to get Interface.\r\n",//6
"Failed to setup FilterGraph.\r\nRestart is needed.",//7
"Image format is imcapturable.",//8
"Failed to Initialize VIDEO window.\r\n",//9
"フレームのキャプチャに失敗しました。続行できません。",
"Failed to capture a Frame.\r\n",//11
"Failed to despose Interface.\r\n",//12
        };
        /// <summary>
        /// Japanese text for dscp(), whose Length bounds the index that dscp accepts.
        /// </summary>
        static string[] DsCapturetxts =
        {
            "このソフトにはDirectX ver 8.1以上が必要です。",//0
       "利用可能なキャプチャデバイスが見つかりません。",
      "ビデオストリームを取得できません。\r\n",//2
            "キャプチャデバイスを生成できません。\r\n",//3
"FiterGraphを生成できません。",
"SampleGrabberを生成できません。",
            "インタフェース取得に失敗しました。\r\n",//6
            "FilterGraphの設定に失敗しました。\r\n再起動して下さい。",//7
            "キャプチャ不能なフォーマットです。",//8
            "ビデオウインドの初期化に失敗しました。\r\n",//9
            "フレームのキャプチャに失敗しました。続行できません。",
            "フレームのキャプチャに失敗しました。\r\n",//11
            "インタフェース廃棄に失敗しました。\r\n",//12
        };

        /// <summary>
        /// English text for sett(). The strings span several source lines but form one flat
        /// sequence, so each entry's index is its count from the start, and it must stay in step
        /// with Settingtxts.
        /// </summary>
        static string[] SettingtxtsEN =
        {
            "CANCEL","ACCEPT",
            "Capture interval","mSec","Sec","Moving Average period","unit(25msec)","Mini. control period","samples","Calbration sample","Track dark point","Sensitization factor","キャプチャ間隔以下は無効です。原則的にキャプチャ間隔の倍数を指定下さい。","sec","Control interval","Remote controller ID","Xaxis","Yaxis"
            ,"Period Threshold","unit(control period)","Chage Button style","pixels","Error allowance","times with above condition","Break count","not over 1.00","Backlash reduction rate","pixels","Pixel Threshold","neutral in 1.00","Static reduction rate","neutral 0.00","Dynamic reduction rate","select in 0-5","Remote controller ID","NO effect if blank","Logging Folder","ref",
            "Use thermometer","Temperature offset","difference from actual Temp","Weight factor for Moving Average","These will be effective after restart.","ratio between brightest and darkest.","Use error in Average"," Guide propertys"
,"unit(msec)","Unacceptable value detected!",""
,"integral multiple of Capture interval.","Select Folder to save error log."
,"width of weighted bell curve(close on simple average over 2)","Chage Background color","Raise Process priority"
,"Weight around guide star","Weight factor around guide star","close on flat in 100 and more peaky as smaller","Sample","Correct hot pixels","Get dark image"
,"Get completed.\r\nThis image will be effective after restart.","Dark image exists already. Replace it?","Dark Threshold","Bright Threshold"
,"This setting will be effective after restart.","NO dark image exists!","Retry after 'Correct hot pixels' disabled."
,"Correction data has not initialized\r\nRestart is needed to make this setting effective.","Show dark image","Conditions to break off LOCKON","Control","Guide","Log","Basic","Recovery count","Contrast Threshold","times without above condition"


        };
        /// <summary>
        /// Japanese text for sett(). The line breaks and leading commas are only layout, so
        /// inserting a string anywhere shifts every later index used by callers of sett().
        /// </summary>
        static string[] Settingtxts =
        {
             "中止","設定",
             "キャプチャ間隔","mSec","Sec","移動平均間隔","25mSec単位","手動最小制御時間","個","ｷｬﾘﾌﾞﾚｰｼｮﾝｻﾝﾌﾟﾙ","暗点を追尾","増感強度"
            
            ,"キャプチャ間隔以下は無効です。原則的にキャプチャ間隔の倍数を指定下さい。","秒","自動制御間隔","カスタムコードの設定 0-5","X軸","Y軸"
            ,"制御時間閾値","制御間隔単位","変形ボタンを使用","許容誤差(pixel)","ロックオンエラー","上記条件の連続回数","中止判定回数","１.00以下","バックラッシュ係数","pixel単位","ロックオン閾値","1.00で中立","静的低減率","0.00で中立","動的低減率","0-5 を指定","リモコンID","空白の場合は自動保存しない","ログを保存するフォルダ","参照"
            ,"温度計を使う","温度補正値","実測値との差","移動平均加重ファクタ","次回起動時から有効となる","最輝点と最暗点との間の比率","誤差表示に平均値を使う"," ガイド設定"
            ,"mSec単位","設定値が異常です。"
            ,"秒間隔","(キャプチャ間隔の整数倍)","フォルダを指定してください。"
            ,"加重となるベル・カーブの広がり（2以上ではほぼ単純平均となる）","赤系表示色使用","優先度を上げて実行"
            ,"ガイド星周りに加重する","ガイド星加重ファクタ","100でフラット数値が小さいほどピーキー","サンプル","ホットスポット補正を行う","ダークイメージを取得する"
            ,"取得完了しました。\r\n取得結果は再起動後有効となります。","既にダークイメージがあります。上書きしますか？","暗点サンプルレベル","輝点サンプルレベル"
            ,"設定を有効とするには再起動が必要です。","ダークイメージがありません。","ホットスポット補正を行わない状態にしてから、実行してください。"
            ,"補正データが初期化されていません。\r\n設定を有効とするには再起動が必要です。","ダークイメージを参照する","自動ガイドを中止する条件","制御パラメータ","ガイドパラメータ","ログパラメータ","基本パラメータ","回復判定回数","コントラスト低下閾値","上記条件外の連続回数"

        };

       /// <summary>
       /// English text for lean(); entries after the labels are the analysis messages, kept at the
       /// same positions as in LeanMontxts.
       /// </summary>
       static string[] LeanMontxtsEN =
        {
            "HOLD","RUN","SET","Backlash","backlashEND","D-reduce","X Dyn comp rate","Y Dyn comp rate","X speed","Y speed","direction",
            "msec","Pixel/sec","RA+","RA-","DEC+","DEC-","Common","Out count","Scale","Xfreerun","Yfreerun","V-Vector"
            ,"Calibration monitor"
            ,"Guide star run out of scope. unanalyzable!",
            "NO effective sample!",
            "Motion speed  are too slow to analyze!",
            "Effective samples are too few to analyze!",
            "Invalid sample data!"
        };
            /// <summary>
            /// Japanese text for lean(); its Length is the bound lean checks.
            /// </summary>
            static string[] LeanMontxts =
        {
            "停止","更新","変更","バックラッシュ","バックラッシュ端","動的補正","X動的補正率","Y動的補正率","X軸速度","Y軸速度","実方向"
            ,"mSec","Pixel/Sec","RA+","RA-","DEC+","DEC-","共通要素","エラーカウンタ","縮尺","XFreeRun","YFreeRun","速度ベクトル"
            ,"ｷｬﾘﾌﾞﾚｰｼｮﾝﾓﾆﾀ"
            ,"スコープ外に出ました。解析不能です。",
            "有効なサンプルがありません。",
            "移動速度が不足しています。",
            "有効な測定点が少なすぎます。",
            "データが異常です。"
        };

            /// <summary>
            /// English text for vers(), index-matched with Versiontxts.
            /// </summary>
            static string[] VersiontxtsEN =
        {
            "CLOSE","About this program","Controller revision ","Sample Optics Co. Ltd.","AUTO GUIDING SYSTEM FOR ASTROPHOTOGRAPHER","AUTO GUIDE CONTROLLER"
        };
            /// <summary>
            /// Japanese text for vers(); its Length bounds vers' index check.
            /// </summary>
            static string[] Versiontxts =
        {
            "閉じる","バージョン情報","制御装置リビジョン ",
            "サンプル光学株式会社","天体写真用オートガイドシステム","オートガイドコントローラ"
        };

            /// <summary>
            /// English text for mtcf(). The blank source lines are only layout: "P1 (start)" is
            /// index 3 and "Difference in pixel" is index 8, the same positions as in Metcalftxts.
            /// </summary>
            static string[] MetcalftxtsEN =
        {
            "METCALF settings","X","Y",

            "P1 (start)","P2 (end)",

            "Period in min","ACCEPT","CANCEL",

            "Difference in pixel"
        };
             static string[] Metcalftxts =
        {
            "メトカーフ法設定",
            "X","Y",
            "P1（開始位置）","P2（到達位置）",
            "移動時間 （分単位）","設\u3000定","中\u3000止",
            "相対ピクセル数"
        };

            /// <summary>
            /// English text for rels(), matched position by position with Releasetxts; the last
            /// entry is the notice about settings during a release sequence.
            /// </summary>
            static string[] ReleasetxtsEN =
        {
            "Camera settings","Release conditions","SHOT","Exposure(sec)","Times","Dark   comp.","Enable","Delay","Interval","sec","Repeat times","SYNC with Guide",
            "Use EOS's mirrorUP","Screen OFF for release","Use NIKON's Time mode","ACCEPT","CANCEL","Setting are forbidden during release sequence."
        };
            /// <summary>
            /// Japanese text for rels(); its Length bounds rels' index check.
            /// </summary>
            static string[] Releasetxts =
        {
            "撮影条件","シャッター条件",
            "撮影","露出時間（秒）","枚数","ダーク補正使用","有効","遅延時間","インターバル","秒","全体繰返回数","ガイドに同期",
            "EOSのミラーアップ機能を使う","レリーズ時画面OFF","ニコンのTimeモードレリーズを使う","設\u3000定","中\u3000止"
            ,"レリーズ・シーケンス中は設定変更できません。"
        };

        /// <summary>
        /// Plays the chosen sound first and then shows msg in a modal box with a fixed caption. The
        /// caller waits until the user closes the box.
        /// </summary>
        public static void MSGBOX(string msg, BeepType sound)
        {
            beep(sound);
            System.Windows.Forms.MessageBox.Show(msg, "α-SGR");
        }
        /// <summary>
        /// Returns entry msg_no of the main table in the language chosen by S.current.english, or
        /// an empty string when msg_no is out of range.
        /// </summary>
        public static string main(int msg_no, Setting S)
        {
            // The range comes from the Japanese array. An index outside it returns "" before S is
            // read, so a negative or too-large number does not throw here even when S is null.
            if (0 <= msg_no && msg_no < maintxts.Length)
            {
                // Language is read from S.current.english on every call, so changing the setting
                // affects the next lookup. When English is chosen, the same index is used in
                // maintxtsEN.
                if (S.current.english) return maintxtsEN[msg_no];
                return maintxts[msg_no];
            }
            return "";
        }
        /// <summary>
        /// Same lookup rule as main, over the controller message pair. Example: ctrl(9, S) returns
        /// "&gt;" in English and the right-arrow glyph otherwise.
        /// </summary>
        public static string ctrl(int msg_no, Setting S)
        {
            if (0 <= msg_no && msg_no < Controlortxts.Length)
            {
                if (S.current.english) return ControlortxtsEN[msg_no];
                return Controlortxts[msg_no];
            }
            return "";
        }
        /// <summary>
        /// Same lookup rule over the capture message pair. Indexes outside DsCapturetxts give an
        /// empty string.
        /// </summary>
        public static string dscp(int msg_no, Setting S)
        {
            if (0 <= msg_no && msg_no < DsCapturetxts.Length)
            {
                if (S.current.english) return DsCapturetxtsEN[msg_no];
                return DsCapturetxts[msg_no];
            }
            return "";
        }
        /// <summary>
        /// Same lookup rule over the settings text pair. The index is counted across the whole flat
        /// array, not per source line.
        /// </summary>
        public static string sett(int msg_no, Setting S)
        {
            if (0 <= msg_no && msg_no < Settingtxts.Length)
            {
                if (S.current.english) return SettingtxtsEN[msg_no];
                return Settingtxts[msg_no];
            }
            return "";
        }
        /// <summary>
        /// Same lookup rule over the calibration-monitor text pair, bounded by LeanMontxts.Length.
        /// </summary>
        public static string lean(int msg_no, Setting S)
        {
            if (0 <= msg_no && msg_no < LeanMontxts.Length)
            {
                if (S.current.english) return LeanMontxtsEN[msg_no];
                return LeanMontxts[msg_no];
            }
            return "";
        }
        /// <summary>
        /// Same lookup rule over the version-dialog text pair, bounded by Versiontxts.Length.
        /// </summary>
        public static string vers(int msg_no, Setting S)
        {
            if (0 <= msg_no && msg_no < Versiontxts.Length)
            {
                if (S.current.english) return VersiontxtsEN[msg_no];
                return Versiontxts[msg_no];
            }
            return "";
        }public static string mtcf(int msg_no, Setting S)
        {
            // Lookup for the Metcalf settings text, following the same rule. Example: index 1
            // returns "X" in either language, and any index outside Metcalftxts returns "".
            if (0 <= msg_no && msg_no < Metcalftxts.Length)
            {
                if (S.current.english) return MetcalftxtsEN[msg_no];
                return Metcalftxts[msg_no];
            }
            return "";
        }
        /// <summary>
        /// Same lookup rule over the release-settings text pair. The range is checked against
        /// Releasetxts before the English array is chosen.
        /// </summary>
        public static string rels(int msg_no, Setting S)
        {
            if (0 <= msg_no && msg_no < Releasetxts.Length)
            {
                if (S.current.english) return ReleasetxtsEN[msg_no];
                return Releasetxts[msg_no];
            }
            return "";
        }
    }
}
