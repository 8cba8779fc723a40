/*
 * Checks PeldariaFont's cursor bookkeeping, glyph cache, shadow switch and font metrics on a
 * window. The cursor checks rely on Ratio 0.5 making a 16-pixel font's line step 8.
 */
using System.Drawing;
using Xunit;

namespace Peldaria.Tests
{
	/// <summary>
	/// PeldariaFont drawing at Peldaria's text cursor.
	/// </summary>
	public class TextTests : WindowTest
	{
		private PeldariaFont Font(float pixels)
		{
			return new PeldariaFont(this.peldaria, "Arial", pixels, FontStyle.Bold);
		}
		[Fact]
		public void TextMovesTheCursorAndLinesGoBackToTheOriginOneLineDown()
		{
			PeldariaFont font = this.Font(16f);
			font.Ratio = 0.5f;
			this.peldaria.Origin(10f, 20f);
			this.peldaria.Locate(100f, 100f);
			// Home moves the cursor to the origin, so the text starts at (10,20) and not at
			// (100,100).
			this.peldaria.Home();
			font.DrawText(Color.White, "ab");
			Assert.True(this.peldaria.LastX > 10f);
			Assert.Equal(20f, this.peldaria.LastY);
			font.DrawTextLine(Color.White, "c");
			Assert.Equal(10f, this.peldaria.LastX);
			// One line down is 20 + 16 × 0.5 = 28, and x returns to the origin's 10.
			Assert.Equal(28f, this.peldaria.LastY);
			this.peldaria.Locate(0f, 0f);
			font.DrawTextLine(50f, 60f, Color.White, "d");
			Assert.Equal(10f, this.peldaria.LastX);
			// A line drawn at a given place still returns to the origin's x, but steps down from
			// the given y: 60 + 8 = 68.
			Assert.Equal(68f, this.peldaria.LastY);
		}
		[Fact]
		public void EachCharacterIsRenderedOnceAndRatioScalesIt()
		{
			PeldariaFont font = this.Font(16f);
			font.Shadowed = true;
			font.DrawText(0f, 0f, Color.White, "abba");
			// a and b are each cached once, however often they occur and with the shadow on.
			Assert.Equal(2, font.cacheCount);
			float width = font.DrawChar(0f, 0f, Color.White, 'W');
			font.Ratio = 0.5f;
			Assert.Equal(width / 2f, font.DrawChar(0f, 0f, Color.White, 'W'));
			// Changing Ratio halves the width without caching W again.
			Assert.Equal(3, font.cacheCount);
		}
		[Fact]
		public void ShadowTurnsTheShadowOnAndShadowedSwitchesIt()
		{
			PeldariaFont font = this.Font(48f);
			font.Shadow = Color.Red;
			font.DrawText(10f, 10f, Color.Blue, "II");
			Assert.True(Count(this.Shown(), new Rectangle(0, 0, 100, 80), c => c.R > 200 && c.B < 50) > 20);
			this.peldaria.Clear(Color.Black);
			font.Shadowed = false;
			font.DrawText(10f, 10f, Color.Blue, "II");
			Assert.Equal(0, Count(this.Shown(), new Rectangle(0, 0, 100, 80), c => c.R > 200 && c.B < 50));
		}
		[Fact]
		public void MetricsComeFromTheFontFamily()
		{
			PeldariaFont font = this.Font(16f);
			FontFamily family = new FontFamily("Arial");
			Assert.Equal(family.GetCellAscent(FontStyle.Bold), font.Ascent);
			Assert.Equal(family.GetCellDescent(FontStyle.Bold), font.Descent);
			Assert.Equal(family.GetEmHeight(FontStyle.Bold), font.EmHeight);
			Assert.Equal(family.GetLineSpacing(FontStyle.Bold), font.LineSpacing);
			Assert.NotEqual(0, font.Descent);
		}
	}
}
