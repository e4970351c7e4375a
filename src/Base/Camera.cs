using System.Drawing;

using LorlaLor.Math;

namespace LorlaLor.Drawing.RenderSystem
{
	/// <summary>
	/// Mouse buttons of a drag. None is a bit of its own, set when no button is held.
	/// </summary>
	[System.Flags]
	public enum MouseButtons
	{
		None = 1,
		Left = 2,
		Right = 4,
		Middle = 8
	}

	/// <summary>
	/// What a camera is created with.
	/// </summary>
	public class CameraCreateArgs
	{
		public Vector3 EyePt { get; set; }
		public Vector3 LookAt { get; set; }
		public Size WindowSize { get; set; }
		/// <summary>
		/// Vertical field of view in degrees.
		/// </summary>
		public float Fov { get; set; }
		public float NearClip { get; set; }
		public float FarClip { get; set; }
	}

	/// <summary>
	/// The mouse state of a drag or wheel step.
	/// </summary>
	public class DraggingUpdateArgs
	{
		public Point MouseScreenPos { get; set; }
		public MouseButtons Button { get; set; }
		public int WheelDelta { get; set; }
	}

	/// <summary>
	/// A camera that the mouse drives; it loads its view into the device on Update.
	/// </summary>
	public abstract class Camera
	{
		protected CameraCreateArgs _createArgs;
		protected Vector3 _eyePt;
		protected Vector3 _lookAt;

		protected Camera(CameraCreateArgs createArgs)
		{
			_createArgs = createArgs;
			_eyePt = createArgs.EyePt;
			_lookAt = createArgs.LookAt;
		}

		public CameraCreateArgs CreateArgs
		{
			get { return _createArgs; }
		}

		public abstract void Update(float dt);
		public abstract void UpdatedViewParameters();
		public abstract void UpdatedProjectionParameters();
		public abstract void OnBeginDrag(DraggingUpdateArgs camArgs);
		public abstract void OnDrag(DraggingUpdateArgs camArgs);
		public abstract void OnEndDrag(DraggingUpdateArgs camArgs);
		public abstract void OnWheelRotate(DraggingUpdateArgs camArgs);

		/// <summary>
		/// Sets the view's rotation; a camera loads it into its view.
		/// </summary>
		public virtual void SetRotation(Quaternion q)
		{
		}
	}
}
