/*
 * Holds one key through xdotool, polls PeldariaInput once and expects exactly the matching
 * direction; arrows and keypad digits are both covered.
 */
using Xunit;
using static Peldaria.Tests.WindowTest;

namespace Peldaria.Tests
{
	/// <summary>
	/// PeldariaInput with keys held on the X display through xdotool.
	/// </summary>
	public class InputTests
	{
		[Theory]
		[InlineData("Up", true, false, false, false)]
		[InlineData("KP_2", false, true, false, false)]
		[InlineData("Left", false, false, true, false)]
		[InlineData("KP_6", false, false, false, true)]
		public void UpdateReportsTheHeldDirectionAndNoOther(string key, bool up, bool down, bool left, bool right)
		{
			PeldariaInput input = new PeldariaInput();
			Xdotool("keydown " + key);
			PeldariaInput.Pad pad = input.Update();
			// The key is released before the assertion, so a failing case leaves no key held for
			// later tests.
			Xdotool("keyup " + key);
			Assert.Equal(new bool[] { up, down, left, right }, new bool[] { pad.up, pad.down, pad.left, pad.right });
		}
	}
}
