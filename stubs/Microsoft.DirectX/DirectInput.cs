// Stand-in for Managed DirectX 1.1 DirectInput, which needs Windows. It holds only what src/ uses:
// the keyboard device polls the key state of the X server in DISPLAY (libX11's XQueryKeymap), as
// DirectInput polls the hardware.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.DirectX.DirectInput
{
	/// <summary>
	/// The values are X keysyms. The keypad's keys are named by their digits, which stand on the
	/// same keycodes as their Num Lock-off keysyms.
	/// </summary>
	public enum Key { Left = 0xff51, Up = 0xff52, Right = 0xff53, Down = 0xff54, NumPad2 = 0xffb2, NumPad4 = 0xffb4, NumPad6 = 0xffb6, NumPad8 = 0xffb8 }

	public static class SystemGuid
	{
		public static readonly Guid Keyboard = Guid.NewGuid();
	}

	public class Device
	{
		private IntPtr display;
		public Device(Guid deviceGuid)
		{
		}
		public void Acquire()
		{
			this.display = XOpenDisplay(null);
		}
		public KeyboardState GetCurrentKeyboardState()
		{
			byte[] keys = new byte[32];
			XQueryKeymap(this.display, keys);
			return new KeyboardState(this.display, keys);
		}
		[DllImport("libX11.so.6")]
		private static extern IntPtr XOpenDisplay(string displayName);
		[DllImport("libX11.so.6")]
		private static extern int XQueryKeymap(IntPtr display, byte[] keys);
		[DllImport("libX11.so.6")]
		internal static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
	}

	/// <summary>
	/// The keys held when the state was taken: one bit a keycode.
	/// </summary>
	public class KeyboardState
	{
		private IntPtr display;
		private byte[] keys;
		internal KeyboardState(IntPtr display, byte[] keys)
		{
			this.display = display;
			this.keys = keys;
		}
		public bool this[Key key]
		{
			get
			{
				int keycode = Device.XKeysymToKeycode(this.display, (IntPtr)(int)key);
				return (this.keys[keycode / 8] & (1 << (keycode % 8))) != 0;
			}
		}
	}
}
