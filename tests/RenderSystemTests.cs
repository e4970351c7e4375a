/*
 * Checks what Initialize sets up on the scene's form, what a frame drawn through the camera looks
 * like, and the device limits and context the render system reports.
 */
using System;
using System.Drawing;
using Tao.OpenGl;
using Tao.Platform.Windows;
using Xunit;

namespace LorlaLor.Drawing.OpenGL.Tests
{
    [Collection("GL")]
    public class RenderSystemTests
    {
        [Fact]
        public void InitializePutsTheGlControlIntoTheTarget()
        {
            using (Scene scene = new Scene())
            {
                Assert.IsType<SimpleOpenGlControl>(scene.View);
                // Initialize replaces the form target with a SimpleOpenGlControl inside the form,
                // clears to the background colour given as 0 to 1 floats, and gives the camera the
                // view's 800 by 600 size.
                Assert.Same(scene.Form, scene.View.Parent);
                float[] clear = Scene.Get(Gl.GL_COLOR_CLEAR_VALUE, 4);
                Assert.Equal(new[] { 40 / 255f, 60 / 255f, 90 / 255f, 1f }, clear);
                Assert.Equal(scene.View.ClientSize, scene.RenderSystem.Camera.CreateArgs.WindowSize);
                Assert.Equal(new Size(800, 600), scene.View.ClientSize);
            }
        }

        [Fact]
        public void AFrameIsDrawnThroughTheCameraAndLeavesTheStackAsItWas()
        {
            using (Scene scene = new Scene())
            {
                float depth = Scene.Get(Gl.GL_MODELVIEW_STACK_DEPTH, 1)[0];
                float[] modelview = null;
                byte[] pixels = scene.Frame(() => modelview = Scene.Get(Gl.GL_MODELVIEW_MATRIX));
                // During the frame the modelview holds the camera's translation of 10 units along
                // −Z. With nothing drawn, the corners show only background, and after EndRender
                // the stack depth is back where it was.
                Assert.Equal(-10f, modelview[14]);
                Assert.Equal(Scene.Background, scene.Pixel(pixels, 799, 599));
                Assert.Equal(Scene.Background, scene.Pixel(pixels, 0, 0));
                Assert.Equal(depth, Scene.Get(Gl.GL_MODELVIEW_STACK_DEPTH, 1)[0]);
            }
        }

        [Fact]
        public void ReportsTheDeviceLimitsAndContext()
        {
            using (Scene scene = new Scene())
            {
                Assert.True(scene.RenderSystem.MaxVertices > 0);
                Assert.True(scene.RenderSystem.MaxIndices > 0);
                Assert.True(scene.RenderSystem.ShadersEnabled);
                // The rendering context handle is not zero once the render system is initialized.
                Assert.NotEqual(IntPtr.Zero, scene.RenderSystem.RenderingContext);
            }
        }
    }
}
