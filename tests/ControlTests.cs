/*
 * Tests the OpenGL control by hosting it in a shown 400 by 300 form, feeding it mouse and key
 * events directly and counting the select, rotate and delete events it raises. Drawing is checked
 * by painting the control and listing the pixels that differ from the background, so a turn or a
 * pan shows up as a changed list. Wireframe toggling is read back from the GL polygon mode, and
 * the private angle clamp is called by reflection.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LorlaLor.Drawing.OpenGL.RenderSystem;
using Tao.OpenGl;
using Xunit;

namespace LorlaLor.Drawing.OpenGL.Tests
{
    /// <summary>
    /// The control in a shown form, with the mouse and keys fed in as Windows Forms does.
    /// </summary>
    class DrivenControl : OpenGLControl
    {
        public readonly Form Form = new Form();
        /// <summary>
        /// Counters raised by the handlers attached in the constructor, one for each event.
        /// </summary>
        public int Selected, Rotated, Deleted;

        public DrivenControl()
        {
            Form.ClientSize = new Size(400, 300);
            Form.Controls.Add(this);
            SelectState += delegate { Selected++; };
            RotateState += delegate { Rotated++; };
            DeleteObject += delegate { Deleted++; };
            // The form is shown and its messages pumped before MakeCurrent, so the control's
            // context becomes current with its window on screen, and the tests' GL reads go to
            // that context.
            Form.Show();
            Application.DoEvents();
            MakeCurrent();
            BackgroundColor = Color.FromArgb(40, 60, 90);
        }

        public void Drag(MouseButtons button, Point from, Point to)
        {
            // A drag is a button press, then one move only when the points differ, then a release;
            // equal points give a plain click with no move event.
            OnMouseDown(new MouseEventArgs(button, 1, from.X, from.Y, 0));
            if (from != to)
                OnMouseMove(new MouseEventArgs(button, 0, to.X, to.Y, 0));
            OnMouseUp(new MouseEventArgs(button, 1, to.X, to.Y, 0));
        }

        public void Key(Keys key)
        {
            OnKeyDown(new KeyEventArgs(key));
        }

        /// <summary>
        /// The pixels that a paint draws other than the background.
        /// </summary>
        public int[] Drawn()
        {
            byte[] pixels = Scene.Painted(this, () => { });
            // Pixel i of the bottom-up RGB read lies at x = i % 400 and at row i / 400 counted
            // from the bottom; each pixel is compared with the background colour, and only the
            // drawn ones are kept.
            return Enumerable.Range(0, pixels.Length / 3).Where(i => Color.FromArgb(pixels[3 * i], pixels[3 * i + 1], pixels[3 * i + 2]) != BackgroundColor).ToArray();
        }
    }

    [Collection("GL")]
    public class ControlTests
    {
        [Fact]
        public void APaintClearsToTheBackgroundAndDrawsTheAxesAtTheCentre()
        {
            using (DrivenControl control = new DrivenControl())
            {
                // Only the axes differ from the background colour.
                int[] drawn = control.Drawn();
                // The range bounds the count loosely: some axes must be drawn, but the count stays
                // far below the 120,000 pixels of the whole view.
                Assert.InRange(drawn.Length, 20, 5000);
                // Every drawn pixel is within 60 pixels of the centre (200, 150).
                Assert.All(drawn, i => Assert.True(System.Math.Abs(i % 400 - 200) < 60 && System.Math.Abs(i / 400 - 150) < 60));
            }
        }

        [Fact]
        public void DragsTurnAndMoveTheDrawingAndOnlyTheTurnRaisesRotateState()
        {
            using (DrivenControl control = new DrivenControl())
            {
                int[] before = control.Drawn();
                // A left drag that moves turns the view and raises RotateState once; the right
                // drag moves the view without raising it, and neither drag raises SelectState.
                control.Drag(MouseButtons.Left, new Point(200, 150), new Point(240, 170));
                int[] turned = control.Drawn();
                Assert.NotEqual(before, turned);
                Assert.Equal(1, control.Rotated);

                control.Drag(MouseButtons.Right, new Point(200, 150), new Point(202, 150));
                int[] moved = control.Drawn();
                Assert.NotEqual(turned, moved);
                Assert.Equal(1, control.Rotated);
                Assert.Equal(0, control.Selected);
            }
        }

        [Fact]
        public void AClickSelectsAndDeleteRaisesDeleteObject()
        {
            using (DrivenControl control = new DrivenControl())
            {
                // Equal points make a click, which selects and does not rotate; Back is ignored,
                // and only Delete raises DeleteObject.
                control.Drag(MouseButtons.Left, new Point(200, 150), new Point(200, 150));
                Assert.Equal(1, control.Selected);
                Assert.Equal(0, control.Rotated);
                control.Key(Keys.Back);
                control.Key(Keys.Delete);
                Assert.Equal(1, control.Deleted);
            }
        }

        [Fact]
        public void ToggleWireframeSwitchesThePolygonMode()
        {
            using (DrivenControl control = new DrivenControl())
            {
                int[] mode = new int[2];
                control.ToggleWireframe();
                // GL_POLYGON_MODE returns two values, the front mode and the back mode, and each
                // toggle sets both.
                Gl.glGetIntegerv(Gl.GL_POLYGON_MODE, mode);
                Assert.Equal(new[] { Gl.GL_LINE, Gl.GL_LINE }, mode);
                control.ToggleWireframe();
                Gl.glGetIntegerv(Gl.GL_POLYGON_MODE, mode);
                Assert.Equal(new[] { Gl.GL_FILL, Gl.GL_FILL }, mode);
            }
        }

        [Fact]
        public void AnglesAreClampedToZeroUpTo360()
        {
            MethodInfo clamp = typeof(OpenGLControl).GetMethod("clampAngle", BindingFlags.NonPublic | BindingFlags.Instance);
            using (DrivenControl control = new DrivenControl())
            {
                // Each angle wraps into the range from 0 up to but not including 360: −0.5 becomes
                // 359.5, −30.5 becomes 329.5, 725 becomes 725 − 720 = 5, and whole negative turns
                // become 0.
                float[] angles = new[] { -360f, -720f, -0.5f, -30.5f, 725f, 359.5f }.Select(a => (float)clamp.Invoke(control, new object[] { a })).ToArray();
                Assert.Equal(new[] { 0f, 0f, 359.5f, 329.5f, 5f, 359.5f }, angles);
            }
        }
    }
}
