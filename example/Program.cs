/*
 * Opens a window split in two: on the left the library's OpenGL render system draws a cube and a
 * bouncing particle fountain through a mouse-driven camera, and on the right a separate
 * OpenGLControl takes keys and clicks. A Windows Forms timer advances the fountain and asks for a
 * repaint, and each paint runs BeginRender, the renderables and EndRender in that order. Mouse
 * events on the render system's view reach its camera through Drag, and a left click that does not
 * move prints a picking ray.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using LorlaLor.Math;
using LorlaLor.Drawing.RenderSystem;
using LorlaLor.Drawing.OpenGL.RenderSystem;
using LorlaLor.Drawing.RenderSystem.Particles;
using LorlaLor.Drawing.RenderSystem.Vertex;
using Buttons = LorlaLor.Drawing.RenderSystem.MouseButtons;

/// <summary>
/// A vertex with a position and a normal, 24 bytes.
/// </summary>
struct PositionNormal : IVertex
{
    public Vector3 Position;
    public Vector3 Normal;

    public VertexFlags Flags { get { return VertexFlags.Position | VertexFlags.Normal; } }

    public int GetElementOffset(VertexFlags element)
    {
        // The field is found by the flag's name, so only a single flag naming a field here works:
        // Position gives 0 and Normal 12, while Color, Texture or a combined "Position, Normal"
        // match no field and OffsetOf throws an ArgumentException.
        return Marshal.OffsetOf(typeof(PositionNormal), element.ToString()).ToInt32();
    }
}

/// <summary>
/// A cube as an indexed triangle list, four vertices and two triangles a face.
/// </summary>
class Cube : VBORenderable<PositionNormal>
{
    public unsafe Cube(Vector3 centre, float halfSize)
    {
        // Four vertices and six indices for each of six faces; the loop below writes exactly these
        // counts through the mapped pointers, so the counts and the loop must change together.
        _vertsCount = 24;
        _indicesCount = 36;
        createVertexBuffer();
        createIndexBuffer();
        PositionNormal* vertex = (PositionNormal*)mapVertexBuffer();
        uint* index = mapIndexBuffer();
        float[][] corners = { new[] { -1.0f, -1.0f }, new[] { 1.0f, -1.0f }, new[] { 1.0f, 1.0f }, new[] { -1.0f, 1.0f } };
        for (int face = 0; face < 6; face++)
        {
            // Faces along the X, Y and Z axes, each on the negative and then the positive side.
            int axis = face / 2;
            float side = face % 2 == 0 ? -1.0f : 1.0f;
            for (int corner = 0; corner < 4; corner++)
            {
                float[] p = new float[3];
                float[] n = new float[3];
                p[axis] = n[axis] = side;
                p[(axis + 1) % 3] = corners[corner][0];
                // Multiplying by side mirrors the negative face, so that on both faces the cross
                // product of the first two edges points outward: +X gives vertices (1,-1,-1),
                // (1,1,-1), (1,1,1) and the cross product (4,0,0), while -X gives (-1,-1,1),
                // (-1,1,1), (-1,1,-1) and (-4,0,0).
                p[(axis + 2) % 3] = corners[corner][1] * side;
                vertex->Position = new Vector3(centre.x + p[0] * halfSize, centre.y + p[1] * halfSize, centre.z + p[2] * halfSize);
                vertex->Normal = new Vector3(n[0], n[1], n[2]);
                vertex++;
            }
            // Two triangles split along the diagonal from corner 0 to corner 2, offset by face *
            // 4, so face 5 uses vertices 20 to 23.
            foreach (uint i in new uint[] { 0, 1, 2, 0, 2, 3 })
                *index++ = (uint)(face * 4) + i;
        }
        unmapVertexBuffer();
        unmapIndexBuffer();
    }
}

/// <summary>
/// Plays the host's part for the library: a window as the render target, its paint and resize.
/// </summary>
static class Program
{
    const float Floor = -3.0f;

    /// <summary>
    /// A particle that falls through the floor bounces back up at half its speed.
    /// </summary>
    static void BounceOnFloor(Particle particle)
    {
        // Only falling particles are turned, so those just emitted on the floor, which move
        // upward, pass through; for example, y -3.2 with velocity y -4 becomes y -3 moving up at
        // 2.
        if (particle.Position.y < Floor && particle.Velocity.y < 0.0f)
        {
            particle.Position = new Vector3(particle.Position.x, Floor, particle.Position.z);
            particle.Velocity = new Vector3(particle.Velocity.x, -0.5f * particle.Velocity.y, particle.Velocity.z);
        }
    }

    [STAThread]
    static void Main()
    {
        Form form = new Form();
        form.Text = "LorlaLor OpenGL example; right: OpenGLControl (drag, click, Delete, W for wireframe)";
        form.ClientSize = new Size(1200, 600);
        // The render system on the left, the stand-alone control in a panel on the right.
        Panel controlPanel = new Panel();
        controlPanel.Dock = DockStyle.Right;
        controlPanel.Width = 400;
        form.Controls.Add(controlPanel);
        Panel renderPanel = new Panel();
        renderPanel.Dock = DockStyle.Fill;
        form.Controls.Add(renderPanel);
        // Docking lays controls out from the back of the z-order, so the fill panel is brought to
        // the front to take only the space the right panel leaves.
        renderPanel.BringToFront();

        LorlaLor.Drawing.OpenGL.RenderSystem.RenderSystem renderSystem = new LorlaLor.Drawing.OpenGL.RenderSystem.RenderSystem();
        RenderSystemCreateArgs createArgs = new RenderSystemCreateArgs();
        createArgs.RenderTarget = renderPanel;
        createArgs.BackgroundColor = Color.FromArgb(40, 60, 90);
        CameraCreateArgs cameraArgs = new CameraCreateArgs();
        cameraArgs.EyePt = new Vector3(0.0f, 0.0f, -10.0f);
        cameraArgs.LookAt = Vector3.Zero;
        cameraArgs.Fov = 45.0f;
        cameraArgs.NearClip = 0.1f;
        cameraArgs.FarClip = 100.0f;
        createArgs.CameraCreateArgs = cameraArgs;
        renderSystem.Initialize(createArgs);

        Console.WriteLine("MaxVertices: " + renderSystem.MaxVertices);
        Console.WriteLine("MaxIndices: " + renderSystem.MaxIndices);
        Console.WriteLine("ShadersEnabled: " + renderSystem.ShadersEnabled);
        Console.WriteLine("RenderingContext: 0x" + renderSystem.RenderingContext.ToString("X"));

        // After Initialize the target is the render system's own GL control.
        Control view = createArgs.RenderTarget;
        RenderSystemDrawArgs drawArgs = new RenderSystemDrawArgs();
        LorlaLor.Drawing.OpenGL.RenderSystem.Particles.ParticleSystemFountain fountain = new LorlaLor.Drawing.OpenGL.RenderSystem.Particles.ParticleSystemFountain(BounceOnFloor, new Vector3(0.0f, Floor, 0.0f));
        Cube cube = new Cube(new Vector3(-3.5f, 0.0f, 0.0f), 1.0f);
        view.Paint += delegate
        {
            renderSystem.BeginRender(drawArgs);
            cube.Render(drawArgs);
            fountain.Render(drawArgs);
            renderSystem.EndRender();
        };
        Timer timer = new Timer();
        // Each tick advances the fountain by the nominal 0.04 s and emits four particles, whose
        // lives of 1.5 to 2.5 s keep about 200 of them alive; this Forms timer ticks on the UI
        // thread, so an update does not run in the middle of a paint.
        timer.Interval = 40;
        timer.Tick += delegate
        {
            fountain.Update(timer.Interval / 1000.0f);
            view.Invalidate();
        };
        timer.Start();
        view.Resize += delegate
        {
            // The OpenGLControl has a context of its own, so this one is made current first.
            renderSystem.MakeCurrent();
            renderSystem.Reset();
        };

        Point down = Point.Empty;
        view.MouseDown += delegate(object sender, MouseEventArgs e)
        {
            down = e.Location;
            renderSystem.Camera.OnBeginDrag(Drag(e));
        };
        view.MouseMove += delegate(object sender, MouseEventArgs e)
        {
            renderSystem.Camera.OnDrag(Drag(e));
            view.Invalidate();
        };
        view.MouseUp += delegate(object sender, MouseEventArgs e)
        {
            renderSystem.Camera.OnEndDrag(Drag(e));
            // A left release at exactly the press point counts as a click, while a move of even
            // one pixel makes it a drag and prints nothing.
            if (e.Button == System.Windows.Forms.MouseButtons.Left && e.Location == down)
            {
                Vector3 begin, end;
                renderSystem.UnprojectRay(e.X, e.Y, out begin, out end);
                Console.WriteLine("Ray at {0}: ({1}, {2}, {3}) to ({4}, {5}, {6})", e.Location, begin.x, begin.y, begin.z, end.x, end.y, end.z);
            }
        };
        view.MouseWheel += delegate(object sender, MouseEventArgs e)
        {
            renderSystem.Camera.OnWheelRotate(Drag(e));
            view.Invalidate();
        };

        OpenGLControl glControl = new OpenGLControl();
        glControl.BackgroundColor = Color.FromArgb(90, 60, 40);
        controlPanel.Controls.Add(glControl);
        glControl.SelectState += delegate { Console.WriteLine("SelectState"); };
        glControl.RotateState += delegate { Console.WriteLine("RotateState"); };
        glControl.DeleteObject += delegate { Console.WriteLine("DeleteObject"); };
        glControl.KeyDown += delegate(object sender, KeyEventArgs e)
        {
            // As in the resize handler, the control's own context is made current before the
            // toggle, since the render system's context may still be current after its paint.
            if (e.KeyCode == Keys.W)
            {
                glControl.MakeCurrent();
                glControl.ToggleWireframe();
            }
        };
        // Gives the control keyboard focus from the start, so W and Delete reach it.
        form.ActiveControl = glControl;

        Application.Run(form);
    }

    /// <summary>
    /// The camera's drag arguments from a Windows Forms mouse event.
    /// </summary>
    static DraggingUpdateArgs Drag(MouseEventArgs e)
    {
        // Button starts at the enum's default 0, which is not None, because None is a bit of its
        // own with the value 1.
        DraggingUpdateArgs args = new DraggingUpdateArgs();
        args.MouseScreenPos = e.Location;
        args.WheelDelta = e.Delta;
        if (e.Button == System.Windows.Forms.MouseButtons.None)
            args.Button = Buttons.None;
        // The flags are ORed, so holding Left and Right gives Left | Right, which is 6; a press of
        // only an extra button such as XButton1 leaves 0, which is neither None nor any button.
        if ((e.Button & System.Windows.Forms.MouseButtons.Left) != 0)
            args.Button |= Buttons.Left;
        if ((e.Button & System.Windows.Forms.MouseButtons.Right) != 0)
            args.Button |= Buttons.Right;
        if ((e.Button & System.Windows.Forms.MouseButtons.Middle) != 0)
            args.Button |= Buttons.Middle;
        return args;
    }
}
