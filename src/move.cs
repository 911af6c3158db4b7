/*
 * Holds small records for the move and logging code (move parameters, a receive buffer with a
 * write position, copied timestamped responses, error entries and release intervals), plus
 * BackPanel, which paints regions onto a 24-bit bitmap set as the form's Backpanel image.
 * BackPanel remembers the last erased region and the last line region, so each call repaints the
 * previous one in the base colour before recording the new one; the base colour follows the
 * current darkpoint setting.
 */
using System;
using System.IO.Ports;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace StarTrek{
//移動用の引数構造体
 class move_params {
    internal Thread th;				//コントロールを操作するスレッド
    internal Control send_control;	//送信に使用するコントロール
    internal int command_interval;	//前後のコマンドとの間隔(ミリ秒)
    internal bool still;			//装置を止める必要があるかどうか
    internal bool controlThreadinfo;//呼び出しスレッドが、コントロールを所有するスレッドかどうか
    internal move_params(Thread TH,Control C,int interval,bool Still){
      th=TH;
      send_control=C;
      command_interval=interval;
      still=Still;
      // Starts false, so callers must set it themselves when they run on the control's owning
      // thread.
      controlThreadinfo=false;
    }
  }

//Answer構造体
 class Answer {
    internal int pointer;//受信バッファへのポインタ
    internal byte[] text;//受信バッファ
    /// <summary>
    /// reslength fixes the buffer size; pointer starts at 0 as the next byte position to write.
    /// </summary>
    internal Answer(int reslength) {
      pointer=0;
      text=new byte[reslength];
    }
  }

//コマンド応答記録用構造体(ScanUp,ScanDown用)
 class response {
    internal DateTime t;//時刻
    internal byte[] ans;//応答
    internal response(DateTime time,byte[] Ans) {
      t=time;
      // Copies the bytes so later reuse of the caller's array does not change the record; a null
      // Ans throws here.
      ans=new byte[Ans.Length];
      for(int b=0;b<Ans.Length;b++){
	ans[b]=Ans[b];
      }
    }
  }

 //エラー記録用構造体
 class errorlog {
   internal int status;
   internal position pos;
   internal double temp;
   internal errorlog(int Status,position Pos,double Temp) {
     status=Status;
     pos=Pos;
     temp=Temp;
   }
 }

 //MIS開放記録用構造体
 class releaselog {
   internal int turn;
   internal int scene;
   internal int cut;
   internal DateTime open;//記録開始
   internal DateTime close;//記録終了
   internal Double period;//period=close-open (s)
   internal string opentemp;//記録開始時の温度
   internal string closetemp;//記録終了時の温度
   internal releaselog(string temp,int Turn,int Scene,int Cut) {
     open=DateTime.Now;
     turn=Turn;
     scene=Scene;
     cut=Cut;
     opentemp=temp;
   }
   /// <summary>
   /// Period is in seconds, for example an open at 10:00:00 and a close at 10:00:02.5 gives 2.5;
   /// until Close runs, close and period keep their default values.
   /// </summary>
   internal void Close(string temp) {
     close=DateTime.Now;
     period=(close-open).TotalSeconds;
     closetemp=temp;
   }
 }

 class BackPanel {
   private main pForm;
   private Color basecolor;//レンダリング前にクリアするときに輝度の低い方の色をいったん基板色で塗りつぶし、
                           //のちに必要な分を高輝度側の色でFillRegion()により重ね塗りする。
                           //そのため、クリアするたびに基板色で再び塗りつぶす必要があるが、高速化のため。
   private Color c=Color.Empty;//DrawLineの色記憶用
   private Graphics g;
   private Bitmap b;
   private Region r1;
   private Region r2;
       
   public BackPanel(main F){
     pForm=F;
     b=new Bitmap(F.Backpanel.Width,
		  F.Backpanel.Height,
		  System.Drawing.Imaging.PixelFormat.Format24bppRgb);
     F.Backpanel.Image=b;
     g=Graphics.FromImage(b);
     basecolor=F.S.current.darkpoint==true?Color.Black:Color.White;
     g.Clear(basecolor);
     // Empty regions, so the first DrawRectangle and DrawLine calls erase nothing.
     r1=new Region(new Rectangle(0,0,0,0));
     r2=new Region(new Rectangle(0,0,0,0));
     pForm.Backpanel.Invalidate();
   }

   public void Clear(Color c){
     g.Clear(c);
     pForm.Backpanel.Invalidate();
   }

   public void DrawRectangle(Region region){
     Color arg=pForm.S.current.darkpoint==true?Color.Black:Color.White;
     // When darkpoint flips, the whole bitmap is cleared to the new base colour, wiping everything
     // drawn so far.
     if(!basecolor.Equals(arg)){
       basecolor=arg;
       g.Clear(basecolor);
       pForm.Backpanel.Invalidate();
     }
     // Erasing happens only in a nonzero metcalfe mode; the new region is recorded either way and
     // is never filled with a highlight colour here.
     if(pForm.mtcf.metcalfemode!=0){
       //前回の線を基板色で塗りつぶし
       using(SolidBrush sb=new SolidBrush(basecolor)) g.FillRegion(sb,r1);

       //最新の線を基板色で塗りつぶし
       using(SolidBrush sb=new SolidBrush(basecolor)) g.FillRegion(sb,region);
     }

     //最新の領域を記録
     r1.Dispose();
     // Building a fresh Region and uniting into it keeps r1 separate from the caller's object.
     r1=new Region(new Rectangle(0,0,0,0));
     r1.Union(region);
   }

   public void DrawLine(Color color,Region region){
  
       //前回の線を基板色で塗りつぶし
       using(SolidBrush sb=new SolidBrush(basecolor)) g.FillRegion(sb,r2);
     
     //最新の線を所定色で塗りつぶし
     using(SolidBrush sb=new SolidBrush(color)) g.FillRegion(sb,region);
     //最新の領域を記録
     r2.Dispose();
     r2=new Region(new Rectangle(0,0,0,0));
     r2.Union(region);
       
     // The control is invalidated only on a colour change, so repeated drawing in the same colour
     // does not by itself refresh the display.
     if(!c.Equals(color)){
       pForm.Backpanel.Invalidate();
     }
     c=color;
   }
 }
}
