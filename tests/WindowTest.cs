/*
 * Each test gets a shown 640 by 480 form holding a Peldaria cleared to black, and xUnit disposes
 * the form afterwards. Shots copy 640 by 480 screen pixels from a given point, so the checks see
 * what the X server shows.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Peldaria.Tests
{
	/// <summary>
	/// A window with Peldaria on it, as PeldariaForm.Main joins them, read back from the screen.
	/// </summary>
	public class WindowTest : IDisposable
	{
		protected readonly Form form = new Form();
		protected readonly Peldaria peldaria;
		public WindowTest()
		{
			this.form.Show();
			this.form.ClientSize = new Size(640, 480);
			this.peldaria = new Peldaria(this.form);
			this.peldaria.Clear(Color.Black);
		}
		public void Dispose()
		{
			this.form.Dispose();
		}
		protected Bitmap Shown()
		{
			this.peldaria.Present();
			return Shot(this.form.PointToScreen(Point.Empty));
		}
		internal static Bitmap Shot(Point at)
		{
			Bitmap shot = new Bitmap(640, 480);
			using (Graphics graphics = Graphics.FromImage(shot))
			{
				graphics.CopyFromScreen(at.X, at.Y, 0, 0, shot.Size);
			}
			return shot;
		}
		internal static int Count(Bitmap shot, Rectangle area, Func<Color, bool> match)
		{
			return Enumerable.Range(area.Left, area.Width).Sum(x => Enumerable.Range(area.Top, area.Height).Count(y => match(shot.GetPixel(x, y))));
		}
		internal static string Xdotool(string arguments)
		{
			// timeout ends xdotool after 20 seconds, so a search --sync for a window that never
			// appears fails instead of hanging. The output is trimmed to bare text such as a
			// window id.
			using (Process xdotool = Process.Start(new ProcessStartInfo("timeout", "20 xdotool " + arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
			{
				string output = xdotool.StandardOutput.ReadToEnd();
				xdotool.WaitForExit();
				return output.Trim();
			}
		}
	}
}
