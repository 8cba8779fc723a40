/*
 * Draws 2D quads with Direct3D pre-transformed vertices, turns bitmap regions and single
 * characters into textures, and runs a demo window that scrolls a field of tiles and prints text
 * over it. Peldaria owns the device, one four-vertex scratch array and one vertex buffer that each
 * draw call refills. It also holds a text cursor (LastX, LastY, OriginX, OriginY) that
 * PeldariaFont reads and advances. Sprite and PeldariaFont keep static state that Peldaria's
 * constructor fills, so a Peldaria must exist before either is built. Main builds the form,
 * device, tiles, fonts and input, then loops at a fixed 60-steps-per-second pace, reading keys
 * each step and drawing when not behind.
 */
using System.Collections.Generic;
using System.Drawing;
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Peldaria
{
	/// <summary>
	/// Draws each quad through drawRect as a two-triangle strip. LastX and LastY are where the next
	/// character goes; Home restores both from OriginX and OriginY, and DrawTextLine returns X to
	/// OriginX.
	/// </summary>
	public class Peldaria
	{
		/// <summary>
		/// Thrown for any failure of Device creation in the constructor; the caught exception is
		/// not kept.
		/// </summary>
		private class CannotCreateDevice : Exception
		{
		}
		private Microsoft.DirectX.Direct3D.Device dev;
		public float LastX;
		public float LastY;
		public float OriginX;
		public float OriginY;
		private Microsoft.DirectX.Direct3D.Surface backbuffer;
		/// <summary>
		/// Scratch vertices for one quad, overwritten by each draw before drawRect copies them into
		/// vertexBuffer. The order is top-left, top-right, bottom-left, bottom-right, so the
		/// strip's triangles 0-1-2 and 1-2-3 cover the rectangle.
		/// </summary>
		private Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured[] verts;
		private Microsoft.DirectX.Direct3D.VertexBuffer vertexBuffer;
		/// <summary>
		/// Used by the rotated DrawSprite to turn a side length into half the square's diagonal: 32
		/// gives about 22.63.
		/// </summary>
		private float Sin45Degree = (float)Math.Sin(Math.PI / 4);
		/// <summary>
		/// Builds a windowed 640x480 device and sets shared render state. It then hands the device
		/// to Sprite and PeldariaFont, which need it before any sprite or glyph is made.
		/// </summary>
		public Peldaria(Control window)
		{
			Microsoft.DirectX.Direct3D.PresentParameters presentParameters = new Microsoft.DirectX.Direct3D.PresentParameters();
			presentParameters.Windowed = true;
			presentParameters.SwapEffect = Microsoft.DirectX.Direct3D.SwapEffect.Discard;
			// Present does not wait for the vertical retrace; frame pacing comes from the loop in
			// Main.
			presentParameters.PresentationInterval = Microsoft.DirectX.Direct3D.PresentInterval.Immediate;
			presentParameters.BackBufferWidth = 640;
			presentParameters.BackBufferHeight = 480;
			presentParameters.BackBufferCount = 1;
			// A lockable back buffer lets BeginGraphics get a GDI+ Graphics on it.
			presentParameters.PresentFlag = Microsoft.DirectX.Direct3D.PresentFlag.LockableBackBuffer;
			try
			{
				this.dev = new Microsoft.DirectX.Direct3D.Device(0, Microsoft.DirectX.Direct3D.DeviceType.Hardware, window, Microsoft.DirectX.Direct3D.CreateFlags.SoftwareVertexProcessing, new Microsoft.DirectX.Direct3D.PresentParameters[]
				{
					presentParameters
				});
			}
			catch
			{
				throw new CannotCreateDevice();
			}
			Microsoft.DirectX.Direct3D.RenderStateManager renderState = this.dev.RenderState;
			// No culling, so quads draw whatever their winding, including rotated ones or ones
			// with a negative width.
			renderState.CullMode = Microsoft.DirectX.Direct3D.Cull.None;
			renderState.Lighting = false;
			// Standard alpha blending: result = source × alpha + destination × (1 − alpha), so the
			// alpha 16 box in Main darkens what is behind it by about 6%.
			renderState.AlphaBlendEnable = true;
			renderState.SourceBlend = Microsoft.DirectX.Direct3D.Blend.SourceAlpha;
			renderState.DestinationBlend = Microsoft.DirectX.Direct3D.Blend.InvSourceAlpha;
			this.dev.SetTextureStageState(0, Microsoft.DirectX.Direct3D.TextureStageStates.AlphaOperation, 4);
			this.dev.SetTextureStageState(0, Microsoft.DirectX.Direct3D.TextureStageStates.AlphaArgument1, 2);
			this.dev.SetTextureStageState(0, Microsoft.DirectX.Direct3D.TextureStageStates.AlphaArgument2, 1);
			this.verts = new Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured[4];
			// Holds exactly four vertices in the managed pool, so every drawRect locks and
			// rewrites the whole buffer.
			this.vertexBuffer = new Microsoft.DirectX.Direct3D.VertexBuffer(typeof(Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured), 4, this.dev, Microsoft.DirectX.Direct3D.Usage.None, Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured.Format, Microsoft.DirectX.Direct3D.Pool.Managed);
			// Must come before any Sprite or PeldariaFont is created. Both use the device or the
			// measuring Graphics that these calls set up.
			Sprite.Init(this.dev);
			PeldariaFont.Init();
		}
		/// <summary>
		/// Only the colour target is cleared; no depth or stencil buffer is requested.
		/// </summary>
		public void Clear(Color color)
		{
			this.dev.Clear(Microsoft.DirectX.Direct3D.ClearFlags.Target, color, 1f, 0);
		}
		/// <summary>
		/// Begin and End bracket all drawing of a frame; Present goes after End.
		/// </summary>
		public void Begin()
		{
			this.dev.BeginScene();
		}
		public void End()
		{
			this.dev.EndScene();
		}
		public void Present()
		{
			// Any exception from Present is caught and dropped, so the loop goes on.
			try
			{
				this.dev.Present();
			}
			catch
			{
			}
		}
		/// <summary>
		/// Moves the text cursor; the next DrawText without coordinates starts here.
		/// </summary>
		public void Locate(float x, float y)
		{
			this.LastX = x;
			this.LastY = y;
		}
		public void Origin(float x, float y)
		{
			this.OriginX = x;
			this.OriginY = y;
		}
		public void Home()
		{
			this.LastX = this.OriginX;
			this.LastY = this.OriginY;
		}
		/// <summary>
		/// Stores the back buffer surface in a field. EndGraphics must follow to release the
		/// Graphics and dispose that surface; a second BeginGraphics before it would overwrite the
		/// field.
		/// </summary>
		public Graphics BeginGraphics()
		{
			this.backbuffer = this.dev.GetBackBuffer(0, 0, Microsoft.DirectX.Direct3D.BackBufferType.Mono);
			return this.backbuffer.GetGraphics();
		}
		public void EndGraphics()
		{
			this.backbuffer.ReleaseGraphics();
			this.backbuffer.Dispose();
		}
		/// <summary>
		/// Fills a rectangle whose top-left corner is (x, y), with one colour on all four corners
		/// and no texture; the colour's alpha is blended by the render state set in the
		/// constructor.
		/// </summary>
		public void DrawBoxFill(float x, float y, float w, float h, Color color)
		{
			this.verts[0].X = x;
			this.verts[0].Y = y;
			this.verts[0].Tu = 0f;
			this.verts[0].Tv = 0f;
			this.verts[1].X = x + w;
			this.verts[1].Y = y;
			this.verts[1].Tu = 1f;
			this.verts[1].Tv = 0f;
			this.verts[2].X = x;
			this.verts[2].Y = y + h;
			this.verts[2].Tu = 0f;
			this.verts[2].Tv = 1f;
			this.verts[3].X = x + w;
			this.verts[3].Y = y + h;
			this.verts[3].Tu = 1f;
			this.verts[3].Tv = 1f;
			for (int i = 0; i < 4; i++)
			{
				this.verts[i].Z = 0f;
				this.verts[i].Color = color.ToArgb();
			}
			// A null Sprite converts to a null texture, so the quad draws with no texture bound.
			this.drawRect(this.verts, null);
		}
		/// <summary>
		/// (x, y) is the quad's centre and w, h its full size; tu, tv are the top-left texture
		/// coordinate and tw, th the width and height in texture space, so 0, 0, 1, 1 maps the
		/// whole texture. Example: w 32 at x 100 spans 84 to 116.
		/// </summary>
		public void DrawSprite(Sprite spr, float x, float y, float w, float h, float tu, float tv, float tw, float th, Color color)
		{
			int argb = color.ToArgb();
			w /= 2f;
			h /= 2f;
			this.Vert(0, x - w, y - h, 0f, tu, tv, 1f, argb);
			this.Vert(1, x + w, y - h, 0f, tu + tw, tv, 1f, argb);
			this.Vert(2, x - w, y + h, 0f, tu, tv + th, 1f, argb);
			this.Vert(3, x + w, y + h, 0f, tu + tw, tv + th, 1f, argb);
			this.drawRect(this.verts, spr);
		}
		/// <summary>
		/// Draws a size × size square centred on (x, y) and turned by rad radians. Adding 45° and
		/// scaling by sin 45° puts each corner at half the diagonal from the centre; at rad 0, size
		/// 32 gives sinOffset = cosOffset = 16, the same corners as the unrotated overload.
		/// </summary>
		public void DrawSprite(double rad, Sprite spr, float x, float y, float size, float tu, float tv, float tw, float th, Color color)
		{
			rad += Math.PI / 4;
			size *= this.Sin45Degree;
			float sinOffset = (float)(Math.Sin(rad) * size);
			float cosOffset = (float)(Math.Cos(rad) * size);
			int argb = color.ToArgb();
			this.Vert(0, x - sinOffset, y - cosOffset, 0f, tu, tv, 1f, argb);
			this.Vert(1, x + cosOffset, y - sinOffset, 0f, tu + tw, tv, 1f, argb);
			this.Vert(2, x - cosOffset, y + sinOffset, 0f, tu, tv + th, 1f, argb);
			this.Vert(3, x + sinOffset, y + cosOffset, 0f, tu + tw, tv + th, 1f, argb);
			this.drawRect(this.verts, spr);
		}
		/// <summary>
		/// These overloads map the whole texture (0, 0, 1, 1); those without a colour use white.
		/// </summary>
		public void DrawSprite(Sprite spr, float x, float y, float size, Color color)
		{
			this.DrawSprite(spr, x, y, size, size, 0f, 0f, 1f, 1f, color);
		}
		public void DrawSprite(Sprite spr, float x, float y, float size)
		{
			this.DrawSprite(spr, x, y, size, size, 0f, 0f, 1f, 1f, Color.White);
		}
		public void DrawSprite(double rad, Sprite spr, float x, float y, float size, Color color)
		{
			this.DrawSprite(rad, spr, x, y, size, 0f, 0f, 1f, 1f, color);
		}
		public void DrawSprite(double rad, Sprite spr, float x, float y, float size)
		{
			this.DrawSprite(rad, spr, x, y, size, 0f, 0f, 1f, 1f, Color.White);
		}
		/// <summary>
		/// Writes one scratch vertex at the given index with a packed ARGB colour.
		/// </summary>
		private void Vert(int index, float x, float y, float z, float u, float v, float rhw, int color)
		{
			this.verts[index].X = x;
			this.verts[index].Y = y;
			this.verts[index].Z = z;
			this.verts[index].Tu = u;
			this.verts[index].Tv = v;
			this.verts[index].Rhw = rhw;
			this.verts[index].Color = color;
		}
		/// <summary>
		/// Binds spr to texture stage 0, copies all four vertices into the buffer (offset and size
		/// 0 lock the whole buffer) and draws two triangles as a strip.
		/// </summary>
		private void drawRect(Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured[] verts, Sprite spr)
		{
			this.dev.SetTexture(0, spr);
			Microsoft.DirectX.GraphicsStream graphicsStream = this.vertexBuffer.Lock(0, 0, Microsoft.DirectX.Direct3D.LockFlags.None);
			graphicsStream.Write(verts);
			this.vertexBuffer.Unlock();
			this.dev.SetStreamSource(0, this.vertexBuffer, 0);
			this.dev.VertexFormat = Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured.Format;
			this.dev.DrawPrimitives(Microsoft.DirectX.Direct3D.PrimitiveType.TriangleStrip, 0, 2);
		}
		private void drawRect4(Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured[] verts)
		{
			Microsoft.DirectX.GraphicsStream graphicsStream = this.vertexBuffer.Lock(0, 0, Microsoft.DirectX.Direct3D.LockFlags.None);
			graphicsStream.Write(verts);
			this.vertexBuffer.Unlock();
			this.dev.SetStreamSource(0, this.vertexBuffer, 0);
			this.dev.VertexFormat = Microsoft.DirectX.Direct3D.CustomVertex.TransformedColoredTextured.Format;
			this.dev.DrawPrimitives(Microsoft.DirectX.Direct3D.PrimitiveType.TriangleStrip, 0, 4);
		}
	}
	/// <summary>
	/// Texture cut from a rectangle of a bitmap; width and height are its size in pixels. Init must
	/// run first, since the constructor builds the texture on the static device.
	/// </summary>
	public class Sprite
	{
		public Microsoft.DirectX.Direct3D.Texture tex;
		public int width { get; private set; }
		public int height { get; private set; }
		private static Microsoft.DirectX.Direct3D.Device dev;
		public static void Init(Microsoft.DirectX.Direct3D.Device dev)
		{
			Sprite.dev = dev;
		}
		/// <summary>
		/// Lets a Sprite be passed where a Texture is expected; null gives null, which drawRect
		/// uses to draw untextured.
		/// </summary>
		public static implicit operator Microsoft.DirectX.Direct3D.Texture(Sprite s)
		{
			return (s != null) ? s.tex : null;
		}
		/// <summary>
		/// Draws the source shifted by (-x, -y) into a new w × h bitmap, so the copy holds the
		/// region starting at (x, y). Example: x 64, y 32, w and h 32 gives the third tile of the
		/// second row of a 32-pixel grid.
		/// </summary>
		public Sprite(Bitmap bitmap, int x, int y, int w, int h)
		{
			Bitmap copy = new Bitmap(w, h);
			Graphics graphics = Graphics.FromImage(copy);
			graphics.DrawImageUnscaled(bitmap, -x, -y);
			graphics.Dispose();
			this.tex = Microsoft.DirectX.Direct3D.Texture.FromBitmap(Sprite.dev, copy, Microsoft.DirectX.Direct3D.Usage.None, Pool.Managed);
			this.width = copy.Width;
			this.height = copy.Height;
			copy.Dispose();
		}
	}
	/// <summary>
	/// Loads a bitmap from a file; the implicit conversion hands that bitmap to code such as
	/// Sprite's constructor.
	/// </summary>
	public class Image
	{
		private Bitmap bmp;
		public Image(string filename)
		{
			this.bmp = new Bitmap(filename);
		}
		public static implicit operator Bitmap(Image x)
		{
			return x.bmp;
		}
		/// <summary>
		/// Makes every pixel with the top-left pixel's colour transparent; run it before cutting
		/// Sprites, since they copy pixels when built.
		/// </summary>
		public void SetColorkey()
		{
			this.bmp.MakeTransparent(this.bmp.GetPixel(0, 0));
		}
		/// <summary>
		/// Same, keyed on the bottom-right pixel.
		/// </summary>
		public void SetColorkeyRightBottom()
		{
			this.bmp.MakeTransparent(this.bmp.GetPixel(this.bmp.Width - 1, this.bmp.Height - 1));
		}
	}
	/// <summary>
	/// Demo window and entry point; the tile sheet and its Sprites are static and shared by Main
	/// and the SizeChanged handler.
	/// </summary>
	public class PeldariaForm : Form
	{
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Stays false until the device exists, so InitResouce does nothing for SizeChanged events
		/// raised earlier.
		/// </summary>
		private static bool peldariaInit = false;
		private static Image sheet;
		/// <summary>
		/// 132 tiles: 11 columns by 12 rows of 32-pixel cells.
		/// </summary>
		private static Sprite[] tiles;
		public PeldariaForm()
		{
			this.InitializeComponent();
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			base.SuspendLayout();
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Name = "Form1";
			this.Text = "Peldaria App";
			this.SizeChanged += new System.EventHandler(this.Form1_SizeChanged);
			base.ResumeLayout(false);
		}
		/// <summary>
		/// Loads the sheet, keys out the top-left pixel colour and cuts it into tiles. Once
		/// peldariaInit is set, every call, including each SizeChanged, reloads the file and builds
		/// all 132 Sprites again. If loading fails it shows the exception and asks the application
		/// to exit.
		/// </summary>
		private static void InitResouce()
		{
			if (!PeldariaForm.peldariaInit)
			{
				return;
			}
			try
			{
				PeldariaForm.sheet = new Image("ff1jobs.png");
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.ToString());
				System.Windows.Forms.Application.Exit();
				return;
			}
			PeldariaForm.sheet.SetColorkey();
			PeldariaForm.tiles = new Sprite[132];
			for (int i = 0; i < 12; i++)
			{
				for (int j = 0; j < 11; j++)
				{
					// Index is column + row × 11; row 2, column 3 gives 25, cut at (96, 64).
					PeldariaForm.tiles[j + i * 11] = new Sprite(PeldariaForm.sheet, j * 32, i * 32, 32, 32);
				}
			}
		}
		[STAThread]
		private static void Main()
		{
			PeldariaForm peldariaForm = new PeldariaForm();
			// A fixed border and no maximize box keep the client area at 640x480, the back buffer
			// size.
			peldariaForm.MaximizeBox = false;
			peldariaForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			peldariaForm.Show();
			// Set after Show, while peldariaInit is still false, so the SizeChanged it raises does
			// nothing.
			peldariaForm.ClientSize = new System.Drawing.Size(640, 480);
			// The device is created on the form, and its constructor also initialises Sprite and
			// PeldariaFont.
			Peldaria peldaria = new Peldaria(peldariaForm);
			// Resource loading is enabled only now that Sprite has its device.
			PeldariaForm.peldariaInit = true;
			PeldariaForm.InitResouce();
			PeldariaFont arialFont = new PeldariaFont(peldaria, "Arial", 16f, System.Drawing.FontStyle.Bold);
			PeldariaFont gothicFont = new PeldariaFont(peldaria, "ＭＳ ゴシック", 48f, System.Drawing.FontStyle.Regular);
			PeldariaInput peldariaInput = new PeldariaInput();
			// Time in ms at which the next fixed step is due.
			double nextFrame = Environment.TickCount;
			float frameInterval = 16.666666f;
			double angle = 0.0;
			float sizeDelta = 0f;
			int drawTimeShown = 0;
			int fps = 0;
			int lastFpsTick = 0;
			int frameCount = 0;
			int drawTimeSum = 0;
			while (peldariaForm.Created)
			{
				double now = Environment.TickCount;
				// TickCount wraps to a negative value after about 24.9 days. The steps then start again
				// from the new count, or the loop would only sleep from then on.
				if (now < nextFrame - frameInterval)
				{
					nextFrame = now;
				}
				// A step is due: input and state advance every step, even when drawing is skipped.
				if (now >= nextFrame)
				{
					PeldariaInput.Pad pad = peldariaInput.Update();
					if (pad.left)
					{
						angle -= 0.04;
					}
					if (pad.right)
					{
						angle += 0.04;
					}
					if (pad.up)
					{
						sizeDelta += 0.1f;
					}
					if (pad.down)
					{
						sizeDelta -= 0.1f;
					}
					// Draws only if less than one interval behind; further behind, steps run
					// without drawing until the schedule catches up. Example: nextFrame 1000, now
					// 1010 draws, now 1040 does not.
					if (now < nextFrame + frameInterval)
					{
						peldaria.Begin();
						// Background channels swing slowly with time: red 35–125, green 35–105,
						// blue 15–105.
						int red = (int)(80.0 + 45.0 * Math.Sin(now / 1000.0));
						int green = (int)(70.0 + 35.0 * Math.Sin(now / 900.0));
						int blue = (int)(60.0 + 45.0 * Math.Sin(now / 1100.0));
						peldaria.Clear(System.Drawing.Color.FromArgb(red, green, blue));
						// Sheet columns used as animation frames, cycled as 0, 2, 0, 4.
						int[] animFrames = new int[]
						{
							0,
							2,
							0,
							4
						};
						int drawTime = Environment.TickCount;
						for (int i = 0; i < 1; i++)
						{
							int tick = Environment.TickCount;
							for (int j = 0; j < 15; j++)
							{
								for (int k = 0; k < 20; k++)
								{
									// Sheet row is (k × 5 + j) mod 11 and column an animation
									// frame that moves on every 64 ms, offset by k so columns are
									// out of step. Example: k 1, j 0, tick 128 gives row 5, frame
									// slot (2 + 1) & 3 = 3, column 4, tile 59.
									int index = ((k * 5 + j) % 11) * 11 + animFrames[(tick / 64 + k) & 3];
									// Scrolls left one pixel every d ms, where d = (13j mod 5) +
									// (8k mod 3) + 8 lies in 8 to 14; adding 640 before the last
									// modulo keeps the result in 0 to 639.
									int px = (k * 32 + 16 - tick / (13 * j % 5 + 8 * k % 3 + 8) % 640 + 640) % 640;
									// Each row gets a fixed 0–18 pixel vertical jitter plus 16,
									// since DrawSprite takes the centre.
									int py = j * 32 + (k * 3 + j * 11) % 19 + 16;
									// Checkerboard: cells where k and j differ in parity draw
									// upright, the others turned by angle; Up and Down change the
									// size by 0.1 per step.
									if (((k ^ j) & 1) == 1)
									{
										peldaria.DrawSprite(PeldariaForm.tiles[index], px, py, 32f + sizeDelta);
									}
									else
									{
										peldaria.DrawSprite(angle, PeldariaForm.tiles[index], px, py, 32f + sizeDelta);
									}
								}
							}
						}
						// Milliseconds spent issuing the tile draws, summed per second for the aaX
						// line.
						drawTime = Environment.TickCount - drawTime;
						peldaria.BeginGraphics();
						frameCount++;
						drawTimeSum += drawTime;
						// Casting the difference to uint gives the right elapsed time even across
						// a TickCount wrap. Once 1000 ms have passed, the frame count becomes the
						// shown fps and the sums restart.
						if ((uint)(Environment.TickCount - lastFpsTick) >= 1000)
						{
							lastFpsTick = Environment.TickCount;
							fps = frameCount;
							drawTimeShown = drawTimeSum;
							drawTimeSum = 0;
							frameCount = 0;
						}
						// Alpha 16 black over the top half dims the tiles behind the text.
						peldaria.DrawBoxFill(0f, 0f, 640f, 240f, System.Drawing.Color.FromArgb(16, 0, 0, 0));
						arialFont.Shadow = System.Drawing.Color.FromArgb(200, 0, 0, 128);
						gothicFont.Shadow = System.Drawing.Color.FromArgb(200, 0, 0, 0);
						// Gothic's line advance and shadow offset become 48 × 0.5 = 24 px and its
						// glyphs draw at half size; arial keeps the CurrentSize from its
						// constructor, 16 × Ascent / EmHeight.
						gothicFont.Ratio = 0.5f;
						gothicFont.Shadowed = true;
						peldaria.Origin(0f, 0f);
						peldaria.Home();
						gothicFont.DrawTextLine(System.Drawing.Color.FromArgb(80, 180, 200), string.Format("えふぴーえす{0}", fps));
						arialFont.DrawText(System.Drawing.Color.White, string.Format("Cache:{0}", gothicFont.cacheCount));
						gothicFont.DrawTextLine(System.Drawing.Color.White, string.Format("aaX={0}", drawTimeShown));
						arialFont.DrawTextLine(System.Drawing.Color.White, string.Format("0123456789ABCDEFabcdef"));
						gothicFont.DrawTextLine(System.Drawing.Color.White, string.Format("0123456789ABCDEFabcdef"));
						// Y after the first five lines; the second column of metrics starts here
						// at x 300.
						float lastY = peldaria.LastY;
						arialFont.DrawTextLine(System.Drawing.Color.White, string.Format("Ascent:{0}", arialFont.Ascent));
						arialFont.DrawTextLine(System.Drawing.Color.White, string.Format("Descent:{0}", arialFont.Descent));
						arialFont.DrawTextLine(System.Drawing.Color.White, string.Format("EmHeight:{0}", arialFont.EmHeight));
						arialFont.DrawTextLine(System.Drawing.Color.White, string.Format("LineSpacing:{0}", arialFont.LineSpacing));
						arialFont.DrawTextLine(System.Drawing.Color.White, string.Format("Ratio:{0}", arialFont.Ratio));
						peldaria.Origin(300f, lastY);
						peldaria.Home();
						gothicFont.DrawTextLine(System.Drawing.Color.White, string.Format("Ascent:{0}", gothicFont.Ascent));
						gothicFont.DrawTextLine(System.Drawing.Color.White, string.Format("Descent:{0}", gothicFont.Descent));
						gothicFont.DrawTextLine(System.Drawing.Color.White, string.Format("EmHeight:{0}", gothicFont.EmHeight));
						gothicFont.DrawTextLine(System.Drawing.Color.White, string.Format("LineSpacing:{0}", gothicFont.LineSpacing));
						gothicFont.DrawTextLine(System.Drawing.Color.White, string.Format("Ratio:{0}", gothicFont.Ratio));
						peldaria.EndGraphics();
						peldaria.End();
						peldaria.Present();
					}
					// Advances from the schedule, not from now, so late steps are made up.
					nextFrame += frameInterval;
				}
				else
				{
					// Not due yet: yield for about a millisecond rather than spin.
					System.Threading.Thread.Sleep(1);
				}
				// Keeps the form processing messages; the loop ends once the form is closed and
				// Created becomes false.
				System.Windows.Forms.Application.DoEvents();
			}
		}
		/// <summary>
		/// Reloads the tiles on every size change once the device exists.
		/// </summary>
		private void Form1_SizeChanged(object sender, EventArgs e)
		{
			PeldariaForm.InitResouce();
		}
	}
	/// <summary>
	/// Renders characters with GDI+ into textures, caches them per char, and draws them at the
	/// Peldaria text cursor.
	/// </summary>
	public class PeldariaFont
	{
		/// <summary>
		/// 1×1 bitmap whose Graphics is used only to measure characters.
		/// </summary>
		private static Bitmap WorkBitmap = new Bitmap(1, 1);
		/// <summary>
		/// Layout box large enough that measured glyphs are not clipped.
		/// </summary>
		private static RectangleF AllRect = new RectangleF(0f, 0f, 9999f, 9999f);
		private static Brush WhiteBrush = new SolidBrush(Color.White);
		/// <summary>
		/// Set up by Init to measure only the first character of a string.
		/// </summary>
		private static StringFormat WorkFormat = new StringFormat();
		private System.Drawing.Font font;
		/// <summary>
		/// One Sprite per character ever drawn; entries are never removed, and cacheCount counts
		/// them.
		/// </summary>
		private Dictionary<char, Sprite> cache;
		public int cacheCount { get; private set; }
		private int YBase;
		/// <summary>
		/// Width of "X", used for characters whose measured width is zero.
		/// </summary>
		private readonly int DefaultWidth;
		public float Size { get; private set; }
		private Peldaria peldaria;
		private static Graphics WorkGraphics;
		public static void Init()
		{
			// Shared measuring surface. It must be set up before any PeldariaFont is constructed.
			PeldariaFont.WorkGraphics = Graphics.FromImage(PeldariaFont.WorkBitmap);
			PeldariaFont.WorkFormat.SetMeasurableCharacterRanges(new CharacterRange[]
			{
				new CharacterRange(0, 1)
			});
			PeldariaFont.WorkFormat.FormatFlags = StringFormatFlags.FitBlackBox;
		}
		/// <summary>
		/// Text height in pixels times Ratio; sets each line's Y advance and the shadow offset.
		/// Only the Ratio setter updates it.
		/// </summary>
		private float CurrentSize;
		public readonly int PixelHeight;
		public readonly int Ascent;
		public readonly int Descent;
		public readonly int EmHeight;
		public readonly int LineSpacing;
		/// <summary>
		/// Reads the family's design metrics, creates the GDI+ font and measures "X" for the
		/// default width.
		/// </summary>
		public PeldariaFont(Peldaria peldaria, string facename, float pixels, FontStyle style)
		{
			this.peldaria = peldaria;
			this.PixelHeight = (int)pixels;
			FontFamily fontFamily = new FontFamily(facename);
			this.EmHeight = fontFamily.GetEmHeight(style);
			this.Ascent = fontFamily.GetCellAscent(style);
			this.Descent = fontFamily.GetCellDescent(style);
			this.LineSpacing = fontFamily.GetLineSpacing(style);
			// Goes through the Ratio setter, so CurrentSize becomes PixelHeight × Ascent /
			// EmHeight; the later assignment of 1 to the field skips the setter, so that
			// CurrentSize stays for line spacing while glyphs draw at full size.
			this.Ratio = 1f * this.Ascent / this.EmHeight;
			// 0.75 converts pixels to points at 96 DPI: 16 px gives a 12 pt font.
			this.font = new System.Drawing.Font(facename, pixels * 0.75f, style);
			this.cache = new Dictionary<char, Sprite>();
			this.cacheCount = 0;
			this.Size = pixels;
			Rectangle rectangle = this.CharSize("X");
			this.YBase = rectangle.Height - (int)pixels;
			this.DefaultWidth = rectangle.Width;
			this.ratio = 1f;
			// Set on the field, so shadowing stays off until Shadow or Shadowed is set.
			this.shadow = Color.FromArgb(128, 0, 0, 0);
		}
		/// <summary>
		/// Returns the first character's measured box, truncating its position and rounding its
		/// size up; a zero width becomes DefaultWidth and a zero height 1, so Get can build a
		/// bitmap from it.
		/// </summary>
		private Rectangle CharSize(string s)
		{
			Region[] regions = PeldariaFont.WorkGraphics.MeasureCharacterRanges(s, this.font, PeldariaFont.AllRect, PeldariaFont.WorkFormat);
			RectangleF bounds = regions[0].GetBounds(PeldariaFont.WorkGraphics);
			int x = (int)bounds.X;
			int y = (int)bounds.Y;
			int width = (int)Math.Ceiling(bounds.Width);
			int height = (int)Math.Ceiling(bounds.Height);
			if (width == 0)
			{
				width = this.DefaultWidth;
			}
			if (height == 0)
			{
				height = 1;
			}
			return new Rectangle(x, y, width, height);
		}
		/// <summary>
		/// Returns the cached Sprite, or renders the character once in white into a bitmap the size
		/// of its box and turns that into a texture.
		/// </summary>
		private Sprite Get(char ch)
		{
			if (this.cache.ContainsKey(ch))
			{
				return this.cache[ch];
			}
			string text = ch.ToString();
			Rectangle rectangle = this.CharSize(text);
			Bitmap bitmap = new Bitmap(rectangle.Width, rectangle.Height);
			Graphics graphics = Graphics.FromImage(bitmap);
			// Offsetting by the box's position puts the glyph's measured box at the bitmap's
			// origin.
			graphics.DrawString(text, this.font, PeldariaFont.WhiteBrush, -rectangle.X, -rectangle.Y);
			graphics.Dispose();
			Sprite sprite = new Sprite(bitmap, 0, 0, rectangle.Width, rectangle.Height);
			bitmap.Dispose();
			this.cacheCount++;
			this.cache[ch] = sprite;
			return sprite;
		}
		/// <summary>
		/// (x, y) is the character's top-left; the sprite is scaled by Ratio and centred for
		/// DrawSprite, and the drawn width is returned as the advance. Example: a 10 × 20 glyph at
		/// ratio 0.5 draws 5 × 10 centred at (x + 2.5, y + 5) and returns 5.
		/// </summary>
		public float DrawChar(float x, float y, Color color, char c)
		{
			Sprite sprite = this.Get(c);
			float width = sprite.width * this.ratio;
			float height = sprite.height * this.ratio;
			this.peldaria.DrawSprite(sprite, x + width / 2f, y + height / 2f, width, height, 0f, 0f, 1f, 1f, color);
			return width;
		}
		/// <summary>
		/// Moves LastX right by each character's advance; LastY does not change and no line
		/// breaking is done.
		/// </summary>
		private void _DrawText(Color color, string s)
		{
			for (int i = 0; i < s.Length; i++)
			{
				this.peldaria.LastX += this.DrawChar(this.peldaria.LastX, this.peldaria.LastY, color, s[i]);
			}
		}
		private void _DrawText(float x, float y, Color color, string s)
		{
			this.peldaria.Locate(x, y);
			this._DrawText(color, s);
		}
		private Color shadow;
		/// <summary>
		/// Setting a colour also turns shadowing on.
		/// </summary>
		public Color Shadow
		{
			get
			{
				return this.shadow;
			}
			set
			{
				this.shadow = value;
				this.shadowed = true;
			}
		}
		private bool shadowed;
		public bool Shadowed
		{
			get
			{
				return this.shadowed;
			}
			set
			{
				this.shadowed = value;
			}
		}
		private float ratio;
		/// <summary>
		/// Scales drawn glyphs and recomputes CurrentSize; 48 px at 0.5 gives 24.
		/// </summary>
		public float Ratio
		{
			get
			{
				return this.ratio;
			}
			set
			{
				this.ratio = value;
				this.CurrentSize = this.PixelHeight * value;
			}
		}
		/// <summary>
		/// The shadow pass goes first, offset right and down by CurrentSize / 16 (1.5 px at 24), so
		/// the text draws over it; both passes start at (x, y), leaving the cursor after the main
		/// text.
		/// </summary>
		public void DrawText(float x, float y, Color color, string s)
		{
			if (this.shadowed)
			{
				this._DrawText(x + this.CurrentSize / 16f, y + this.CurrentSize / 16f, this.shadow, s);
			}
			this._DrawText(x, y, color, s);
		}
		public void DrawText(Color color, string s)
		{
			this.DrawText(this.peldaria.LastX, this.peldaria.LastY, color, s);
		}
		/// <summary>
		/// After drawing, X returns to OriginX and Y moves down by CurrentSize.
		/// </summary>
		public void DrawTextLine(float x, float y, Color color, string s)
		{
			this.DrawText(x, y, color, s);
			this.peldaria.LastX = this.peldaria.OriginX;
			this.peldaria.LastY += this.CurrentSize;
		}
		public void DrawTextLine(Color color, string s)
		{
			this.DrawTextLine(this.peldaria.LastX, this.peldaria.LastY, color, s);
		}
	}
}
