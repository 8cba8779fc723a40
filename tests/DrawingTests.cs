/*
 * Draws through Peldaria onto a 640 by 480 window and checks single screen pixels against the
 * cleared background. Boxes, tinted sprite ranges, turned sprites and colour-keyed images are each
 * checked by a pixel just inside and one just outside the expected edge.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace Peldaria.Tests
{
	/// <summary>
	/// Peldaria's drawing calls, Image and Sprite, read back from the window.
	/// </summary>
	public class DrawingTests : WindowTest
	{
		/// <summary>
		/// Returns a new bitmap of one solid colour, used as a plain sprite source.
		/// </summary>
		private static Bitmap Filled(int width, int height, Color color)
		{
			Bitmap bitmap = new Bitmap(width, height);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.Clear(color);
			}
			return bitmap;
		}
		[Fact]
		public void BoxFillTakesTheCornerAndSpriteTheCentreTintAndRange()
		{
			Bitmap halves = Filled(80, 40, Color.Red);
			using (Graphics graphics = Graphics.FromImage(halves))
			{
				graphics.FillRectangle(Brushes.White, 40, 0, 40, 40);
			}
			Sprite sprite = new Sprite(halves, 0, 0, 80, 40);
			this.peldaria.Clear(Color.Navy);
			this.peldaria.Begin();
			// This is expected as a 20 by 20 box from corner (10,10): (12,12) lies inside, while
			// (8,8) and (32,32) lie outside.
			this.peldaria.DrawBoxFill(10f, 10f, 20f, 20f, Color.Lime);
			// This is expected centred on (100,100), spanning 80 to 120. The range Tu 0.5 to 1 is
			// the white right half, which the blue tint keeps blue; the red left half would turn
			// black.
			this.peldaria.DrawSprite(sprite, 100f, 100f, 40f, 40f, 0.5f, 0f, 0.5f, 1f, Color.Blue);
			this.peldaria.End();
			// Drawing straight onto the back buffer's Graphics must also reach the window at the
			// next Present.
			Graphics back = this.peldaria.BeginGraphics();
			back.FillRectangle(Brushes.Yellow, 300, 300, 10, 10);
			this.peldaria.EndGraphics();
			Bitmap shot = this.Shown();
			Assert.Equal(Color.Lime.ToArgb(), shot.GetPixel(12, 12).ToArgb());
			Assert.Equal(Color.Navy.ToArgb(), shot.GetPixel(8, 8).ToArgb());
			Assert.Equal(Color.Navy.ToArgb(), shot.GetPixel(32, 32).ToArgb());
			Assert.Equal(Color.Blue.ToArgb(), shot.GetPixel(82, 82).ToArgb());
			Assert.Equal(Color.Blue.ToArgb(), shot.GetPixel(118, 118).ToArgb());
			Assert.Equal(Color.Navy.ToArgb(), shot.GetPixel(123, 100).ToArgb());
			Assert.Equal(Color.Yellow.ToArgb(), shot.GetPixel(305, 305).ToArgb());
		}
		[Fact]
		public void TurnedSpriteStandsOnItsCorners()
		{
			Sprite sprite = new Sprite(Filled(40, 40, Color.White), 0, 0, 40, 40);
			// At 45 degrees the 40-pixel square becomes a diamond with corners about 28.3 pixels
			// from the centre. (100,74) is inside, but (84,84) is 16 + 16 = 32 away and falls
			// outside.
			this.peldaria.DrawSprite(Math.PI / 4, sprite, 100f, 100f, 40f);
			this.peldaria.DrawSprite(0.0, sprite, 200f, 100f, 40f);
			Bitmap shot = this.Shown();
			Assert.Equal(Color.White.ToArgb(), shot.GetPixel(100, 74).ToArgb());
			Assert.Equal(Color.Black.ToArgb(), shot.GetPixel(84, 84).ToArgb());
			Assert.Equal(Color.White.ToArgb(), shot.GetPixel(182, 82).ToArgb());
			Assert.Equal(Color.Black.ToArgb(), shot.GetPixel(200, 76).ToArgb());
		}
		[Fact]
		public void ColorkeyTakesTopLeftOrBottomRightAndSpriteLeavesOutsideTransparent()
		{
			Bitmap picture = Filled(4, 4, Color.Blue);
			picture.SetPixel(0, 0, Color.Red);
			picture.SetPixel(1, 1, Color.Red);
			picture.SetPixel(3, 3, Color.Green);
			string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
			picture.Save(file);
			Image topLeft = new Image(file);
			// Keys on the top-left colour, red, so (1,1) loses its alpha while green (3,3) stays
			// opaque.
			topLeft.SetColorkey();
			Bitmap keyed = topLeft;
			Assert.Equal(0, keyed.GetPixel(1, 1).A);
			Assert.Equal(255, keyed.GetPixel(2, 2).A);
			Assert.Equal(255, keyed.GetPixel(3, 3).A);
			Image bottomRight = new Image(file);
			bottomRight.SetColorkeyRightBottom();
			keyed = bottomRight;
			Assert.Equal(0, keyed.GetPixel(3, 3).A);
			Assert.Equal(255, keyed.GetPixel(0, 0).A);
			// The range from (20,20) reaches past the 40-pixel bitmap. So (82,82) samples white,
			// while (102,102) and (102,82) fall outside it and show black.
			this.peldaria.DrawSprite(new Sprite(Filled(40, 40, Color.White), 20, 20, 40, 40), 100f, 100f, 40f);
			Bitmap shot = this.Shown();
			Assert.Equal(Color.White.ToArgb(), shot.GetPixel(82, 82).ToArgb());
			Assert.Equal(Color.Black.ToArgb(), shot.GetPixel(102, 102).ToArgb());
			Assert.Equal(Color.Black.ToArgb(), shot.GetPixel(102, 82).ToArgb());
		}
	}
}
