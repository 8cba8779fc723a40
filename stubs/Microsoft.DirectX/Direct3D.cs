// Stand-in for Managed DirectX 1.1 Direct3D, which needs Windows. It holds only what src/ uses:
// GDI+ draws each quad into a back-buffer bitmap, and Present copies that bitmap onto the window.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;

namespace Microsoft.DirectX
{
	public class GraphicsStream
	{
		internal CustomVertex.TransformedColoredTextured[] Vertices;
		public void Write(object value)
		{
			this.Vertices = (CustomVertex.TransformedColoredTextured[])((Array)value).Clone();
		}
	}
}

namespace Microsoft.DirectX.Direct3D
{
	public enum DeviceType { Hardware }
	public enum CreateFlags { SoftwareVertexProcessing }
	public enum SwapEffect { Discard }
	public enum PresentInterval { Immediate }
	public enum PresentFlag { LockableBackBuffer }
	public enum Cull { None }
	public enum Blend { SourceAlpha, InvSourceAlpha }
	public enum TextureStageStates { AlphaOperation, AlphaArgument1, AlphaArgument2 }
	public enum Usage { None }
	public enum Pool { Managed }
	public enum LockFlags { None }
	public enum ClearFlags { Target }
	public enum BackBufferType { Mono }
	public enum PrimitiveType { TriangleStrip }
	[Flags]
	public enum VertexFormats { Transformed = 4, Diffuse = 64, Texture1 = 256 }

	public class PresentParameters
	{
		public bool Windowed;
		public SwapEffect SwapEffect;
		public PresentInterval PresentationInterval;
		public int BackBufferWidth;
		public int BackBufferHeight;
		public int BackBufferCount;
		public PresentFlag PresentFlag;
	}

	public class RenderStateManager
	{
		public Cull CullMode { get; set; }
		public bool Lighting { get; set; }
		public bool AlphaBlendEnable { get; set; }
		public Blend SourceBlend { get; set; }
		public Blend DestinationBlend { get; set; }
	}

	public class CustomVertex
	{
		public struct TransformedColoredTextured
		{
			public const VertexFormats Format = VertexFormats.Transformed | VertexFormats.Diffuse | VertexFormats.Texture1;
			public float X;
			public float Y;
			public float Z;
			public float Rhw;
			public int Color;
			public float Tu;
			public float Tv;
		}
	}

	public class VertexBuffer
	{
		internal GraphicsStream Stream = new GraphicsStream();
		public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
		{
		}
		public GraphicsStream Lock(int offsetToLock, int sizeToLock, LockFlags flags)
		{
			return this.Stream;
		}
		public void Unlock()
		{
		}
	}

	public class Texture
	{
		internal Bitmap Bitmap;
		public static Texture FromBitmap(Device device, Bitmap image, Usage usage, Pool pool)
		{
			return new Texture { Bitmap = new Bitmap(image) };
		}
	}

	public class Surface
	{
		private Bitmap bitmap;
		private Graphics graphics;
		internal Surface(Bitmap bitmap)
		{
			this.bitmap = bitmap;
		}
		public Graphics GetGraphics()
		{
			this.graphics = Graphics.FromImage(this.bitmap);
			return this.graphics;
		}
		public void ReleaseGraphics()
		{
			this.graphics.Dispose();
		}
		/// <summary>
		/// The bitmap is the device's back buffer, which outlives this surface: there is nothing to release.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class Device
	{
		private Control window;
		private Bitmap backBuffer;
		private Graphics graphics;
		private Texture texture;
		private VertexBuffer streamSource;
		public RenderStateManager RenderState { get; private set; }
		public VertexFormats VertexFormat { get; set; }
		public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, PresentParameters[] presentationParameters)
		{
			this.window = renderWindow;
			this.backBuffer = new Bitmap(presentationParameters[0].BackBufferWidth, presentationParameters[0].BackBufferHeight);
			this.graphics = Graphics.FromImage(this.backBuffer);
			this.RenderState = new RenderStateManager();
		}
		/// <summary>
		/// Quads are always drawn with the texture's colour and alpha times the vertex colour,
		/// which is what the stage states that src/ sets ask for.
		/// </summary>
		public void SetTextureStageState(int stage, TextureStageStates state, int value)
		{
		}
		public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
		{
			this.graphics.Clear(color);
		}
		public void BeginScene()
		{
		}
		public void EndScene()
		{
		}
		public void Present()
		{
			using (Graphics windowGraphics = this.window.CreateGraphics())
			{
				windowGraphics.DrawImageUnscaled(this.backBuffer, 0, 0);
			}
		}
		public Surface GetBackBuffer(int swapChain, int backBuffer, BackBufferType backBufferType)
		{
			return new Surface(this.backBuffer);
		}
		public void SetTexture(int stage, Texture texture)
		{
			this.texture = texture;
		}
		public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes)
		{
			this.streamSource = streamData;
		}
		/// <summary>
		/// Draws the quad of the four vertices last written, in strip order top-left, top-right,
		/// bottom-left, bottom-right: the texture's Tu/Tv range tinted by the vertex colour, or
		/// the vertex colour alone when no texture is set.
		/// </summary>
		public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
		{
			CustomVertex.TransformedColoredTextured[] v = this.streamSource.Stream.Vertices;
			Color color = Color.FromArgb(v[0].Color);
			if (this.texture == null)
			{
				using (SolidBrush brush = new SolidBrush(color))
				{
					this.graphics.FillPolygon(brush, new PointF[] { Corner(v[0]), Corner(v[1]), Corner(v[3]), Corner(v[2]) });
				}
				return;
			}
			Bitmap bitmap = this.texture.Bitmap;
			RectangleF source = RectangleF.FromLTRB(v[0].Tu * bitmap.Width, v[0].Tv * bitmap.Height, v[3].Tu * bitmap.Width, v[3].Tv * bitmap.Height);
			ColorMatrix tint = new ColorMatrix();
			tint.Matrix00 = color.R / 255f;
			tint.Matrix11 = color.G / 255f;
			tint.Matrix22 = color.B / 255f;
			tint.Matrix33 = color.A / 255f;
			using (ImageAttributes attributes = new ImageAttributes())
			{
				attributes.SetColorMatrix(tint);
				// libgdiplus scales a source rectangle by the size of the whole bitmap, so a part of
				// it is copied out and drawn whole.
				Bitmap range = (source.Size == bitmap.Size) ? bitmap : bitmap.Clone(source, bitmap.PixelFormat);
				this.graphics.DrawImage(range, new PointF[] { Corner(v[0]), Corner(v[1]), Corner(v[2]) }, new RectangleF(PointF.Empty, range.Size), GraphicsUnit.Pixel, attributes);
				if (range != bitmap)
				{
					range.Dispose();
				}
			}
		}
		private static PointF Corner(CustomVertex.TransformedColoredTextured vertex)
		{
			return new PointF(vertex.X, vertex.Y);
		}
	}
}
