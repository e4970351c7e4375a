using System;
using System.Drawing;
using System.Windows.Forms;
using LorlaLor.Drawing.RenderSystem;
using LorlaLor.Math;
using Tao.OpenGl;
using GLRenderSystem = LorlaLor.Drawing.OpenGL.RenderSystem.RenderSystem;

namespace LorlaLor.Drawing.OpenGL.Tests
{
    /// <summary>
    /// A shown form with a render system initialized into it, as a host program sets it up.
    /// </summary>
    sealed class Scene : IDisposable
    {
        public static readonly Color Background = Color.FromArgb(40, 60, 90);

        public readonly Form Form = new Form();
        public readonly GLRenderSystem RenderSystem = new GLRenderSystem();
        public readonly RenderSystemCreateArgs Args = new RenderSystemCreateArgs();

        public Scene()
        {
            Form.ClientSize = new Size(800, 600);
            Args.RenderTarget = Form;
            Args.BackgroundColor = Background;
            Args.CameraCreateArgs = new CameraCreateArgs { EyePt = new Vector3(0, 0, -10), LookAt = Vector3.Zero, Fov = 45, NearClip = 1, FarClip = 100 };
            RenderSystem.Initialize(Args);
            View.Resize += delegate { RenderSystem.Reset(); };
            Form.Show();
            Application.DoEvents();
            RenderSystem.MakeCurrent();
        }

        public Control View { get { return Args.RenderTarget; } }

        /// <summary>
        /// Paints a frame with the given drawing between begin and end.
        /// </summary>
        public byte[] Frame(Action draw = null)
        {
            return Painted(View, () =>
            {
                RenderSystem.BeginRender(new RenderSystemDrawArgs());
                if (draw != null)
                    draw();
                RenderSystem.EndRender();
            });
        }

        /// <summary>
        /// Paints a control with the action last in its paint, and reads the back buffer there,
        /// before the swap.
        /// </summary>
        public static byte[] Painted(Control view, Action inPaint)
        {
            byte[] pixels = new byte[view.ClientSize.Width * view.ClientSize.Height * 3];
            PaintEventHandler paint = delegate
            {
                inPaint();
                Gl.glPixelStorei(Gl.GL_PACK_ALIGNMENT, 1);
                Gl.glReadPixels(0, 0, view.ClientSize.Width, view.ClientSize.Height, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, pixels);
            };
            view.Paint += paint;
            view.Refresh();
            view.Paint -= paint;
            return pixels;
        }

        /// <summary>
        /// The colour at a window point (Y down) of a frame's pixels.
        /// </summary>
        public Color Pixel(byte[] pixels, int x, int y)
        {
            int i = ((View.ClientSize.Height - 1 - y) * View.ClientSize.Width + x) * 3;
            return Color.FromArgb(pixels[i], pixels[i + 1], pixels[i + 2]);
        }

        public static float[] Get(int name, int count = 16)
        {
            float[] values = new float[count];
            Gl.glGetFloatv(name, values);
            return values;
        }

        public void Dispose()
        {
            Form.Dispose();
        }
    }
}
