// Stand-in for Tao.Platform.Windows' SimpleOpenGlControl: the real one calls the Windows DLLs
// (user32, gdi32, WGL). This one makes a GLX context on the control's own X window under Mono's
// X11 Windows Forms, with only the members the library calls.
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Tao.Platform.Windows
{
	/// <summary>
	/// A user control that owns a double-buffered GLX rendering context on its own window.
	/// </summary>
	public class SimpleOpenGlControl : UserControl
	{
		private const string LibGL = "libGL.so.1";
		private const int GLX_RGBA = 4;
		private const int GLX_DOUBLEBUFFER = 5;
		private const int GLX_DEPTH_SIZE = 12;

		[DllImport(LibGL)]
		private static extern IntPtr glXChooseVisual(IntPtr display, int screen, int[] attributes);
		[DllImport(LibGL)]
		private static extern IntPtr glXCreateContext(IntPtr display, IntPtr visual, IntPtr shareList, bool direct);
		[DllImport(LibGL)]
		private static extern bool glXMakeCurrent(IntPtr display, IntPtr drawable, IntPtr context);
		[DllImport(LibGL)]
		private static extern void glXSwapBuffers(IntPtr display, IntPtr drawable);
		[DllImport(LibGL)]
		private static extern void glXDestroyContext(IntPtr display, IntPtr context);
		[DllImport(LibGL)]
		private static extern void glFinish();
		[DllImport(LibGL)]
		private static extern int glGetError();
		[DllImport("libX11.so.6")]
		private static extern int XFree(IntPtr data);

		private IntPtr _display;
		private IntPtr _renderingContext;
		private Size _paintedSize;

		// On by default, so a control that sets none of them still draws on each paint.
		public bool AutoFinish { get; set; } = true;
		public bool AutoSwapBuffers { get; set; } = true;
		public bool AutoCheckErrors { get; set; }
		public bool AutoMakeCurrent { get; set; } = true;

		/// <summary>
		/// The GLX context, zero until InitializeContexts.
		/// </summary>
		public IntPtr RenderingContext
		{
			get { return _renderingContext; }
		}

		public SimpleOpenGlControl()
		{
			// GL draws the whole window, so Windows Forms paints no background over it.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.Opaque, true);
		}

		/// <summary>
		/// Creates the context on the X display that Windows Forms uses, and makes it current.
		/// </summary>
		public void InitializeContexts()
		{
			Type x11 = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11", true);
			BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
			_display = (IntPtr)x11.GetField("DisplayHandle", flags).GetValue(null);
			int screen = (int)x11.GetField("ScreenNo", flags).GetValue(null);
			IntPtr visual = glXChooseVisual(_display, screen, new int[] { GLX_RGBA, GLX_DOUBLEBUFFER, GLX_DEPTH_SIZE, 24, 0 });
			if (visual == IntPtr.Zero)
				throw new InvalidOperationException("No GLX visual with RGBA, double buffer and a 24-bit depth buffer");
			_renderingContext = glXCreateContext(_display, visual, IntPtr.Zero, true);
			XFree(visual);
			if (_renderingContext == IntPtr.Zero)
				throw new InvalidOperationException("glXCreateContext failed");
			MakeCurrent();
		}

		/// <summary>
		/// Makes the context current on this thread, drawing to this control's window.
		/// </summary>
		public void MakeCurrent()
		{
			if (!glXMakeCurrent(_display, Handle, _renderingContext))
				throw new InvalidOperationException("glXMakeCurrent failed");
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (_renderingContext == IntPtr.Zero)
				return;
			if (AutoMakeCurrent)
				MakeCurrent();
			if (ClientSize != _paintedSize)
			{
				// GLX sizes the buffers to the window after a swap only, so the first paint at a
				// new size swaps before it draws.
				glXSwapBuffers(_display, Handle);
				_paintedSize = ClientSize;
			}
			base.OnPaint(e);
			if (AutoFinish)
				glFinish();
			if (AutoCheckErrors)
			{
				int error = glGetError();
				if (error != 0)
					throw new InvalidOperationException("OpenGL error 0x" + error.ToString("X"));
			}
			if (AutoSwapBuffers)
				glXSwapBuffers(_display, Handle);
		}

		protected override void Dispose(bool disposing)
		{
			// Not from the finalizer's thread, which must not use the X display.
			if (disposing && _renderingContext != IntPtr.Zero)
			{
				glXMakeCurrent(_display, IntPtr.Zero, IntPtr.Zero);
				glXDestroyContext(_display, _renderingContext);
				_renderingContext = IntPtr.Zero;
			}
			base.Dispose(disposing);
		}
	}
}
