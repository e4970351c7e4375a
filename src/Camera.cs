/*
 * Implements an arcball camera that drives the OpenGL modelview matrix from mouse gestures.
 * ThisTransformation is the live transform, and LastTransformation is a snapshot taken when a drag
 * or wheel step begins; each move builds a relative rotation, scale or pan and combines it with
 * that snapshot. Update loads the modelview from the live transform, after a translation along z
 * by the create-args eye point. UpdatedProjectionParameters sets the viewport, the arcball bounds
 * and the perspective, while UpdatedViewParameters and SetRotation reset both transforms. OnDrag
 * does nothing until OnBeginDrag has set the dragging flag, stored the snapshot and anchored the
 * arcball.
 */
using System;
using System.Drawing;

using LorlaLor.Math;
using LorlaLor.Drawing.RenderSystem;

using Tao;
using Tao.OpenGl;

namespace LorlaLor.Drawing.OpenGL.RenderSystem
{
	public class Camera : LorlaLor.Drawing.RenderSystem.Camera
	{
		/// <summary>
		/// 球状相机半径
		/// </summary>
		private float _radius;
		public float Radius
		{
			get { return _radius; }
			set { _radius = value; }
		}

		/// <summary>
		/// 投影矩阵
		/// </summary>
		private Matrix4 _projMatrix;
		public Matrix4 ProjectionMatrix
		{
			get { return _projMatrix; }
		}

		/// <summary>
		/// 视图矩阵
		/// </summary>
		private Matrix4 _viewMatrix;
		public Matrix4 ViewMatrix
		{
			get { return _viewMatrix; }
		}

		/// <summary>
		/// 旋转度数
		/// </summary>
		private Vector3 _rotations;

		/// <summary>
		/// 记录上一次点击坐标
		/// </summary>
		private Point _lastPt;

		/// <summary>
		/// 移动平移系数
		/// </summary>
		private const float _panFactor = 50.0f;
		/// <summary>
		/// 是否处于拖动视图模式
		/// </summary>
		private bool _dragging;

		/// <summary>
		/// The 640x480 bounds only last until the constructor calls UpdatedProjectionParameters,
		/// which resizes the arcball to the real window.
		/// </summary>
		private arcball arcBall = new arcball(640.0f, 480.0f);

		/// <summary>
		/// Column-major copy of ThisTransformation, in the layout glMultMatrixf expects in Update.
		/// </summary>
		private float[] matrix = new float[16];

		/// <summary>
		/// Fixed at the start of a gesture, so each drag move applies its change to the same base
		/// and moves do not compound.
		/// </summary>
		private LorlaLor.Drawing.RenderSystem.Matrix4f LastTransformation = new LorlaLor.Drawing.RenderSystem.Matrix4f();

		private LorlaLor.Drawing.RenderSystem.Matrix4f ThisTransformation = new LorlaLor.Drawing.RenderSystem.Matrix4f();

		public Camera(CameraCreateArgs createArgs)
		  : base(createArgs)
		{
			// Projection comes first so the viewport and arcball bounds exist; the view step then
			// derives Radius and zeroes both transforms.
			_radius = 10.0f;
			_projMatrix = Matrix4.Identity;
			_viewMatrix = Matrix4.Identity;
			_rotations = Vector3.Zero;
			_eyePt.z = 0.0f;
			UpdatedProjectionParameters();
			UpdatedViewParameters();
		}

		/// <summary>
		/// 升级矩阵
		/// </summary>
		public override void Update(float dt)
		{
			ThisTransformation.GetColumnMajor(matrix);
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glLoadIdentity();
			// The dt argument is not used; the modelview is rebuilt entirely from the create-args
			// eye z and the live transform.
			Gl.glTranslatef(0.0f, 0.0f, _createArgs.EyePt.z);
			Gl.glMultMatrixf(matrix);
		}

		/// <summary>
		/// 在改变视图参数后升级矩阵
		/// </summary>
		public override void UpdatedViewParameters()
		{
			// Distance from eye to target, e.g. target at the origin and eye at (0,0,10) gives 10.
			Radius = (_lookAt - _eyePt).Length;

			LastTransformation.SetIdentity();
			ThisTransformation.SetIdentity();
			ThisTransformation.Pan = new LorlaLor.Drawing.RenderSystem.Vector3f(_eyePt.x, _eyePt.y, _eyePt.z);
			ThisTransformation.Scale = 1.0f;
			ThisTransformation.Rotation = new LorlaLor.Drawing.RenderSystem.Quat4f();
			ThisTransformation.GetColumnMajor(matrix);
		}

		/// <summary>
		/// 操作相机的偏移
		/// </summary>
		public override void SetRotation(LorlaLor.Math.Quaternion q)
		{
			base.SetRotation(q);
			// The quaternion is copied field by field into the render-system type; clearing both
			// transforms first makes it replace any rotation built up by earlier drags.
			LorlaLor.Drawing.RenderSystem.Quat4f tq = new LorlaLor.Drawing.RenderSystem.Quat4f();
			tq.x = q.x;
			tq.y = q.y;
			tq.z = q.z;
			tq.w = q.w;
			LastTransformation.SetIdentity();
			ThisTransformation.SetIdentity();
			ThisTransformation.Pan = new LorlaLor.Drawing.RenderSystem.Vector3f(_eyePt.x, _eyePt.y, _eyePt.z);
			ThisTransformation.Scale = 1.0f;
			ThisTransformation.Rotation = tq;
			ThisTransformation.GetColumnMajor(matrix);
		}

		/// <summary>
		/// 更改投影参数后发生
		/// </summary>
		public override void UpdatedProjectionParameters()
		{
			// The float denominator forces float division, e.g. 800x600 gives 1.333; a zero height
			// is treated as 1 to avoid dividing by zero.
			float aspectRatio = _createArgs.WindowSize.Width / (_createArgs.WindowSize.Height == 0 ? 1.0f : (float)_createArgs.WindowSize.Height);
			Gl.glViewport(0, 0, _createArgs.WindowSize.Width, _createArgs.WindowSize.Height);

			arcBall.setBounds(_createArgs.WindowSize.Width, _createArgs.WindowSize.Height);

			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glLoadIdentity();
			Glu.gluPerspective(_createArgs.Fov, aspectRatio, _createArgs.NearClip, _createArgs.FarClip);
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
		}

		/// <summary>
		/// 传入相机变化参数
		/// </summary>
		public override void OnBeginDrag(DraggingUpdateArgs camArgs)
		{
			_dragging = true;
			// Snapshot taken before any move, so every OnDrag of this gesture combines with it.
			LastTransformation.Value = ThisTransformation;
			arcBall.click(camArgs.MouseScreenPos);
			_lastPt = camArgs.MouseScreenPos;
		}

		/// <summary>
		/// 计算视图参数
		/// </summary>
		public override void OnDrag(DraggingUpdateArgs camArgs)
		{
			#region 单纯鼠标拖拉
			if (!_dragging)
			{
				return;
			}

			#region 旋转
			Quat4f rotq = new Quat4f();
			arcBall.drag(camArgs.MouseScreenPos, rotq);// Update End Vector And Get Rotation As Quaternion
			#endregion

			#region 放大缩小
			// Buttons are tested in the order middle, right, left, so when several are held the
			// first match wins; the arcball rotation above is computed in every case.
			if ((camArgs.Button & MouseButtons.Middle) > 0)
			{
				// Ratio of the drag start's distance from the screen origin to the current
				// point's, e.g. start (300,400) at 500 and current (150,200) at 250 gives scale 2.
				double scale = (System.Math.Sqrt(_lastPt.X * _lastPt.X + _lastPt.Y * _lastPt.Y)) / (System.Math.Sqrt(camArgs.MouseScreenPos.X * camArgs.MouseScreenPos.X + camArgs.MouseScreenPos.Y * camArgs.MouseScreenPos.Y));
				// With the start or the current point at the screen origin the ratio is zero or has no
				// value, and the view stays as the last step left it.
				if (scale == 0 || double.IsInfinity(scale) || double.IsNaN(scale))
					return;
				ThisTransformation.Scale = (float)scale;
				ThisTransformation.Pan = new LorlaLor.Drawing.RenderSystem.Vector3f(0.0f, 0.0f, 0.0f);
				ThisTransformation.Rotation = new LorlaLor.Drawing.RenderSystem.Quat4f();
				ThisTransformation.MatrixMultiply(ThisTransformation, LastTransformation);
			}
			#endregion

			#region 视图中心偏移
			else if ((camArgs.Button & MouseButtons.Right) > 0)
			{
				// Offsets are fractions of the window size, e.g. 80 px right in an 800 px window
				// gives 0.1, a pan of 5 units; y is negated because screen y grows downward.
				float dx = (float)(camArgs.MouseScreenPos.X - _lastPt.X) / _createArgs.WindowSize.Width;
				float dy = (float)(camArgs.MouseScreenPos.Y - _lastPt.Y) / _createArgs.WindowSize.Height;
				ThisTransformation.Pan = new LorlaLor.Drawing.RenderSystem.Vector3f(dx * _panFactor, -dy * _panFactor, 0.0f);
				ThisTransformation.Scale = 1.0f;
				ThisTransformation.Rotation = new LorlaLor.Drawing.RenderSystem.Quat4f();
				ThisTransformation.MatrixMultiply(ThisTransformation, LastTransformation);
			}
			#endregion

			#region 视图及物体变化
			else if ((camArgs.Button & MouseButtons.Left) > 0)
			{
				ThisTransformation.Pan = new LorlaLor.Drawing.RenderSystem.Vector3f(0.0f, 0.0f, 0.0f);
				ThisTransformation.Scale = 1.0f;
				ThisTransformation.Rotation = rotq;
				// Accumulate The Relative Update's Accumulate
				ThisTransformation.MatrixMultiply(ThisTransformation, LastTransformation);
			}
			#endregion

			#endregion
		}

		/// <summary>
		/// 鼠标拖动状态结束
		/// </summary>
		public override void OnEndDrag(DraggingUpdateArgs camArgs)
		{
			// The transform stays as the last OnDrag left it, and the next OnBeginDrag snapshots
			// it.
			_dragging = false;
		}

		/// <summary>
		/// 鼠标滚轮拖动时方法
		/// </summary>
		public override void OnWheelRotate(DraggingUpdateArgs camArgs)
		{
			if ((camArgs.Button & MouseButtons.None) > 0)
			{
				LastTransformation.Value = ThisTransformation;
				ThisTransformation.Scale = camArgs.WheelDelta > 0 ? 1.1f : 0.9f;
				ThisTransformation.Pan = new LorlaLor.Drawing.RenderSystem.Vector3f(0.0f, 0.0f, 0.0f);
				ThisTransformation.Rotation = new LorlaLor.Drawing.RenderSystem.Quat4f();
				ThisTransformation.MatrixMultiply(ThisTransformation, LastTransformation);
			}
		}
	}
}
