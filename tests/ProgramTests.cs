/*
 * Starts the built program under mono in a fresh temporary folder, with or without a generated
 * tile sheet and optionally under a faked clock. Its window is then inspected through xdotool and
 * screen shots. Run owns the process and kills it if a check leaves it running. ProgramShot waits
 * for the window and captures it at its screen position.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using static Peldaria.Tests.WindowTest;

namespace Peldaria.Tests
{
	/// <summary>
	/// Peldaria.exe itself, run in a new folder that holds a sheet or does not.
	/// </summary>
	public class ProgramTests
	{
		private static Bitmap Sheet(Color tile)
		{
			// Builds an 11 by 12 grid of 32-pixel cells, each with a 24-pixel square of the given
			// colour inset by 4 on a magenta ground. The tile-field test expects no magenta to
			// show.
			Bitmap sheet = new Bitmap(352, 384);
			using (Graphics graphics = Graphics.FromImage(sheet))
			{
				graphics.Clear(Color.Magenta);
				for (int i = 0; i < 132; i++)
				{
					graphics.FillRectangle(new SolidBrush(tile), i % 11 * 32 + 4, i / 11 * 32 + 4, 24, 24);
				}
			}
			return sheet;
		}
		/// <summary>
		/// With a clock, the program runs under libfaketime, from that UTC time on.
		/// </summary>
		private static void Run(Bitmap sheet, Action<Process> check, string clock = null)
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			if (sheet != null)
			{
				sheet.Save(Path.Combine(folder, "ff1jobs.png"));
			}
			// The path is quoted so that a path with spaces stays one argument to mono.
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(Peldaria).Assembly.Location + "\"") { WorkingDirectory = folder, UseShellExecute = false };
			if (clock != null)
			{
				start.EnvironmentVariables["LD_PRELOAD"] = "/usr/lib/x86_64-linux-gnu/faketime/libfaketime.so.1";
				start.EnvironmentVariables["FAKETIME"] = "@" + clock;
				start.EnvironmentVariables["TZ"] = "UTC";
			}
			using (Process program = Process.Start(start))
			{
				try
				{
					check(program);
				}
				finally
				{
					// Killing in finally stops a failed assertion from leaving the program and its
					// window behind for the next test.
					if (!program.HasExited)
					{
						program.Kill();
					}
				}
			}
		}
		/// <summary>
		/// Waits for the program's window and a few drawn frames, then reads the window back.
		/// </summary>
		private static Bitmap ProgramShot(out string window)
		{
			window = Xdotool("search --sync --name \"^Peldaria App$\"");
			// search --sync returns once the window exists, not once it has drawn; the pause lets
			// frames reach the screen.
			Thread.Sleep(2000);
			string[] geometry = Xdotool("getwindowgeometry --shell " + window).Split('\n');
			// --shell prints WINDOW=, X=, Y=, WIDTH= and HEIGHT= lines; Substring(2) drops the X=
			// and Y= prefixes.
			return Shot(new Point(int.Parse(geometry[1].Substring(2)), int.Parse(geometry[2].Substring(2))));
		}
		private static IEnumerable<int> RedInRow(Bitmap shot)
		{
			// The red x positions on row 400 shift when the tile field scrolls, so two shots that
			// differ here show movement.
			return Enumerable.Range(0, 640).Where(x => shot.GetPixel(x, 400).ToArgb() == Color.Red.ToArgb());
		}
		private static Bitmap[] TwoShots(Bitmap sheet)
		{
			Bitmap[] shots = new Bitmap[2];
			string window;
			Run(sheet, program => { shots[0] = ProgramShot(out window); shots[1] = ProgramShot(out window); });
			return shots;
		}
		[Fact]
		public void StartOpensThe640By480WindowAndClosingItEndsWithExitCode0()
		{
			Run(Sheet(Color.Red), program =>
			{
				string window;
				ProgramShot(out window);
				Assert.Contains("WIDTH=640\nHEIGHT=480", Xdotool("getwindowgeometry --shell " + window));
				Xdotool("windowclose " + window);
				Assert.True(program.WaitForExit(10000));
				Assert.Equal(0, program.ExitCode);
			});
		}
		[Fact]
		public void MissingSheetShowsTheErrorAndExitsAfterOk()
		{
			Run(null, program =>
			{
				// The OK window belongs to the error dialog, and the program must still be running
				// while it is open.
				string ok = Xdotool("search --sync --name \"^OK$\"");
				Assert.False(program.HasExited);
				Xdotool("mousemove --window " + ok + " 10 10 click 1");
				Assert.True(program.WaitForExit(10000));
				Assert.Equal(0, program.ExitCode);
			});
		}
		[Fact]
		public void TileFieldDrawsKeyedTilesThatScrollOverTheBackground()
		{
			Bitmap[] shots = TwoShots(Sheet(Color.Red));
			Rectangle lowerHalf = new Rectangle(0, 240, 640, 240);
			Assert.True(Count(shots[0], lowerHalf, c => c.ToArgb() == Color.Red.ToArgb()) > 10000);
			Assert.True(Count(shots[0], lowerHalf, c => c.R < 200 && c.G < 200) > 10000);
			Assert.Equal(0, Count(shots[0], lowerHalf, c => c.ToArgb() == Color.Magenta.ToArgb()));
			Assert.NotEqual(RedInRow(shots[0]), RedInRow(shots[1]));
		}
		[Fact]
		public void TileFieldGoesOnScrollingWhenTheTickCountWrapsPastIntMaxValue()
		{
			// Environment.TickCount wraps 3.6 s after this clock starts: both compared shots come after that.
			Bitmap[] shots = new Bitmap[2];
			string window;
			Run(Sheet(Color.Red), program => { ProgramShot(out window); shots[0] = ProgramShot(out window); shots[1] = ProgramShot(out window); }, "1970-01-25 20:31:20");
			Assert.NotEqual(RedInRow(shots[0]), RedInRow(shots[1]));
		}
		[Fact]
		public void OverlayDarkensTheTopHalfAndWritesTwoColumns()
		{
			// With an all-magenta sheet no red tiles appear, so any white here comes from the
			// overlay text.
			Bitmap shot = TwoShots(Sheet(Color.Magenta))[0];
			Func<Color, bool> white = c => c.ToArgb() == Color.White.ToArgb();
			Assert.True(Count(shot, new Rectangle(0, 0, 200, 90), white) > 500);
			Assert.True(Count(shot, new Rectangle(0, 100, 200, 70), white) > 500);
			Assert.True(Count(shot, new Rectangle(300, 100, 300, 100), white) > 500);
			// The band from x 200 to 300 separates the two columns and must stay free of text.
			Assert.Equal(0, Count(shot, new Rectangle(200, 100, 100, 100), white));
			// A pixel in the top half is expected to be darker than one below it at the same x.
			Assert.True(shot.GetPixel(630, 230).R < shot.GetPixel(630, 400).R);
		}
	}
}
