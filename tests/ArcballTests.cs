/*
 * Checks the matrix and arcball math against hand-worked numbers: Turn builds a panned, rotated
 * and scaled Matrix4f whose column-major values are compared through the tolerant Close comparer,
 * and the arcball test clicks the window centre and drags to known points.
 */
using System.Collections.Generic;
using System.Drawing;
using LorlaLor.Drawing.RenderSystem;
using Xunit;

namespace LorlaLor.Drawing.OpenGL.Tests
{
    /// <summary>
    /// Compares floats to within a thousandth of their size.
    /// </summary>
    class Close : IEqualityComparer<float>
    {
        /// <summary>
        /// Allows 0.001 absolute for values below 1 and 0.001 relative above, so for b = 2, a may
        /// be 1.998 to 2.002.
        /// </summary>
        public bool Equals(float a, float b) { return System.Math.Abs(a - b) <= 1e-3f * System.Math.Max(1f, System.Math.Abs(b)); }
        public int GetHashCode(float a) { return 0; }
    }

    public class ArcballTests
    {
        static float[] Values(Matrix4f m)
        {
            float[] values = new float[16];
            m.GetColumnMajor(values);
            return values;
        }

        static Matrix4f Turn(float x, float y, float z, float w, float scale)
        {
            Matrix4f m = new Matrix4f();
            // A new matrix is all zero, so its scale would be 0, and Rotation would keep that zero
            // scale.
            m.SetIdentity();
            m.Pan = new Vector3f(1, 2, 3);
            m.Rotation = new Quat4f { x = x, y = y, z = z, w = w };
            m.Scale = scale;
            return m;
        }

        [Fact]
        public void LayoutIsColumnMajorAndScaleAndRotationKeepEachOther()
        {
            float half = (float)System.Math.Sqrt(0.5);
            Matrix4f m = Turn(0, 0, half, half, 2);
            // The quarter turn about Z sets m[0,1] = -1 and m[1,0] = 1, which become -2 and 2
            // after scaling by 2, and the last column holds the pan 1, 2, 3.
            Assert.Equal(new[] { 0, 2, 0, 0, -2, 0, 0, 0, 0, 0, 2, 0, 1, 2, 3, 1f }, Values(m), new Close());
            // Rotation after Scale keeps the scale; the all-zero quaternion is no rotation.
            m.Rotation = new Quat4f();
            Assert.Equal(new[] { 2, 0, 0, 0, 0, 2, 0, 0, 0, 0, 2, 0, 1, 2, 3, 1f }, Values(m), new Close());
        }

        [Fact]
        public void MultiplyingIntoAnOperandGivesTheProduct()
        {
            Matrix4f a = Turn(0.3f, 0.1f, 0.2f, 0.9f, 2), b = Turn(0.1f, 0.5f, 0, 0.8f, 0.5f);
            Matrix4f product = new Matrix4f();
            product.MatrixMultiply(a, b);
            a.MatrixMultiply(a, b);
            Assert.Equal(Values(product), Values(a));
            Assert.NotEqual(Values(product), Values(b));
            // Value copies, so changing the copy leaves the original.
            Matrix4f copy = new Matrix4f();
            copy.Value = a;
            copy.Scale = 3;
            Assert.Equal(Values(product), Values(a));
        }

        [Fact]
        public void TheArcballTurnsFromTheClickToTheDragAndNotAtAll()
        {
            // Width 201 makes each pixel 0.01, so (100, 100) maps to x = y = 0, the sphere's top
            // point (0, 0, 1).
            arcball ball = new arcball(201, 201);
            Quat4f q = new Quat4f();
            ball.click(new Point(100, 100));
            // Far outside the circle the point goes to its rim, a quarter turn from the centre.
            ball.drag(new Point(1000, 100), q);
            // (1000, 100) maps to x = 9 and is pulled to (1, 0, 0); crossing (0, 0, 1) with it
            // gives (0, 1, 0), and their dot product is 0.
            Assert.Equal(new[] { 0, 1, 0, 0f }, new[] { q.x, q.y, q.z, q.w }, new Close());
            ball.drag(new Point(100, 100), q);
            Assert.Equal(new[] { 0, 0, 0, 0f }, new[] { q.x, q.y, q.z, q.w });
        }
    }
}
