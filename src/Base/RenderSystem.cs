using System;
using System.Drawing;
using System.Windows.Forms;

using LorlaLor.Math;

namespace LorlaLor.Drawing.RenderSystem
{
	public enum LogLevel
	{
		Info,
		Warning,
		Error
	}

	/// <summary>
	/// Writes log lines to the console.
	/// </summary>
	public class Logger
	{
		public void LogLine(LogLevel level, string message)
		{
			Console.WriteLine("[" + level + "] " + message);
		}
	}

	/// <summary>
	/// What a render system is created with.
	/// </summary>
	public class RenderSystemCreateArgs
	{
		/// <summary>
		/// The control drawn into; a render system may replace it with a control of its own.
		/// </summary>
		public Control RenderTarget { get; set; }
		public Color BackgroundColor { get; set; }
		public CameraCreateArgs CameraCreateArgs { get; set; }
	}

	/// <summary>
	/// Handed through a frame to everything drawn in it.
	/// </summary>
	public class RenderSystemDrawArgs
	{
	}

	/// <summary>
	/// A render system draws frames into a render target through its camera. The public methods
	/// run the template methods that a render system implements.
	/// </summary>
	public abstract class RenderSystem
	{
		protected Logger logger = new Logger();
		protected RenderSystemCreateArgs _createArgs;
		protected Camera _camera;

		public abstract int MaxVertices { get; }
		public abstract int MaxIndices { get; }
		public abstract bool ShadersEnabled { get; }
		public abstract IntPtr RenderingContext { get; }

		public Camera Camera
		{
			get { return _camera; }
		}

		/// <summary>
		/// Creates the device in the create args' render target, then the camera.
		/// </summary>
		public bool Initialize(RenderSystemCreateArgs createArgs)
		{
			_createArgs = createArgs;
			return _initialize() && _createCamera();
		}

		/// <summary>
		/// Resets the render system to the render target's size.
		/// </summary>
		public void Reset()
		{
			_resetRenderSystem();
		}

		/// <summary>
		/// Begins a frame, drawn through the camera.
		/// </summary>
		public void BeginRender(RenderSystemDrawArgs drawArgs)
		{
			_beginRender(drawArgs);
			_camera.Update(0.0f);
		}

		public void EndRender()
		{
			_endRender();
		}

		/// <summary>
		/// The ray under a window point, from the near to the far plane.
		/// </summary>
		public void UnprojectRay(int x, int y, out Vector3 begin, out Vector3 end)
		{
			_unprojectRay(x, y, out begin, out end);
		}

		protected abstract bool _initialize();
		protected abstract void _resetRenderSystem();
		protected abstract bool _createCamera();
		protected abstract void _beginRender(RenderSystemDrawArgs drawArgs);
		protected abstract void _endRender();
		protected abstract void _unprojectRay(int x, int y, out Vector3 begin, out Vector3 end);
	}
}
