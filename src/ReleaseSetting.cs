/*
 * Lets the user edit the shooting conditions held in pForm.S.current: six exposure rows (open
 * time, count, dark correction, enabled), plus a delay, an interval, an overall repeat count and
 * four option checkboxes. The constructor builds the controls and swaps in localized text from
 * MSG.rels. Load then copies the current settings into the controls. The set button writes them
 * back and closes, but only while pForm.release has the DimGray back colour; otherwise it beeps
 * and shows a warning. The cancel button closes without writing anything.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
namespace StarTrek {
	public class ReleaseSetting : System.Windows.Forms.Form {
		private System.Windows.Forms.GroupBox	groupBox1;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.NumericUpDown delay_time1;
		private System.Windows.Forms.Label delay_label2;
		private System.Windows.Forms.Label delay_label1;
		private System.Windows.Forms.NumericUpDown delay_time2;
		private System.Windows.Forms.NumericUpDown rel_time1;
		private System.Windows.Forms.Label rel_label1;
		private System.Windows.Forms.NumericUpDown rel_count1;
		private System.Windows.Forms.CheckBox rel_dark1;
		private System.Windows.Forms.CheckBox rel_able1;
		private System.Windows.Forms.CheckBox rel_able2;
		private System.Windows.Forms.CheckBox rel_dark2;
		private System.Windows.Forms.NumericUpDown rel_count2;
		private System.Windows.Forms.NumericUpDown rel_time2;
		private System.Windows.Forms.Label rel_label2;
		private System.Windows.Forms.CheckBox rel_able3;
		private System.Windows.Forms.CheckBox rel_dark3;
		private System.Windows.Forms.NumericUpDown rel_count3;
		private System.Windows.Forms.NumericUpDown rel_time3;
		private System.Windows.Forms.Label rel_label3;
		private System.Windows.Forms.CheckBox rel_able4;
		private System.Windows.Forms.CheckBox rel_dark4;
		private System.Windows.Forms.NumericUpDown rel_count4;
		private System.Windows.Forms.NumericUpDown rel_time4;
		private System.Windows.Forms.Label rel_label4;
		private System.Windows.Forms.CheckBox rel_able5;
		private System.Windows.Forms.CheckBox rel_dark5;
		private System.Windows.Forms.NumericUpDown rel_count5;
		private System.Windows.Forms.NumericUpDown rel_time5;
		private System.Windows.Forms.Label rel_label5;
		private System.Windows.Forms.CheckBox rel_able6;
		private System.Windows.Forms.CheckBox rel_dark6;
		private System.Windows.Forms.NumericUpDown rel_count6;
		private System.Windows.Forms.NumericUpDown rel_time6;
		private System.Windows.Forms.Label rel_label6;
		private System.Windows.Forms.NumericUpDown total_count;
		private System.Windows.Forms.Label total_label;
		private System.Windows.Forms.CheckBox guide;
		private System.Windows.Forms.Label delay_label11;
		private System.Windows.Forms.Label delay_label21;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.CheckBox mirrorup;
		private System.Windows.Forms.CheckBox screenoff;
		private System.Windows.Forms.CheckBox NikonTime;
		private System.Windows.Forms.Label warning;
		/// <summary>
		/// Owning form: its S.current holds the settings read and written here, and the back colour
		/// of its release control decides whether saving is allowed.
		/// </summary>
		private main	pForm;
		private System.ComponentModel.Container components = null;

		public ReleaseSetting(main form) {
			pForm = form;
			InitializeComponent();
			// The warning appears as soon as the dialog opens, not only after a failed save
			// attempt.
			if(pForm.release.BackColor != Color.DimGray)
			{
				warning.Text = MSG.rels(17, pForm.S);
			}
			this.Text = MSG.rels(0, pForm.S);
			groupBox1.Text = MSG.rels(1, pForm.S);
			label10.Text = MSG.rels(3, pForm.S);
			label11.Text = MSG.rels(4, pForm.S);
			label12.Text = MSG.rels(5, pForm.S);
			label13.Text = MSG.rels(6, pForm.S);
			delay_label1.Text = MSG.rels(7, pForm.S);
			delay_label2.Text = MSG.rels(8, pForm.S);
			delay_label11.Text = MSG.rels(9, pForm.S);
			delay_label21.Text = MSG.rels(9, pForm.S);
			total_label.Text = MSG.rels(10, pForm.S);
			guide.Text = MSG.rels(11, pForm.S);
			mirrorup.Text = MSG.rels(12, pForm.S);
			screenoff.Text = MSG.rels(13, pForm.S);
			NikonTime.Text = MSG.rels(14, pForm.S);
			button1.Text = MSG.rels(15, pForm.S);
			button2.Text = MSG.rels(16, pForm.S);
			// Runs last, so it sees the controls with their localized text already set.
			if(pForm.S.current.shrink) Shrink.do_it(this);
		} // ReleaseSetting()

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The Name strings set here ("rel_time1", "rel_dark4" and so on) are what Load and
		/// button1_Click match against, so renaming a control silently drops it from the settings
		/// transfer.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReleaseSetting));
			this.delay_time1 = new System.Windows.Forms.NumericUpDown();
			this.delay_label2 = new System.Windows.Forms.Label();
			this.delay_label1 = new System.Windows.Forms.Label();
			this.delay_time2 = new System.Windows.Forms.NumericUpDown();
			this.rel_time1 = new System.Windows.Forms.NumericUpDown();
			this.rel_label1 = new System.Windows.Forms.Label();
			this.rel_count1 = new System.Windows.Forms.NumericUpDown();
			this.rel_dark1 = new System.Windows.Forms.CheckBox();
			this.rel_able1 = new System.Windows.Forms.CheckBox();
			this.rel_able2 = new System.Windows.Forms.CheckBox();
			this.rel_dark2 = new System.Windows.Forms.CheckBox();
			this.rel_count2 = new System.Windows.Forms.NumericUpDown();
			this.rel_time2 = new System.Windows.Forms.NumericUpDown();
			this.rel_label2 = new System.Windows.Forms.Label();
			this.rel_able3 = new System.Windows.Forms.CheckBox();
			this.rel_dark3 = new System.Windows.Forms.CheckBox();
			this.rel_count3 = new System.Windows.Forms.NumericUpDown();
			this.rel_time3 = new System.Windows.Forms.NumericUpDown();
			this.rel_label3 = new System.Windows.Forms.Label();
			this.rel_able4 = new System.Windows.Forms.CheckBox();
			this.rel_dark4 = new System.Windows.Forms.CheckBox();
			this.rel_count4 = new System.Windows.Forms.NumericUpDown();
			this.rel_time4 = new System.Windows.Forms.NumericUpDown();
			this.rel_label4 = new System.Windows.Forms.Label();
			this.rel_able5 = new System.Windows.Forms.CheckBox();
			this.rel_dark5 = new System.Windows.Forms.CheckBox();
			this.rel_count5 = new System.Windows.Forms.NumericUpDown();
			this.rel_time5 = new System.Windows.Forms.NumericUpDown();
			this.rel_label5 = new System.Windows.Forms.Label();
			this.rel_able6 = new System.Windows.Forms.CheckBox();
			this.rel_dark6 = new System.Windows.Forms.CheckBox();
			this.rel_count6 = new System.Windows.Forms.NumericUpDown();
			this.rel_time6 = new System.Windows.Forms.NumericUpDown();
			this.rel_label6 = new System.Windows.Forms.Label();
			this.total_count = new System.Windows.Forms.NumericUpDown();
			this.total_label = new System.Windows.Forms.Label();
			this.guide = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label13 = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.delay_label11 = new System.Windows.Forms.Label();
			this.delay_label21 = new System.Windows.Forms.Label();
			this.button2 = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.mirrorup = new System.Windows.Forms.CheckBox();
			this.screenoff = new System.Windows.Forms.CheckBox();
			this.NikonTime = new System.Windows.Forms.CheckBox();
			this.warning = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.delay_time1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.delay_time2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_time1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_count1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_count2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_time2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_count3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_time3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_count4)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_time4)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_count5)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_time5)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_count6)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_time6)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.total_count)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// delay_time1
			// 
			this.delay_time1.Location = new System.Drawing.Point(80, 232);
			this.delay_time1.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
			this.delay_time1.Name = "delay_time1";
			this.delay_time1.Size = new System.Drawing.Size(40, 19);
			this.delay_time1.TabIndex = 4;
			this.delay_time1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// delay_label2
			// 
			this.delay_label2.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.delay_label2.Location = new System.Drawing.Point(8, 256);
			this.delay_label2.Name = "delay_label2";
			this.delay_label2.Size = new System.Drawing.Size(72, 16);
			this.delay_label2.TabIndex = 2;
			this.delay_label2.Text = "インターバル";
			this.delay_label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// delay_label1
			// 
			this.delay_label1.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.delay_label1.Location = new System.Drawing.Point(8, 232);
			this.delay_label1.Name = "delay_label1";
			this.delay_label1.Size = new System.Drawing.Size(64, 16);
			this.delay_label1.TabIndex = 0;
			this.delay_label1.Text = "遅延時間";
			this.delay_label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// delay_time2
			// 
			this.delay_time2.Location = new System.Drawing.Point(80, 256);
			this.delay_time2.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
			this.delay_time2.Name = "delay_time2";
			this.delay_time2.Size = new System.Drawing.Size(40, 19);
			this.delay_time2.TabIndex = 5;
			this.delay_time2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// rel_time1
			// 
			this.rel_time1.Location = new System.Drawing.Point(72, 40);
			this.rel_time1.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
			this.rel_time1.Name = "rel_time1";
			this.rel_time1.Size = new System.Drawing.Size(56, 19);
			this.rel_time1.TabIndex = 7;
			this.rel_time1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// rel_label1
			// 
			this.rel_label1.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.rel_label1.Location = new System.Drawing.Point(16, 40);
			this.rel_label1.Name = "rel_label1";
			this.rel_label1.Size = new System.Drawing.Size(48, 16);
			this.rel_label1.TabIndex = 6;
			this.rel_label1.Text = "撮影１";
			// 
			// rel_count1
			// 
			this.rel_count1.Location = new System.Drawing.Point(144, 40);
			this.rel_count1.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
			this.rel_count1.Name = "rel_count1";
			this.rel_count1.Size = new System.Drawing.Size(40, 19);
			this.rel_count1.TabIndex = 8;
			this.rel_count1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// rel_dark1
			// 
			this.rel_dark1.Location = new System.Drawing.Point(208, 40);
			this.rel_dark1.Name = "rel_dark1";
			this.rel_dark1.Size = new System.Drawing.Size(16, 24);
			this.rel_dark1.TabIndex = 9;
			// 
			// rel_able1
			// 
			this.rel_able1.Location = new System.Drawing.Point(256, 40);
			this.rel_able1.Name = "rel_able1";
			this.rel_able1.Size = new System.Drawing.Size(16, 24);
			this.rel_able1.TabIndex = 10;
			// 
			// rel_able2
			// 
			this.rel_able2.Location = new System.Drawing.Point(256, 64);
			this.rel_able2.Name = "rel_able2";
			this.rel_able2.Size = new System.Drawing.Size(16, 24);
			this.rel_able2.TabIndex = 15;
			// 
			// rel_dark2
			// 
			this.rel_dark2.Location = new System.Drawing.Point(208, 64);
			this.rel_dark2.Name = "rel_dark2";
			this.rel_dark2.Size = new System.Drawing.Size(16, 24);
			this.rel_dark2.TabIndex = 14;
			// 
			// rel_count2
			// 
			this.rel_count2.Location = new System.Drawing.Point(144, 64);
			this.rel_count2.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
			this.rel_count2.Name = "rel_count2";
			this.rel_count2.Size = new System.Drawing.Size(40, 19);
			this.rel_count2.TabIndex = 13;
			this.rel_count2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// rel_time2
			// 
			this.rel_time2.Location = new System.Drawing.Point(72, 64);
			this.rel_time2.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
			this.rel_time2.Name = "rel_time2";
			this.rel_time2.Size = new System.Drawing.Size(56, 19);
			this.rel_time2.TabIndex = 12;
			this.rel_time2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// rel_label2
			// 
			this.rel_label2.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.rel_label2.Location = new System.Drawing.Point(16, 64);
			this.rel_label2.Name = "rel_label2";
			this.rel_label2.Size = new System.Drawing.Size(48, 16);
			this.rel_label2.TabIndex = 11;
			this.rel_label2.Text = "撮影２";
			// 
			// rel_able3
			// 
			this.rel_able3.Location = new System.Drawing.Point(256, 88);
			this.rel_able3.Name = "rel_able3";
			this.rel_able3.Size = new System.Drawing.Size(16, 24);
			this.rel_able3.TabIndex = 20;
			// 
			// rel_dark3
			// 
			this.rel_dark3.Location = new System.Drawing.Point(208, 88);
			this.rel_dark3.Name = "rel_dark3";
			this.rel_dark3.Size = new System.Drawing.Size(16, 24);
			this.rel_dark3.TabIndex = 19;
			// 
			// rel_count3
			// 
			this.rel_count3.Location = new System.Drawing.Point(144, 88);
			this.rel_count3.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
			this.rel_count3.Name = "rel_count3";
			this.rel_count3.Size = new System.Drawing.Size(40, 19);
			this.rel_count3.TabIndex = 18;
			this.rel_count3.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// rel_time3
			// 
			this.rel_time3.Location = new System.Drawing.Point(72, 88);
			this.rel_time3.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
			this.rel_time3.Name = "rel_time3";
			this.rel_time3.Size = new System.Drawing.Size(56, 19);
			this.rel_time3.TabIndex = 17;
			this.rel_time3.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// rel_label3
			// 
			this.rel_label3.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.rel_label3.Location = new System.Drawing.Point(16, 88);
			this.rel_label3.Name = "rel_label3";
			this.rel_label3.Size = new System.Drawing.Size(48, 16);
			this.rel_label3.TabIndex = 16;
			this.rel_label3.Text = "撮影３";
			// 
			// rel_able4
			// 
			this.rel_able4.Location = new System.Drawing.Point(256, 112);
			this.rel_able4.Name = "rel_able4";
			this.rel_able4.Size = new System.Drawing.Size(16, 24);
			this.rel_able4.TabIndex = 25;
			// 
			// rel_dark4
			// 
			this.rel_dark4.Location = new System.Drawing.Point(208, 112);
			this.rel_dark4.Name = "rel_dark4";
			this.rel_dark4.Size = new System.Drawing.Size(16, 24);
			this.rel_dark4.TabIndex = 24;
			// 
			// rel_count4
			// 
			this.rel_count4.Location = new System.Drawing.Point(144, 112);
			this.rel_count4.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
			this.rel_count4.Name = "rel_count4";
			this.rel_count4.Size = new System.Drawing.Size(40, 19);
			this.rel_count4.TabIndex = 23;
			this.rel_count4.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// rel_time4
			// 
			this.rel_time4.Location = new System.Drawing.Point(72, 112);
			this.rel_time4.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
			this.rel_time4.Name = "rel_time4";
			this.rel_time4.Size = new System.Drawing.Size(56, 19);
			this.rel_time4.TabIndex = 22;
			this.rel_time4.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// rel_label4
			// 
			this.rel_label4.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.rel_label4.Location = new System.Drawing.Point(16, 112);
			this.rel_label4.Name = "rel_label4";
			this.rel_label4.Size = new System.Drawing.Size(48, 16);
			this.rel_label4.TabIndex = 21;
			this.rel_label4.Text = "撮影４";
			// 
			// rel_able5
			// 
			this.rel_able5.Location = new System.Drawing.Point(256, 136);
			this.rel_able5.Name = "rel_able5";
			this.rel_able5.Size = new System.Drawing.Size(16, 24);
			this.rel_able5.TabIndex = 30;
			// 
			// rel_dark5
			// 
			this.rel_dark5.Location = new System.Drawing.Point(208, 136);
			this.rel_dark5.Name = "rel_dark5";
			this.rel_dark5.Size = new System.Drawing.Size(16, 24);
			this.rel_dark5.TabIndex = 29;
			// 
			// rel_count5
			// 
			this.rel_count5.Location = new System.Drawing.Point(144, 136);
			this.rel_count5.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
			this.rel_count5.Name = "rel_count5";
			this.rel_count5.Size = new System.Drawing.Size(40, 19);
			this.rel_count5.TabIndex = 28;
			this.rel_count5.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// rel_time5
			// 
			this.rel_time5.Location = new System.Drawing.Point(72, 136);
			this.rel_time5.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
			this.rel_time5.Name = "rel_time5";
			this.rel_time5.Size = new System.Drawing.Size(56, 19);
			this.rel_time5.TabIndex = 27;
			this.rel_time5.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// rel_label5
			// 
			this.rel_label5.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.rel_label5.Location = new System.Drawing.Point(16, 136);
			this.rel_label5.Name = "rel_label5";
			this.rel_label5.Size = new System.Drawing.Size(48, 16);
			this.rel_label5.TabIndex = 26;
			this.rel_label5.Text = "撮影５";
			// 
			// rel_able6
			// 
			this.rel_able6.Location = new System.Drawing.Point(256, 160);
			this.rel_able6.Name = "rel_able6";
			this.rel_able6.Size = new System.Drawing.Size(16, 24);
			this.rel_able6.TabIndex = 35;
			// 
			// rel_dark6
			// 
			this.rel_dark6.Location = new System.Drawing.Point(208, 160);
			this.rel_dark6.Name = "rel_dark6";
			this.rel_dark6.Size = new System.Drawing.Size(16, 24);
			this.rel_dark6.TabIndex = 34;
			// 
			// rel_count6
			// 
			this.rel_count6.Location = new System.Drawing.Point(144, 160);
			this.rel_count6.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
			this.rel_count6.Name = "rel_count6";
			this.rel_count6.Size = new System.Drawing.Size(40, 19);
			this.rel_count6.TabIndex = 33;
			this.rel_count6.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// rel_time6
			// 
			this.rel_time6.Location = new System.Drawing.Point(72, 160);
			this.rel_time6.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
			this.rel_time6.Name = "rel_time6";
			this.rel_time6.Size = new System.Drawing.Size(56, 19);
			this.rel_time6.TabIndex = 32;
			this.rel_time6.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// rel_label6
			// 
			this.rel_label6.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.rel_label6.Location = new System.Drawing.Point(16, 160);
			this.rel_label6.Name = "rel_label6";
			this.rel_label6.Size = new System.Drawing.Size(48, 16);
			this.rel_label6.TabIndex = 31;
			this.rel_label6.Text = "撮影６";
			// 
			// total_count
			// 
			this.total_count.Location = new System.Drawing.Point(256, 232);
			this.total_count.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
			this.total_count.Name = "total_count";
			this.total_count.Size = new System.Drawing.Size(40, 19);
			this.total_count.TabIndex = 37;
			this.total_count.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.total_count.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// total_label
			// 
			this.total_label.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.total_label.Location = new System.Drawing.Point(144, 232);
			this.total_label.Name = "total_label";
			this.total_label.Size = new System.Drawing.Size(104, 16);
			this.total_label.TabIndex = 36;
			this.total_label.Text = "全体繰返回数";
			this.total_label.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// guide
			// 
			this.guide.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.guide.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.guide.Location = new System.Drawing.Point(144, 256);
			this.guide.Name = "guide";
			this.guide.Size = new System.Drawing.Size(136, 24);
			this.guide.TabIndex = 38;
			this.guide.Text = "ガイドに同期";
			this.guide.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label13);
			this.groupBox1.Controls.Add(this.label12);
			this.groupBox1.Controls.Add(this.label11);
			this.groupBox1.Controls.Add(this.label10);
			this.groupBox1.Controls.Add(this.rel_able5);
			this.groupBox1.Controls.Add(this.rel_label2);
			this.groupBox1.Controls.Add(this.rel_able4);
			this.groupBox1.Controls.Add(this.rel_dark4);
			this.groupBox1.Controls.Add(this.rel_count4);
			this.groupBox1.Controls.Add(this.rel_time4);
			this.groupBox1.Controls.Add(this.rel_time5);
			this.groupBox1.Controls.Add(this.rel_label5);
			this.groupBox1.Controls.Add(this.rel_count1);
			this.groupBox1.Controls.Add(this.rel_dark1);
			this.groupBox1.Controls.Add(this.rel_label4);
			this.groupBox1.Controls.Add(this.rel_label1);
			this.groupBox1.Controls.Add(this.rel_able6);
			this.groupBox1.Controls.Add(this.rel_dark6);
			this.groupBox1.Controls.Add(this.rel_count6);
			this.groupBox1.Controls.Add(this.rel_able2);
			this.groupBox1.Controls.Add(this.rel_time6);
			this.groupBox1.Controls.Add(this.rel_label6);
			this.groupBox1.Controls.Add(this.rel_time2);
			this.groupBox1.Controls.Add(this.rel_time1);
			this.groupBox1.Controls.Add(this.rel_dark2);
			this.groupBox1.Controls.Add(this.rel_able1);
			this.groupBox1.Controls.Add(this.rel_label3);
			this.groupBox1.Controls.Add(this.rel_time3);
			this.groupBox1.Controls.Add(this.rel_count5);
			this.groupBox1.Controls.Add(this.rel_count2);
			this.groupBox1.Controls.Add(this.rel_able3);
			this.groupBox1.Controls.Add(this.rel_dark3);
			this.groupBox1.Controls.Add(this.rel_count3);
			this.groupBox1.Controls.Add(this.rel_dark5);
			this.groupBox1.Location = new System.Drawing.Point(8, 24);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(296, 192);
			this.groupBox1.TabIndex = 39;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "シャッター条件";
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(248, 24);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(40, 16);
			this.label13.TabIndex = 39;
			this.label13.Text = "有効";
			// 
			// label12
			// 
			this.label12.Font = new System.Drawing.Font("MS UI Gothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label12.Location = new System.Drawing.Point(192, 16);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(56, 24);
			this.label12.TabIndex = 38;
			this.label12.Text = "ダーク補正使用";
			this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(144, 24);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(40, 16);
			this.label11.TabIndex = 37;
			this.label11.Text = "回数";
			this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(64, 24);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(80, 16);
			this.label10.TabIndex = 36;
			this.label10.Text = "開放時間（秒）";
			// 
			// delay_label11
			// 
			this.delay_label11.Location = new System.Drawing.Point(120, 240);
			this.delay_label11.Name = "delay_label11";
			this.delay_label11.Size = new System.Drawing.Size(24, 16);
			this.delay_label11.TabIndex = 40;
			this.delay_label11.Text = "秒";
			// 
			// delay_label21
			// 
			this.delay_label21.Location = new System.Drawing.Point(120, 264);
			this.delay_label21.Name = "delay_label21";
			this.delay_label21.Size = new System.Drawing.Size(24, 16);
			this.delay_label21.TabIndex = 41;
			this.delay_label21.Text = "秒";
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(176, 360);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(80, 24);
			this.button2.TabIndex = 43;
			this.button2.Text = "中　止";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(72, 360);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(80, 24);
			this.button1.TabIndex = 42;
			this.button1.Text = "設　定";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// mirrorup
			// 
			this.mirrorup.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.mirrorup.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.mirrorup.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.mirrorup.Location = new System.Drawing.Point(72, 280);
			this.mirrorup.Name = "mirrorup";
			this.mirrorup.Size = new System.Drawing.Size(208, 24);
			this.mirrorup.TabIndex = 84;
			this.mirrorup.TabStop = false;
			this.mirrorup.Text = "EOSのミラーアップ機能を使う";
			this.mirrorup.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// screenoff
			// 
			this.screenoff.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.screenoff.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.screenoff.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.screenoff.Location = new System.Drawing.Point(72, 304);
			this.screenoff.Name = "screenoff";
			this.screenoff.Size = new System.Drawing.Size(208, 24);
			this.screenoff.TabIndex = 86;
			this.screenoff.TabStop = false;
			this.screenoff.Text = "レリーズ時画面OFF";
			this.screenoff.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// NikonTime
			// 
			this.NikonTime.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.NikonTime.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.NikonTime.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.NikonTime.Location = new System.Drawing.Point(72, 328);
			this.NikonTime.Name = "NikonTime";
			this.NikonTime.Size = new System.Drawing.Size(208, 24);
			this.NikonTime.TabIndex = 87;
			this.NikonTime.TabStop = false;
			this.NikonTime.Text = "NIKONのTimeモードレリーズを使う";
			this.NikonTime.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// warning
			// 
			this.warning.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.warning.ForeColor = System.Drawing.SystemColors.HotTrack;
			this.warning.Location = new System.Drawing.Point(16, 8);
			this.warning.Name = "warning";
			this.warning.Size = new System.Drawing.Size(280, 16);
			this.warning.TabIndex = 88;
			this.warning.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// ReleaseSetting
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.SystemColors.ControlLight;
			this.ClientSize = new System.Drawing.Size(314, 399);
			this.Controls.Add(this.warning);
			this.Controls.Add(this.NikonTime);
			this.Controls.Add(this.mirrorup);
			this.Controls.Add(this.screenoff);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.delay_label21);
			this.Controls.Add(this.delay_label11);
			this.Controls.Add(this.guide);
			this.Controls.Add(this.total_count);
			this.Controls.Add(this.total_label);
			this.Controls.Add(this.delay_time2);
			this.Controls.Add(this.delay_time1);
			this.Controls.Add(this.delay_label2);
			this.Controls.Add(this.delay_label1);
			this.Controls.Add(this.groupBox1);
			this.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ReleaseSetting";
			this.Text = "撮影条件の設定";
			this.Load += new System.EventHandler(this.ReleaseSetting_Load);
			((System.ComponentModel.ISupportInitialize)(this.delay_time1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.delay_time2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_time1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_count1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_count2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_time2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_count3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_time3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_count4)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_time4)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_count5)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_time5)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_count6)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.rel_time6)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.total_count)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private void ReleaseSetting_Load(object sender, System.EventArgs e) {
			// Row i maps to controls whose names end in i+1. For example, i = 2 fills rel_time3
			// from exprose[2]. The same loop relabels each row as message 2 followed by its
			// number.
			for(int i = 0; i<6; i++) {
				foreach(Control c in groupBox1.Controls) {
					if(c.Name == "rel_time" + (i+1).ToString()) {
						((NumericUpDown)c).Value = (decimal)pForm.S.current.exprose[i].time; // hard coded
					} else if(c.Name == "rel_count" + (i+1).ToString()) {
						((NumericUpDown)c).Value = (decimal)pForm.S.current.exprose[i].count; // hard coded
					} else if(c.Name == "rel_dark" + (i+1).ToString()) {
						((CheckBox)c).Checked = pForm.S.current.exprose[i].darkcomp; // hard coded
					} else if(c.Name == "rel_able" + (i+1).ToString()) {
						((CheckBox)c).Checked = pForm.S.current.exprose[i].enabled; // hard coded
					} else if(c.Name == "rel_label" + (i+1).ToString()) {
						((Label)c).Text = MSG.rels(2, pForm.S) + (i+1).ToString(); // hard coded
					}
				}
			}
			// Setting a NumericUpDown Value outside its Minimum (0 by default) and Maximum throws
			// ArgumentOutOfRangeException, so stored values must fit these ranges: 0–99 here, and
			// 0–9999 for the rel_time boxes.
			delay_time1.Value = pForm.S.current.DelayTime;
			delay_time2.Value = pForm.S.current.IntervalTime;
			total_count.Value = pForm.S.current.loopcount;
			guide.Checked = pForm.S.current.autorelease;
			mirrorup.Checked = pForm.S.current.CanonMirrorUP;
			screenoff.Checked = pForm.S.current.ScreenOFF;
			NikonTime.Checked = pForm.S.current.NikonTimeMode;
		} // ReleaseSetting_Load()

		private void button1_Click(object sender, System.EventArgs e) {
			// Saving is refused unless the release control shows DimGray.
			if(pForm.release.BackColor == Color.DimGray)
			{
				// Clears any warning left over from an earlier refused attempt.
				warning.Text = "";
				for(int i = 0; i<6; i++) {
					// Only the six exposure rows live inside groupBox1. The delay, interval,
					// repeat and option controls sit directly on the form and are copied
					// separately below.
					foreach(Control c in groupBox1.Controls) {
						if(c.Name == "rel_time" + (i+1).ToString()) {
							// The cast to int truncates the decimal, but the boxes have no decimal
							// places, so the values are whole numbers.
							pForm.S.current.exprose[i].time = (int)((NumericUpDown)c).Value;
						} else if(c.Name == "rel_count" + (i+1).ToString()) {
							pForm.S.current.exprose[i].count = (int)((NumericUpDown)c).Value;
						} else if(c.Name == "rel_dark" + (i+1).ToString()) {
							pForm.S.current.exprose[i].darkcomp = ((CheckBox)c).Checked;
						} else if(c.Name == "rel_able" + (i+1).ToString()) {
							pForm.S.current.exprose[i].enabled = ((CheckBox)c).Checked;
						}
					}
				}
				pForm.S.current.DelayTime = (int)delay_time1.Value;
				pForm.S.current.IntervalTime = (int)delay_time2.Value;
				pForm.S.current.loopcount = (int)total_count.Value;
				pForm.S.current.autorelease = guide.Checked;
				pForm.S.current.CanonMirrorUP = mirrorup.Checked;
				pForm.S.current.ScreenOFF = screenoff.Checked;
				pForm.S.current.NikonTimeMode = NikonTime.Checked;
				// Close comes only after every field has been written.
				this.Close();
			}
			else
			{
				MSG.beep(MSG.BeepType.MB_ICONEXCLAMATION);
				// Leaves the dialog open with the edits intact, so the user can retry once the
				// release state changes.
				warning.Text = MSG.rels(17, pForm.S);
			}
		} // button1_Click()

		/// <summary>
		/// Discards all edits, because values are copied into S.current only by button1_Click.
		/// </summary>
		private void button2_Click(object sender, System.EventArgs e) {
			this.Close();
		} // button2_Click()

	} // class
} // namespace
