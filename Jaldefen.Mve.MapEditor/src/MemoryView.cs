/*
 * Tracks this process's working set and CPU use in a tool window. A background thread wakes every
 * rate milliseconds, writes the working set in kB into the ring buffer memUsage at index current,
 * and pushes the CPU percentage into lbCPU through BeginInvoke, which also calls Invalidate; the
 * Paint handler draws the buffer as a line graph, oldest sample on the left. The two numeric boxes
 * change the sleep interval and resize the buffer, and the buffer is reordered so that history is
 * kept. memUsage, current and rate are shared between the UI thread and the sampler thread;
 * memUsage and current change only under sync, and disposing the window ends the sampler.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace Jaldefen.Mve.MapEditor
{
	public class MemoryView : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown nmSampleCount;
		private System.Windows.Forms.NumericUpDown nmSampleRate;

		private System.Windows.Forms.Label lbCPU;
		private System.Diagnostics.PerformanceCounter performanceCounter1;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Ring buffer of working-set samples in kB; its length is the sample count shown in
		/// nmSampleCount.
		/// </summary>
		private long[] memUsage = new long[100];
		/// <summary>
		/// Index of the newest sample; set to -1 on load so the first increment writes slot 0.
		/// </summary>
		private int current;
		/// <summary>
		/// Milliseconds the sampler sleeps between samples; 0 makes it loop without pausing.
		/// </summary>
		private int rate = 500;
		private System.Diagnostics.Process currentProcess;
		private Font font;
		private object sync = new object();
		/// <summary>
		/// Set under sync at dispose; the sampler then ends before its next sample.
		/// </summary>
		private bool closed;

		public MemoryView()
		{
			InitializeComponent();

			this.SetStyle(ControlStyles.DoubleBuffer, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);

		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				lock (sync)
					closed = true;
				if (components != null) 
				{
					components.Dispose();
				}
				if (font != null) font.Dispose();
				if (currentProcess != null) currentProcess.Dispose();
				performanceCounter1.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.nmSampleCount = new System.Windows.Forms.NumericUpDown();
			this.nmSampleRate = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.lbCPU = new System.Windows.Forms.Label();
			this.performanceCounter1 = new System.Diagnostics.PerformanceCounter();
			((System.ComponentModel.ISupportInitialize)(this.nmSampleCount)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nmSampleRate)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.performanceCounter1)).BeginInit();
			this.SuspendLayout();
			// 
			// nmSampleCount
			// 
			this.nmSampleCount.Location = new System.Drawing.Point(8, 17);
			this.nmSampleCount.Minimum = new System.Decimal(new int[] {1, 0, 0, 0});
			this.nmSampleCount.Maximum = new System.Decimal(new int[] {
																		  10000,
																		  0,
																		  0,
																		  0});
			this.nmSampleCount.Name = "nmSampleCount";
			this.nmSampleCount.Size = new System.Drawing.Size(80, 20);
			this.nmSampleCount.TabIndex = 2;
			this.nmSampleCount.Value = new System.Decimal(new int[] {
																		100,
																		0,
																		0,
																		0});
			this.nmSampleCount.ValueChanged += new System.EventHandler(this.numericUpDown1_ValueChanged);
			this.nmSampleCount.Leave += new System.EventHandler(this.numericUpDown1_Leave);
			// 
			// nmSampleRate
			// 
			this.nmSampleRate.Location = new System.Drawing.Point(104, 17);
			this.nmSampleRate.Maximum = new System.Decimal(new int[] {
																		 100000,
																		 0,
																		 0,
																		 0});
			this.nmSampleRate.Name = "nmSampleRate";
			this.nmSampleRate.Size = new System.Drawing.Size(80, 20);
			this.nmSampleRate.TabIndex = 3;
			this.nmSampleRate.Value = new System.Decimal(new int[] {
																	   500,
																	   0,
																	   0,
																	   0});
			this.nmSampleRate.ValueChanged += new System.EventHandler(this.numericUpDown2_ValueChanged);
			this.nmSampleRate.Leave += new System.EventHandler(this.numericUpDown2_Leave);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 1);
			this.label1.Name = "label1";
			this.label1.TabIndex = 4;
			this.label1.Text = "Sample count:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(104, 1);
			this.label2.Name = "label2";
			this.label2.TabIndex = 5;
			this.label2.Text = "Sampling rate:";
			// 
			// lbCPU
			// 
			this.lbCPU.Location = new System.Drawing.Point(200, 0);
			this.lbCPU.Name = "lbCPU";
			this.lbCPU.Size = new System.Drawing.Size(272, 40);
			this.lbCPU.TabIndex = 6;
			this.lbCPU.Text = "CPU utilisation:";
			// 
			// performanceCounter1
			// 
			this.performanceCounter1.CategoryName = "Process";
			this.performanceCounter1.CounterName = "% Processor Time";
			// 
			// MemoryView
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(492, 276);
			this.Controls.Add(this.lbCPU);
			this.Controls.Add(this.nmSampleRate);
			this.Controls.Add(this.nmSampleCount);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "MemoryView";
			this.ShowInTaskbar = false;
			this.Text = "MemoryView";
			this.Load += new System.EventHandler(this.MemoryView_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.MemoryView_Paint);
			((System.ComponentModel.ISupportInitialize)(this.nmSampleCount)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nmSampleRate)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.performanceCounter1)).EndInit();
			this.ResumeLayout(false);

		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Scales the graph to the largest sample, using 100 when every slot is still 0 so the
		/// division below never divides by zero. Above 10*1024 kB the labels switch to MB; for
		/// example, a maximum of 20480 kB gives "20 MB" and "10 MB".
		/// </summary>
		void drawGraph(Graphics g, Rectangle r)
		{
			long maxMem = 0;
			for (int i=0; i<memUsage.Length; i++)
				if (memUsage[i]>maxMem) maxMem = memUsage[i];
			if (maxMem == 0) maxMem = 100;
			String s1, s2, s3;

			if (maxMem > 10*1024)
			{
				s1 = (maxMem/1024) + " MB";
				s2 = (maxMem/(2*1024)) + " MB";
				s3 = "0 MB";
			}
			else
			{
				s1 = maxMem + " kB";
				s2 = (maxMem/2) + " kB";
				s3 = "0 kB";
			}
			
			// drawing surface
			g.FillRectangle(Brushes.Black, r);
			// labels
			g.DrawString(s1, 	font, 					Brushes.Green, 		r.X, r.Y+10);
			g.DrawString(s2, 	font, 		  			Brushes.Green, 		r.X, r.Y+r.Height/2);
			g.DrawString(s3, 	font,					Brushes.Green, 		r.X, r.Y+r.Height-20);
			
			// Shrinks the plot 10 px on each side, then moves its left edge 40 px more to leave
			// room for the labels.
			r.Inflate(-10,-10);
			r.X+=40;
			r.Width-=40;

			int M = memUsage.Length;
			float hStep = ((float)r.Width)/memUsage.Length;


			// Walks from current+1, the oldest slot, so the newest sample ends at the right; with
			// M=100 and current=5, the last segment runs from slot 4 to slot 5. A sample equal to
			// maxMem plots at r.Top and 0 plots at the bottom.
			for (int i=0; i<memUsage.Length-1; i++)
			{
				int j1 = (current+1+i)%M;
				int j2 = (j1+1)%M;
				int x1 = r.Left+(int)(i*hStep);
				int y1 = (int)(r.Top+r.Height-memUsage[j1]*r.Height/maxMem);
				int x2 = r.Left+(int)((i+1)*hStep);
				int y2 = (int)(r.Top+r.Height-memUsage[j2]*r.Height/maxMem);
				g.DrawLine(Pens.LightGreen, x1, y1, x2, y2);
			}

			g.DrawLine(Pens.Green, r.X, r.Y, r.X, r.Y+r.Height);
			g.DrawLine(Pens.Green, r.X, r.Y+r.Height, r.X+r.Width, r.Y+r.Height);
		}

		private void MemoryView_Load(object sender, System.EventArgs e)
		{
			font = new Font(FontFamily.GenericSansSerif, 10);
			
			currentProcess = System.Diagnostics.Process.GetCurrentProcess();
			
			this.current = -1;
			// A background thread does not keep the application alive after the main window
			// closes.
			Thread t = new Thread(new ThreadStart(UpdateMemoryUsage));
			t.Priority = ThreadPriority.AboveNormal;
			t.IsBackground = true;
			t.Start();
		}

		private delegate void stringDelegate(string s);
		private void UpdateMemoryUsage()
		{
			currentProcess.Refresh();
			// Points the counter at this process by its process name.
			performanceCounter1.InstanceName = currentProcess.ProcessName;
			
			IAsyncResult shown = null;
			while (true)
			{
				lock (sync)
				{
					if (closed)
						return;
					current++;
					if (current == memUsage.Length)
						current = 0;
			
					stringDelegate stD = new stringDelegate((string text) => {lbCPU.Text = text; Invalidate();});
					currentProcess.Refresh();
					memUsage[current] = currentProcess.WorkingSet64/1024;
					// The thread is not the UI thread, so the label is set and the graph invalidated
					// through BeginInvoke, which does not wait for the UI thread while sync is held;
					// Created skips UI calls before the handle exists.
					if (Created) shown = lbCPU.BeginInvoke(stD, new object[]{"CPU utilization: " + performanceCounter1.NextValue()+"%" });
				}
				// waits for the UI thread to show the sample, as Invoke did, once sync is free
				if (shown != null) shown.AsyncWaitHandle.WaitOne();
				Thread.Sleep(rate);
			}
		}

		/// <summary>
		/// Places the graph below the controls, starting at y=40.
		/// </summary>
		private void MemoryView_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Rectangle r = this.ClientRectangle;
			r.Inflate(-4, -14);
			r.Y = 40;
			r.Height -= 10;
			drawGraph(e.Graphics, r);
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			System.GC.Collect();
		}

		private void numericUpDown2_ValueChanged(object sender, System.EventArgs e)
		{
			rate = (int)nmSampleRate.Value;
		}

		/// <summary>
		/// Unrolls the ring into a new array, ordered oldest first. When shrinking to N it keeps
		/// the newest N: with 100 slots, current=10 and N=50, entries 61..99 and 0..10 fill
		/// positions 0..49, and current becomes 49. When growing it copies all old samples to the
		/// front and sets current to the last one, so the next write lands in the first zero slot.
		/// The zero slots then plot as the oldest points.
		/// </summary>
		private void updateSampleCount()
		{
			int newCur = 	this.current;
			long[] newData = new long[(int)nmSampleCount.Value];
			if (newData.Length<memUsage.Length)
			{
				for(int i=0; i<newData.Length; i++)
				{
					newData[i] = memUsage[(newCur-newData.Length+1+i+memUsage.Length)%memUsage.Length];
				}
				newCur = newData.Length-1;
			}
			else
			{
				for(int i=0; i<memUsage.Length; i++)
				{
					newData[i] = memUsage[(newCur+1+i)%memUsage.Length];
				}
				newCur = memUsage.Length-1;
			}	

			memUsage = newData;
			current = newCur;	
		}

		private void numericUpDown1_ValueChanged(object sender, System.EventArgs e)
		{
			// The length check stops repeated ValueChanged and Leave events from reordering the
			// buffer when nothing changed.
			lock (sync)
				if ((int)nmSampleCount.Value != memUsage.Length)
					updateSampleCount();
		}

		private void numericUpDown1_Leave(object sender, System.EventArgs e)
		{
			lock (sync)
				if ((int)nmSampleCount.Value != memUsage.Length)
					updateSampleCount();
		}

		private void numericUpDown2_Leave(object sender, System.EventArgs e)
		{
			rate = (int)nmSampleRate.Value;
		}
	}
}
