/*
 * Shows a splash window with a progress bar on its own STA thread while the main thread builds the
 * MapEditor. Main creates an AutoResetEvent, starts the splash thread and waits until the window
 * is shown, so instance exists before Step or CloseSplashWindow touch it. Step updates the shared
 * progress fields under a lock and marshals a repaint to the splash thread. CloseSplashWindow ends
 * the splash thread's message loop before the editor's own loop starts.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Jaldefen.Mve.MapEditor
{
	internal class Loader : Form
	{
		private delegate void RefreshDelegate();
		/// <summary>
		/// This is the divisor for the progress bar, with 100 as the default.
		/// </summary>
		private static int countSteps = 100;
		private static int step = 0;
		private static string nameStep = "";
	        private static Thread splashThread = null;
    
	        private static Loader instance;
		private static Bitmap bitmap;
		private static SolidBrush brush;
		private static Font font;
		private static StringFormat format;
		private static AutoResetEvent splashWindowShown;

		/// <summary>
		/// The whole window is painted here, with the step name centred at x 118 and a bar up to
		/// 185 px wide. The float cast keeps fractions: step 25 of 100 gives 46.25 px, not
		/// integer-truncated.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs evn)
		{
			Graphics g = evn.Graphics;
			g.DrawImageUnscaled(bitmap, 0, 0);
			g.DrawString(nameStep, font, brush, 118, 137, format);
			g.FillRectangle(brush, 28, 153, 185 * step / (float)countSteps, 4);
		}

		internal static void SetCountSteps(int countSteps)
		{
			lock (typeof(Loader))
				Loader.countSteps = countSteps;
		}

		/// <summary>
		/// Invoke blocks the caller until Refresh has run on the splash thread.
		/// </summary>
		internal static void Step(string nameStep)
		{
			lock (typeof(Loader))
			{
				step++;
				Loader.nameStep = nameStep;
			}
			if (instance != null)
				instance.Invoke(new RefreshDelegate(instance.Refresh));
		}

	        public static void ShowSplashScreen()
	        {
		        splashThread = new Thread(
	                () =>
		        {
		            font = new Font("Arial", 7.5f);
		            format = new StringFormat();
		            format.Alignment = StringAlignment.Center;
		            // Bitmap(Type, string) loads loader.bmp as a manifest resource scoped to
		            // Loader's namespace.
		            bitmap = new Bitmap(typeof (Loader), "loader.bmp");
		            brush = new SolidBrush(Color.Black);
		            instance = new Loader();
		            instance.ShowInTaskbar = false;
		            // Sizing the client area to the bitmap makes the drawn image cover the
		            // borderless window exactly.
		            instance.ClientSize = bitmap.Size;
		            instance.FormBorderStyle = FormBorderStyle.None;
		            instance.StartPosition = FormStartPosition.CenterScreen;
		            instance.Show();
    
		            // now inform the waiting thread
		            splashWindowShown.Set();
    
		            // This message loop keeps the splash window painting and serving Invoke calls
		            // until the window is closed.
		            Application.Run(instance);
		        });
    
		       // Windows Forms needs an STA thread, and the apartment state must be set before
		       // Start.
		       splashThread.SetApartmentState(ApartmentState.STA);
		       splashThread.Start();
	        }
    
	        /// <summary>
	        /// Closing on the splash thread ends its Application.Run loop, so that thread can
	        /// finish.
	        /// </summary>
	        public static void CloseSplashWindow()
	        {
		       // we need to make sure we close the window in the same thread it was opened
		       if (instance.InvokeRequired)
		           instance.Invoke((MethodInvoker)CloseSplashWindow);
		       else
		           instance.Close();
	        }
    
        	/// <summary>
        	/// Does the same setup as the thread body in ShowSplashScreen. It needs
        	/// splashWindowShown to exist first, because it signals it.
        	/// </summary>
        	private static void ThreadLoader()
		{
		       font = new Font("Arial", 7.5f);
		       format = new StringFormat();
		       format.Alignment = StringAlignment.Center;
		       bitmap = new Bitmap(typeof(Loader), "loader.bmp");
		       brush = new SolidBrush(Color.Black);
		       instance = new Loader();
		       instance.ShowInTaskbar = false;
		       instance.ClientSize = bitmap.Size;
		       instance.FormBorderStyle = FormBorderStyle.None;
		       instance.StartPosition = FormStartPosition.CenterScreen;
		       instance.Show();
    
		       // now inform the waiting thread
		       splashWindowShown.Set();
    
		       Application.Run(instance);
        	}

		[STAThread]
		private static void Main(string[] args)
		{
			// The event must exist before the splash thread starts, because that thread calls Set
			// on it.
			splashWindowShown = new AutoResetEvent(false);
			ShowSplashScreen();
			splashWindowShown.WaitOne();
			MapEditor mapEditor = new MapEditor(args);
			CloseSplashWindow();
			Application.Run(mapEditor);
		}
	}
}
