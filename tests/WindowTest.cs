using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Peldaria.Tests
{
	/// <summary>
	/// A window with Peldaria on it, as PeldariaForm.Main joins them, read back from the screen;
	/// and the program itself, started in a folder of its own.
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
		protected static Bitmap Shot(Point at)
		{
			Bitmap shot = new Bitmap(640, 480);
			using (Graphics graphics = Graphics.FromImage(shot))
			{
				graphics.CopyFromScreen(at.X, at.Y, 0, 0, shot.Size);
			}
			return shot;
		}
		protected static int Count(Bitmap shot, Rectangle area, Func<Color, bool> match)
		{
			return Enumerable.Range(area.Left, area.Width).Sum(x => Enumerable.Range(area.Top, area.Height).Count(y => match(shot.GetPixel(x, y))));
		}
		protected static string Xdotool(string arguments)
		{
			using (Process xdotool = Process.Start(new ProcessStartInfo("timeout", "20 xdotool " + arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
			{
				string output = xdotool.StandardOutput.ReadToEnd();
				xdotool.WaitForExit();
				return output.Trim();
			}
		}
		/// <summary>
		/// A new working folder; with a sheet, that sheet is saved in it as ff1jobs.png.
		/// </summary>
		protected static string Folder(Bitmap sheet)
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			if (sheet != null)
			{
				sheet.Save(Path.Combine(folder, "ff1jobs.png"));
			}
			return folder;
		}
		protected static Process StartProgram(string folder)
		{
			return Process.Start(new ProcessStartInfo("mono", "\"" + typeof(Peldaria).Assembly.Location + "\"") { WorkingDirectory = folder, UseShellExecute = false });
		}
		/// <summary>
		/// Waits for the program's window and a few drawn frames, then reads the window back.
		/// </summary>
		protected static Bitmap ProgramShot(out string window)
		{
			window = Xdotool("search --sync --name \"^Peldaria App$\"");
			Thread.Sleep(2000);
			string[] geometry = Xdotool("getwindowgeometry --shell " + window).Split('\n');
			return Shot(new Point(int.Parse(geometry[1].Substring(2)), int.Parse(geometry[2].Substring(2))));
		}
	}
}
