/*
 * Reads the keyboard through DirectInput and turns the current key state into a Pad, where each
 * direction is set while its arrow key or the matching numeric keypad key is held. The device is
 * acquired once, in the constructor.
 */
using System.Windows;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;

namespace Peldaria
{
	public class PeldariaInput
	{
		public struct Pad
		{
			public bool up, down, left, right;
			public bool a, b, x, y, l, r;
			public bool start, select;
		}
		private Microsoft.DirectX.DirectInput.Device dev;
		public PeldariaInput()
		{
			this.dev = new Microsoft.DirectX.DirectInput.Device(Microsoft.DirectX.DirectInput.SystemGuid.Keyboard);
			this.dev.Acquire();
		}
		public Microsoft.DirectX.DirectInput.KeyboardState GetKeyboard()
		{
			return this.dev.GetCurrentKeyboardState();
		}
		/// <summary>
		/// Samples the state at call time; fields other than the four directions stay false.
		/// </summary>
		public PeldariaInput.Pad Update()
		{
			Microsoft.DirectX.DirectInput.KeyboardState keyboard = this.GetKeyboard();
			return new PeldariaInput.Pad
			{
				left = (keyboard[Microsoft.DirectX.DirectInput.Key.Left] || keyboard[Microsoft.DirectX.DirectInput.Key.NumPad4]),
				right = (keyboard[Microsoft.DirectX.DirectInput.Key.Right] || keyboard[Microsoft.DirectX.DirectInput.Key.NumPad6]),
				up = (keyboard[Microsoft.DirectX.DirectInput.Key.Up] || keyboard[Microsoft.DirectX.DirectInput.Key.NumPad8]),
				down = (keyboard[Microsoft.DirectX.DirectInput.Key.Down] || keyboard[Microsoft.DirectX.DirectInput.Key.NumPad2])
			};
		}
	}
}
