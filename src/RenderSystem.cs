/*
 * Implements the OpenGL back end of the render-system base class. _initialize creates a Tao
 * SimpleOpenGlControl inside the supplied render target and then replaces the render target with
 * it, so the client sizes later read in _createCamera and _resetRenderSystem come from the GL
 * control. It sets global GL state and one directional light. _beginRender and _endRender bracket
 * each frame by pushing and popping the modelview, and _unprojectRay turns a window point into a
 * ray using the camera's matrices. The capability properties query the current context on each
 * access.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Tao;
using Tao.Platform.Windows;
using Tao.OpenGl;

using LorlaLor.Math;
using LorlaLor.Drawing.RenderSystem;

namespace LorlaLor.Drawing.OpenGL.RenderSystem
{
	public class RenderSystem : LorlaLor.Drawing.RenderSystem.RenderSystem
	{
		#region OpenGL缓冲
		private SimpleOpenGlControl _control;
		#endregion

		#region RenderSystem 属性
		public override int MaxVertices
		{
			get
			{
				int[] maxVerts = new int[1];
				// Asks the driver for its recommended vertex limit each time the property is read,
				// so a context must be current.
				Gl.glGetIntegerv(Gl.GL_MAX_ELEMENTS_VERTICES, maxVerts);
				return maxVerts[0];
			}
		}

		public override int MaxIndices
		{
			get
			{
				int[] maxInds = new int[1];
				Gl.glGetIntegerv(Gl.GL_MAX_ELEMENTS_INDICES, maxInds);
				return maxInds[0];
			}
		}

		public override bool ShadersEnabled
		{
			get
			{
				// Shaders count as enabled only when all three extensions are present.
				return Gl.IsExtensionSupported("GL_ARB_shader_objects") && Gl.IsExtensionSupported("GL_ARB_vertex_shader") && Gl.IsExtensionSupported("GL_ARB_fragment_shader");
			}
		}
		#endregion

		#region RenderSystem 公共方法

		/// <summary>
		/// OpenGL渲染上下文
		/// </summary>
		public override IntPtr RenderingContext
		{
			get { return _control.RenderingContext; }
		}

		/// <summary>
		/// 使用缓冲区渲染
		/// </summary>
		public void MakeCurrent()
		{
			_control.MakeCurrent();
		}

		/// <summary>
		/// 初始化渲染系统
		/// </summary>
		override protected bool _initialize()
		{
			//初始化OpenGL_设备
			logger.LogLine(LogLevel.Info, "Creating OpenGL device...");
			{
				_control = new SimpleOpenGlControl();
				_control.InitializeContexts();
				_control.AutoFinish = true;
				_control.AutoSwapBuffers = true;
				_control.AutoCheckErrors = true;
				_control.AutoMakeCurrent = true;
				_control.Dock = DockStyle.Fill;
				// The control must be added to the original target before the field is replaced;
				// after that the control itself is the render target.
				_createArgs.RenderTarget.Controls.Add(_control);
				_createArgs.RenderTarget = _control;
			}

			//初始化绘图状态
			Gl.glShadeModel(Gl.GL_SMOOTH);
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			Gl.glEnable(Gl.GL_DEPTH_TEST);
			// Back faces are drawn here, unlike in OpenGLControl, which culls them.
			Gl.glDisable(Gl.GL_CULL_FACE);
			Gl.glHint(Gl.GL_PERSPECTIVE_CORRECTION_HINT, Gl.GL_NICEST);
			{
				Color c = _createArgs.BackgroundColor;
				Gl.glClearColor(c.R / 255.0f, c.G / 255.0f, c.B / 255.0f, 1.0f);
			}

			//初始化灯光
			initLights();

			logger.LogLine(LogLevel.Info, "...done!");

			return true;
		}

		/// <summary>
		/// 初始化灯光
		/// </summary>
		private void initLights()
		{
			// GL transforms a light position by the modelview current at the time it is set, so
			// identity is loaded first to fix the light in eye space.
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glLoadIdentity();
			float[] LightAmbient = { 0.0f, 0.0f, 0.0f, 1.0f };
			float[] LightDiffuse = { 1.0f, 1.0f, 1.0f, 1.0f };
			float[] LightSpecular = { 1.0f, 1.0f, 1.0f, 1.0f };
			// A w of 0 makes the light directional, coming from the direction (100,100,200).
			float[] LightPosition = { 100.0f, 100.0f, 200.0f, 0.0f };
			float[] GlobalAmbient = { 0.2f, 0.2f, 0.2f, 1.0f };
			Gl.glLightModelfv(Gl.GL_LIGHT_MODEL_AMBIENT, GlobalAmbient);
			Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_AMBIENT, LightAmbient);
			Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_DIFFUSE, LightDiffuse);
			Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_SPECULAR, LightSpecular);
			Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_POSITION, LightPosition);
			Gl.glEnable(Gl.GL_LIGHT0);
			Gl.glEnable(Gl.GL_LIGHTING);
			Gl.glEnable(Gl.GL_COLOR_MATERIAL);
			Gl.glLightModeli(Gl.GL_LIGHT_MODEL_TWO_SIDE, Gl.GL_FALSE);
			float[] MatSpec = { 0.13f, 0.13f, 0.13f, 1.0f };
			Gl.glColorMaterial(Gl.GL_FRONT_AND_BACK, Gl.GL_AMBIENT_AND_DIFFUSE);
			Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_SPECULAR, MatSpec);
			Gl.glMateriali(Gl.GL_FRONT_AND_BACK, Gl.GL_SHININESS, 128);

		}

		/// <summary>
		/// 重设渲染系统
		/// </summary>
		protected override void _resetRenderSystem()
		{
			logger.LogLine(LogLevel.Info, "Reseting render system");

			//改变窗口大小
			_camera.CreateArgs.WindowSize = _createArgs.RenderTarget.ClientSize;
			// The window size must be stored before the projection is rebuilt; the view step then
			// also clears any transform built up by drags.
			_camera.UpdatedProjectionParameters();
			_camera.UpdatedViewParameters();
			initLights();
		}

		/// <summary>
		/// 创建相机
		/// </summary>
		protected override bool _createCamera()
		{
			logger.LogLine(LogLevel.Info, "Creating camera");
			// The size is set before construction because the camera constructor already builds
			// the projection from it.
			_createArgs.CameraCreateArgs.WindowSize = _createArgs.RenderTarget.ClientSize;
			_camera = new LorlaLor.Drawing.OpenGL.RenderSystem.Camera(_createArgs.CameraCreateArgs);
			return true;
		}

		/// <summary>
		/// 开始渲染
		/// </summary>
		override protected void _beginRender(RenderSystemDrawArgs drawArgs)
		{
			// The modelview push here pairs with the pop in _endRender, so the two calls must
			// always be made together.
			_control.MakeCurrent();
			Gl.glEnable(Gl.GL_NORMALIZE);
			Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glPushMatrix();
		}

		/// <summary>
		/// 结束渲染
		/// </summary>
		override protected void _endRender()
		{
			Gl.glFlush();
			Gl.glPopMatrix();
		}

		/// <summary>
		///  由窗口坐标变换到3D空间坐标
		/// </summary>
		override protected void _unprojectRay(int x, int y, out LorlaLor.Math.Vector3 begin, out LorlaLor.Math.Vector3 end)
		{
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glPushMatrix();
			if (_camera != null)
			{
				//升级MODLVIEW矩阵和PROJECTIONview矩阵
				_camera.Update(10.0f);
			}
			//理解:鼠标的当前位置的物体的坐标可以通过视图矩阵投影变换后而得到的
			int[] viewport = new int[4];
			double[] modelview = new double[16];
			double[] projection = new double[16];

			Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, modelview);
			Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, projection);
			Gl.glGetIntegerv(Gl.GL_VIEWPORT, viewport);

			double tx = x;
			// y is flipped to GL's bottom-left origin; depth 0 unprojects to the near clip plane
			// and depth 1 to the far one, giving the two ends of the ray.
			double ty = viewport[3] - y;
			double px, py, pz;
			Glu.gluUnProject(tx, ty, 0.0f, modelview, projection, viewport, out px, out py, out pz);
			begin = new Vector3((float)px, (float)py, (float)pz);
			Glu.gluUnProject(tx, ty, 1.0f, modelview, projection, viewport, out px, out py, out pz);
			end = new Vector3((float)px, (float)py, (float)pz);
			Gl.glPopMatrix();
		}
		#endregion
	}
}
