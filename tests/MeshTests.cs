/*
 * Tests the vertex-buffer renderable by building small flat meshes of position-only vertices and
 * checking which of four window points a frame draws on. The mesh subclass sets its counts,
 * creates both buffers, then maps, fills and unmaps them, and an empty mesh stops before mapping.
 * The first three points are the centres of three triangles and the fourth lies above them, so
 * plain lists, indexed lists, line strips, vertex ranges and an empty mesh each give their own
 * pattern.
 */
using System;
using System.Drawing;
using System.Linq;
using LorlaLor.Drawing.OpenGL.RenderSystem;
using LorlaLor.Drawing.RenderSystem;
using LorlaLor.Drawing.RenderSystem.Vertex;
using Xunit;

namespace LorlaLor.Drawing.OpenGL.Tests
{
    struct PositionVertex : IVertex
    {
        public float X, Y, Z;
        public VertexFlags Flags { get { return VertexFlags.Position; } }
        /// <summary>
        /// Only a position is declared, so every element sits at offset 0.
        /// </summary>
        public int GetElementOffset(VertexFlags element) { return 0; }
    }

    /// <summary>
    /// A flat mesh at z = 0, filled through the protected create, map and unmap methods.
    /// </summary>
    class Mesh : VBORenderable<PositionVertex>
    {
        public unsafe Mesh(PrimitiveType type, float[] xy, uint[] indices = null)
        {
            PrimitiveType = type;
            // Each vertex takes two floats from the array, and z is left at 0.
            _vertsCount = xy.Length / 2;
            _indicesCount = indices == null ? 0 : indices.Length;
            createVertexBuffer();
            createIndexBuffer();
            // With no vertices nothing is mapped or filled, and the buffers stay empty.
            if (_vertsCount == 0)
                return;
            PositionVertex* v = (PositionVertex*)mapVertexBuffer();
            for (int i = 0; i < _vertsCount; i++)
                v[i] = new PositionVertex { X = xy[2 * i], Y = xy[2 * i + 1] };
            unmapVertexBuffer();
            if (indices == null)
                return;
            uint* index = mapIndexBuffer();
            for (int i = 0; i < _indicesCount; i++)
                index[i] = indices[i];
            unmapIndexBuffer();
        }

        public void Range(int start, int end) { _startVertexIndex = start; _endVertexIndex = end; }

        public IntPtr Map() { return mapVertexBuffer(); }
    }

    [Collection("GL")]
    public class MeshTests
    {
        // Triangles left, in the middle and right of the window at (183, 324), (400, 324) and (617, 324).
        static readonly float[] Triangles = { -4, -1, -2, -1, -3, 1, -1, -1, 1, -1, 0, 1, 2, -1, 4, -1, 3, 1 };

        /// <summary>
        /// Which of the four places a mesh, made once the render system has a context, draws on.
        /// </summary>
        static bool[] Drawn(Func<Mesh> make)
        {
            using (Scene scene = new Scene())
            {
                Mesh mesh = make();
                byte[] pixels = scene.Frame(() => mesh.Render(new RenderSystemDrawArgs()));
                // The first three points are the triangles' centroids at y = −1/3, which falls on
                // row 324; (400, 100) lies above every shape and must stay empty.
                Point[] places = { new Point(183, 324), new Point(400, 324), new Point(617, 324), new Point(400, 100) };
                return places.Select(p => scene.Pixel(pixels, p.X, p.Y) != Scene.Background).ToArray();
            }
        }

        [Fact]
        public void IndexedAndUnindexedTriangleListsDrawWhereTheyLie()
        {
            Assert.Equal(new[] { true, true, true, false }, Drawn(() => new Mesh(PrimitiveType.TriangleList, Triangles)));
            // The indexed quad spans x from −4 to −2 as two triangles that share vertices 0 and 2,
            // so only the left point is drawn.
            Assert.Equal(new[] { true, false, false, false }, Drawn(() => new Mesh(PrimitiveType.TriangleList, new float[] { -4, -1, -2, -1, -2, 1, -4, 1 }, new uint[] { 0, 1, 2, 0, 2, 3 })));
        }

        [Fact]
        public void ALineStripDrawsItsLinesOnly()
        {
            // Through the middle triangle's corners: its centre stays empty, its edge is drawn.
            Assert.Equal(new[] { false, false, false, false }, Drawn(() => new Mesh(PrimitiveType.LineStrip, new float[] { -1, -1, 1, -1, 0, 1, -1, -1 })));
            // The first strip traces the middle triangle's outline, so its centroid stays empty;
            // the second runs along y = −1/3 through all three centroids and back, so all three
            // points are drawn.
            Assert.Equal(new[] { true, true, true, false }, Drawn(() => new Mesh(PrimitiveType.LineStrip, new float[] { -5, -1.0f / 3, 5, -1.0f / 3, -5, -1.0f / 3 })));
        }

        [Fact]
        public void ARangeDrawsOnlyItsVertices()
        {
            Assert.Equal(new[] { false, true, false, false }, Drawn(() =>
            {
                Mesh mesh = new Mesh(PrimitiveType.TriangleList, Triangles);
                // Vertices 3 to 5 form the middle triangle, so only the middle point is drawn.
                mesh.Range(3, 6);
                return mesh;
            }));
        }

        [Fact]
        public void AnEmptyMeshDrawsNothingAndCannotBeMapped()
        {
            Assert.Equal(new[] { false, false, false, false }, Drawn(() =>
            {
                Mesh empty = new Mesh(PrimitiveType.TriangleList, new float[0]);
                // Mapping the empty mesh's vertex buffer throws NullReferenceException, which the
                // test expects.
                Assert.Throws<NullReferenceException>(() => empty.Map());
                return empty;
            }));
        }
    }
}
