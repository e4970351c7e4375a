/*
 * Drives the render system's camera with mouse drag and wheel input and checks the effect through
 * the OpenGL modelview matrix, read in column-major order after a zero-time camera update. Each
 * test builds its own Scene, so the view is 800 by 600 and the camera starts from the scene's
 * create arguments. A drag runs OnBeginDrag, then OnDrag, then OnEndDrag, and OnDrag calls after
 * the end must not move the view. Resizing, loading a rotation and unprojecting a ray are checked
 * against the same setup.
 */
using System.Drawing;
using LorlaLor.Drawing.RenderSystem;
using LorlaLor.Math;
using Tao.OpenGl;
using Xunit;

namespace LorlaLor.Drawing.OpenGL.Tests
{
    /// <summary>
    /// Sharing the "GL" collection with the other GL test classes makes xUnit run them one at a
    /// time rather than in parallel against the current context.
    /// </summary>
    [Collection("GL")]
    public class CameraTests
    {
        /// <summary>
        /// Builds the arguments for one mouse event: the screen position, the held button and a
        /// wheel delta that is zero unless given.
        /// </summary>
        static DraggingUpdateArgs At(int x, int y, MouseButtons button, int wheel = 0)
        {
            return new DraggingUpdateArgs { MouseScreenPos = new Point(x, y), Button = button, WheelDelta = wheel };
        }

        static float[] ModelView(Scene scene)
        {
            // Updating with zero elapsed time loads the camera's current view into the modelview
            // matrix, which is then read back from the current context.
            scene.RenderSystem.Camera.Update(0);
            return Scene.Get(Gl.GL_MODELVIEW_MATRIX);
        }

        [Fact]
        public void ALeftDragRotatesTheViewAndReleasingKeepsIt()
        {
            using (Scene scene = new Scene())
            {
                Camera camera = scene.RenderSystem.Camera;
                camera.OnBeginDrag(At(400, 300, MouseButtons.Left));
                camera.OnDrag(At(500, 300, MouseButtons.Left));
                float[] dragged = ModelView(scene);
                // OnEndDrag with no button ends the drag, so the later left-button OnDrag must
                // leave the view as it was; the last assert checks this.
                camera.OnEndDrag(At(500, 300, MouseButtons.None));
                camera.OnDrag(At(700, 300, MouseButtons.Left));
                float[] released = ModelView(scene);

                // A turn about the Y axis, the scale staying 1.
                Assert.InRange(dragged[0], 0.1f, 0.99f);
                // In column-major order element 0 is the cosine and element 8 the sine of a turn
                // about Y, so a 100-pixel drag to the right gives a partial turn; the X column
                // keeping unit length shows there is no scaling.
                Assert.True(dragged[8] > 0.1f);
                Assert.Equal(1f, dragged[0] * dragged[0] + dragged[2] * dragged[2], 4);
                Assert.Equal(dragged, released);
            }
        }

        [Fact]
        public void ARightDragPansAndAMiddleDragZooms()
        {
            using (Scene scene = new Scene())
            {
                Camera camera = scene.RenderSystem.Camera;
                camera.OnBeginDrag(At(400, 300, MouseButtons.Right));
                camera.OnDrag(At(480, 300, MouseButtons.Right));
                float[] panned = ModelView(scene);
                // Elements 12 to 14 hold the translation: an 80-pixel right-button drag to the
                // right moves the view 5 units along X, and -10 is the eye distance; element 0
                // staying 1 shows the pan did not rotate.
                Assert.Equal(new[] { 5f, 0f, -10f }, new[] { panned[12], panned[13], panned[14] });
                Assert.Equal(1f, panned[0]);

                // UpdatedViewParameters runs between the pan and the zoom, and the zoom is then
                // read from the Y scale element alone: a middle drag 50 pixels to the left from x
                // = 100 doubles the scale.
                camera.UpdatedViewParameters();
                camera.OnBeginDrag(At(100, 0, MouseButtons.Middle));
                camera.OnDrag(At(50, 0, MouseButtons.Middle));
                Assert.Equal(2f, ModelView(scene)[5], 5);
            }
        }

        [Fact]
        public void TheWheelZoomsOnlyWithNoButtonHeld()
        {
            using (Scene scene = new Scene())
            {
                Camera camera = scene.RenderSystem.Camera;
                camera.OnWheelRotate(At(0, 0, MouseButtons.None, 120));
                // Each wheel notch of 120 scales the view, and turning it up gives 1.1; a turn
                // with the left button held is ignored, so the scale stays 1.1; a notch down
                // multiplies by 0.9, giving 1.1 × 0.9 = 0.99.
                Assert.Equal(1.1f, ModelView(scene)[0], 5);
                camera.OnWheelRotate(At(0, 0, MouseButtons.Left, -120));
                Assert.Equal(1.1f, ModelView(scene)[0], 5);
                camera.OnWheelRotate(At(0, 0, MouseButtons.None, -120));
                Assert.Equal(0.99f, ModelView(scene)[0], 5);
            }
        }

        [Fact]
        public void SetRotationLoadsTheQuaternionAndUpdatedViewParametersClearsIt()
        {
            using (Scene scene = new Scene())
            {
                Camera camera = scene.RenderSystem.Camera;
                // The unit quaternion (0, 0, √0.5, √0.5) is a 90-degree turn about Z, because the
                // cosine and sine of its half angle are both √0.5.
                float half = (float)System.Math.Sqrt(0.5);
                camera.SetRotation(new Quaternion { z = half, w = half });
                float[] turned = ModelView(scene);
                // 90 degrees about Z: X goes to Y.
                Assert.Equal(new[] { 0f, 1f, -1f, 0f }, new[] { turned[0], turned[1], turned[4], turned[5] }, new Close());

                // After UpdatedViewParameters the upper-left 2×2 block is the identity again, so
                // the loaded rotation has been dropped.
                camera.UpdatedViewParameters();
                float[] cleared = ModelView(scene);
                Assert.Equal(new[] { 1f, 0f, 0f, 1f }, new[] { cleared[0], cleared[1], cleared[4], cleared[5] });
            }
        }

        [Fact]
        public void ResizingResetsTheCameraToTheNewSize()
        {
            using (Scene scene = new Scene())
            {
                Camera camera = scene.RenderSystem.Camera;
                camera.OnBeginDrag(At(400, 300, MouseButtons.Left));
                camera.OnDrag(At(500, 300, MouseButtons.Left));
                // Resizing the form resizes the GL view inside it, and the Scene answers the
                // view's Resize by calling RenderSystem.Reset. The asserts show that the reset
                // gives the camera and the viewport the new 640 by 480 size and drops the rotation
                // from the earlier left drag.
                scene.Form.ClientSize = new Size(640, 480);

                Assert.Equal(new Size(640, 480), camera.CreateArgs.WindowSize);
                Assert.Equal(new[] { 0f, 0f, 640f, 480f }, Scene.Get(Gl.GL_VIEWPORT, 4));
                Assert.Equal(1f, ModelView(scene)[0]);
            }
        }

        [Fact]
        public void TheRayAtTheCentreRunsAlongTheViewAxisFromNearToFar()
        {
            using (Scene scene = new Scene())
            {
                Vector3 begin, end;
                // (400, 300) is the centre of the 800 by 600 view, so the ray lies on the Z axis.
                // Its ends sit on the near and far planes: 10 − 1 = 9 and 10 − 100 = −90.
                scene.RenderSystem.UnprojectRay(400, 300, out begin, out end);
                // The eye sits at z = 10 looking down -Z; the planes are 1 and 100 away.
                Assert.Equal(new[] { 0f, 0f, 9f }, new[] { begin.x, begin.y, begin.z }, new Close());
                Assert.Equal(new[] { 0f, 0f, -90f }, new[] { end.x, end.y, end.z }, new Close());
            }
        }
    }
}
