/*
 * Implements a self-contained OpenGL Windows Forms control that draws three coloured axes and lets
 * the mouse turn and move them. Mouse handlers update rotation angles and a translation stored in
 * fields and call Refresh; each paint rebuilds the modelview from those fields in
 * setupRenderMatrix. A left click released where it was pressed runs selection-mode picking, which
 * re-renders through a narrowed projection and stores the hit name. Events tell the owner about
 * rotation, selection and the Delete key. Initialize must create the GL contexts before it sets GL
 * state and lights, since those calls act on the current context.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Tao;
using Tao.Platform.Windows;
using Tao.OpenGl;

namespace LorlaLor.Drawing.OpenGL.RenderSystem
{
	public class OpenGLControl : SimpleOpenGlControl
	{
		/// <summary>
		/// Result of the last pick; 0 when nothing was hit or the hit was drawn under name 0.
		/// </summary>
		private uint lastSelection = 0;

		/// <summary>
		/// Angles in degrees, kept in [0,360) by clampAngle; a left drag changes them by one degree
		/// per pixel.
		/// </summary>
		private float rotX = 0.0f;
		private float rotY = 0.0f;
		private float rotZ = 0.0f;

		/// <summary>
		/// Translation applied after the scale by factor, so each pixel of right drag moves the
		/// scene 0.01 view units.
		/// </summary>
		private float movX = 0.0f;
		private float movY = 0.0f;
		private float movZ = 0.0f;

		/// <summary>
		/// Pointer positions from the previous event; mouse down resets them so a new drag starts
		/// with a zero delta.
		/// </summary>
		private int lastRotX = 0;
		private int lastRotY = 0;

		private int lastMoveX = 0;
		private int lastMoveY = 0;

		private bool _wireframe;

		/// <summary>
		/// Compared with the release point to tell a click from a drag.
		/// </summary>
		private Point _mouseDownPoint;

		public event EventHandler SelectState;

		public event EventHandler RotateState;

		public event EventHandler DeleteObject;

		/// <summary>
		/// 清除画布颜色
		/// </summary>
		private Color _backgroundColor;
		/// <summary>
		/// Setting this changes the clear colour of the current context at once; bytes become 0–1
		/// fractions, e.g. R 128 gives about 0.502, and alpha is always 1.
		/// </summary>
		public Color BackgroundColor
		{
			get { return _backgroundColor; }
			set
			{
				_backgroundColor = value;
				Gl.glClearColor(_backgroundColor.R / 255.0f, _backgroundColor.G / 255.0f, _backgroundColor.B / 255.0f, 1.0f);
			}
		}

		/// <summary>
		/// 将角度转换到[0,360)范围内
		/// </summary>
		float clampAngle(float a)
		{
			// The value is split into whole degrees and fraction, so 725.5 gives 5.5; values
			// already in [0,360) are returned as they are.
			int i = (int)a;
			float f = a - i;
			if (i >= 360)
			{
				a = (i % 360) + f;
			}
			else if (a < 0)
			{
				// The negative fraction is added back, so -0.5 gives 359.5, and the outer modulo
				// makes a whole negative multiple of 360 give 0.
				a = (360 - (System.Math.Abs(i % 360)) + f) % 360;
			}
			return a;
		}

		/// <summary>
		/// Uniform scale applied to the whole scene before translation and rotation.
		/// </summary>
		private float factor = 0.01f;
		public OpenGLControl()
		{
			InitializeComponent();

			Initialize();
		}

		public void Initialize()
		{
			// The GL calls that follow act on the contexts created here.
			this.InitializeContexts();
			InitGLContext();
			InitGLLights();

			this.Resize += new EventHandler(onResize);
			this.Paint += new PaintEventHandler(onPaint);
			this.MouseDown += new MouseEventHandler(onMouseDown);
			this.MouseMove += new MouseEventHandler(onMouseMove);
			this.MouseUp += new MouseEventHandler(onMouseUp);
			this.KeyDown += new KeyEventHandler(onKeyDown);
			this.Dock = DockStyle.Fill;
		}

		/// <summary>
		/// initialize OpenGL context
		/// </summary>
		private void InitGLContext()
		{
			// Until BackgroundColor is set the field holds default(Color), whose channels are 0,
			// so the clear colour starts black.
			Gl.glClearColor(_backgroundColor.R / 255.0f, _backgroundColor.G / 255.0f, _backgroundColor.B / 255.0f, 1.0f);
			Gl.glShadeModel(Gl.GL_SMOOTH);
			Gl.glEnable(Gl.GL_DEPTH_TEST);
			Gl.glEnable(Gl.GL_CULL_FACE);
			Gl.glHint(Gl.GL_PERSPECTIVE_CORRECTION_HINT, Gl.GL_NICEST);
		}

		/// <summary>
		/// initialize OpenGL lights
		/// </summary>
		private void InitGLLights()
		{
			float[] LightAmbient = { 0.0f, 0.0f, 0.0f, 1.0f };
			float[] LightDiffuse = { 0.7f, 0.7f, 0.7f, 1.0f };
			float[] LightSpecular = { 0.9f, 0.9f, 0.9f, 1.0f };
			// A w of 0 makes both lights directional, shining from opposite diagonals.
			float[] LightPosition1 = { -1.0f, -1.0f, 1.0f, 0.0f };
			float[] LightPosition2 = { 1.0f, 1.0f, 1.0f, 0.0f };

			float[] GlobalAmbient = { 0.3f, 0.3f, 0.3f, 1.0f };
			Gl.glLightModelfv(Gl.GL_LIGHT_MODEL_AMBIENT, GlobalAmbient);
			Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_AMBIENT, LightAmbient);
			Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_DIFFUSE, LightDiffuse);
			Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_SPECULAR, LightSpecular);
			Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_POSITION, LightPosition1);

			Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_AMBIENT, LightAmbient);
			Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_DIFFUSE, LightDiffuse);
			Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_SPECULAR, LightSpecular);
			Gl.glLightfv(Gl.GL_LIGHT1, Gl.GL_POSITION, LightPosition2);
			Gl.glEnable(Gl.GL_LIGHT0);
			Gl.glEnable(Gl.GL_LIGHT1);
			Gl.glEnable(Gl.GL_LIGHTING);
			Gl.glEnable(Gl.GL_COLOR_MATERIAL);
			Gl.glLightModeli(Gl.GL_LIGHT_MODEL_TWO_SIDE, Gl.GL_TRUE);

			float[] MatSpec = { 1.0f, 1.0f, 1.0f, 1.0f };
			Gl.glColorMaterial(Gl.GL_FRONT_AND_BACK, Gl.GL_AMBIENT_AND_DIFFUSE);
			Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_SPECULAR, MatSpec);
			Gl.glMateriali(Gl.GL_FRONT_AND_BACK, Gl.GL_SHININESS, 128);
		}

		/// <summary>
		/// callback when window resized
		/// </summary>
		private void onResize(object sender, EventArgs e)
		{
			// Same zero-height guard as the camera; the field of view and clip planes are fixed
			// here at 45°, 0.1 and 200.
			float aspectRatio = Size.Width / (Size.Height == 0 ? 1.0f : (float)Size.Height);

			Gl.glViewport(0, 0, Size.Width, Size.Height);

			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glLoadIdentity();
			Glu.gluPerspective(45.0, aspectRatio, 0.1, 200.0);

			Gl.glMatrixMode(Gl.GL_MODELVIEW);
		}

		/// <summary>
		/// setup transform matrix
		/// </summary>
		private void setupRenderMatrix()
		{
			Gl.glLoadIdentity();
			// Eye at (0,0.5,-0.5) looking at the origin with -y as up; then scale, translation and
			// rotations about X, Y and Z are applied in that order.
			Glu.gluLookAt(0.0f, 0.5f, -0.5f, 0.0f, 0.0f, 0.0f, 0.0f, -1.0f, 0.0f);
			Gl.glScalef(factor, factor, factor);
			Gl.glTranslatef(movX, movY, movZ);
			Gl.glRotatef(rotX, 1, 0, 0);
			Gl.glRotatef(rotY, 0, 1, 0);
			Gl.glRotatef(rotZ, 0, 0, 1);
		}

		private void renderObjects()
		{
			Gl.glEnable(Gl.GL_NORMALIZE);
			Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
			// The name stack is required for selection mode; name 0 is pushed, so geometry drawn
			// here records name 0 when picked.
			Gl.glInitNames();
			Gl.glPushName(0);

			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			// setupRenderMatrix loads identity, so the push/pop pair keeps the caller's modelview
			// unchanged.
			Gl.glPushMatrix();
			setupRenderMatrix();
			drawGrid();

			Gl.glFlush();
			Gl.glPopName();
			Gl.glPopMatrix();
		}

		private void drawGrid()
		{
			int segment = 5;
			// Depth testing is turned off so the axes draw over everything, then turned back on.
			Gl.glDisable(Gl.GL_DEPTH_TEST);
			Gl.glBegin(Gl.GL_LINES);
			Gl.glColor3f(1.0f, 0.0f, 0.0f);
			// Red X, green Y and blue Z axes, each 5 units long before the 0.01 scale.
			Gl.glVertex3f(0, 0, 0);
			Gl.glVertex3f(segment, 0, 0);
			Gl.glColor3f(0.0f, 1.0f, 0.0f);
			Gl.glVertex3f(0, 0, 0);
			Gl.glVertex3f(0, segment, 0);
			Gl.glColor3f(0.0f, 0.0f, 1.0f);
			Gl.glVertex3f(0, 0, 0);
			Gl.glVertex3f(0, 0, segment);
			Gl.glEnd();
			Gl.glEnable(Gl.GL_DEPTH_TEST);
			Gl.glEnable(Gl.GL_LIGHTING);
		}

		/// <summary>
		/// callback when painting
		/// </summary>
		public void onPaint(object sender, PaintEventArgs e)
		{
			renderObjects();
		}

		/// <summary>
		/// callback when a mouse button is pressed
		/// </summary>
		private void onMouseDown(object sender, MouseEventArgs e)
		{
			_mouseDownPoint = e.Location;
			// Both position pairs are reset because a single press may start either a rotate or a
			// move.
			lastRotX = lastMoveX = e.X;
			lastRotY = lastMoveY = e.Y;
		}

		/// <summary>
		/// callback when the mouse moves: the left button turns the view, the right one moves it
		/// </summary>
		private void onMouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				// Horizontal motion turns about Y and vertical motion about X, e.g. 10 px right
				// adds 10 degrees to rotY.
				rotY = clampAngle(rotY + e.X - lastRotX);
				rotX = clampAngle(rotX + e.Y - lastRotY);
				lastRotX = e.X;
				lastRotY = e.Y;
				if (RotateState != null)
					RotateState(this, EventArgs.Empty);
				Refresh();
			}
			else if (e.Button == MouseButtons.Right)
			{
				movX += e.X - lastMoveX;
				movY += e.Y - lastMoveY;
				lastMoveX = e.X;
				lastMoveY = e.Y;
				Refresh();
			}
		}

		/// <summary>
		/// callback when a mouse button is released: a left click without a drag selects
		/// </summary>
		private void onMouseUp(object sender, MouseEventArgs e)
		{
			// Exact equality means a move of even one pixel counts as a drag and selects nothing.
			if (e.Button == MouseButtons.Left && e.Location == _mouseDownPoint)
			{
				lastSelection = pick(e.X, e.Y);
				if (SelectState != null)
					SelectState(this, EventArgs.Empty);
				Refresh();
			}
		}

		/// <summary>
		/// callback when a key is pressed
		/// </summary>
		private void onKeyDown(object sender, KeyEventArgs e)
		{
			// The event is raised only when there is a subscriber; the redraw shows any change the
			// handler made.
			if (e.KeyCode == Keys.Delete && DeleteObject != null)
			{
				DeleteObject(this, EventArgs.Empty);
				Refresh();
			}
		}

		/// <summary>
		/// the top name of the nearest-listed hit at a window point, 0 if nothing is hit
		/// </summary>
		private uint pick(int x, int y)
		{
			// Made current first so the queries and selection buffer use this control's context.
			MakeCurrent();
			int[] viewport = new int[4];
			double[] projection = new double[16];
			uint[] hits = new uint[64];
			Gl.glGetIntegerv(Gl.GL_VIEWPORT, viewport);
			Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, projection);
			Gl.glSelectBuffer(hits.Length, hits);
			Gl.glRenderMode(Gl.GL_SELECT);

			// The projection is narrowed to a few pixels around the point.
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();
			// Window y is flipped because GL's origin is bottom-left; the pick region is 5x5
			// pixels.
			Glu.gluPickMatrix(x, viewport[3] - y, 5, 5, viewport);
			Gl.glMultMatrixd(projection);
			renderObjects();
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPopMatrix();
			// Leaving select mode returns the hit count, which is negative if the 64-slot buffer
			// overflowed, so overflow and no hit both give 0; otherwise hits[3] is the first name
			// of the first record.
			Gl.glMatrixMode(Gl.GL_MODELVIEW);

			// Each hit record holds its name count, its depth range, then its names.
			return Gl.glRenderMode(Gl.GL_RENDER) > 0 ? hits[3] : 0;
		}

		/// <summary>
		/// The size set here is superseded by Dock = Fill in Initialize once the control has a
		/// parent.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// GLControl
			// 
			this.Name = "GLControl";
			this.Size = new System.Drawing.Size(886, 508);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// toggle wireframe mode
		/// </summary>
		public void ToggleWireframe()
		{
			// Polygon mode affects every later draw in this context until it is toggled back.
			_wireframe = !_wireframe;
			if (_wireframe)
			{
				Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
			}
			else
			{
				Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
			}
			Refresh();
		}
    }
}
