/*
 * Holds a vertex array and an optional array of 32-bit indices for a generic vertex struct, and
 * draws them with OpenGL client-side arrays. The constructor checks for
 * GL_ARB_vertex_buffer_object once, and every buffer method branches on that flag. When the
 * extension is present they use GL buffer objects; otherwise they use unmanaged heap memory from
 * Marshal.AllocHGlobal. Subclasses set the counts, call the create methods and fill data between
 * map and unmap calls. Render then binds the storage, points each enabled vertex element at the
 * stride-spaced data, draws, and resets the bindings and client states.
 */
using System;
using LorlaLor.Drawing.RenderSystem;
using Tao.OpenGl;
using System.Runtime.InteropServices;
using LorlaLor.Drawing.RenderSystem.Vertex;

namespace LorlaLor.Drawing.OpenGL.RenderSystem
{
    /// <summary>
    /// Each value maps to one GL drawing mode in the setter of VBORenderable.PrimitiveType.
    /// </summary>
    public enum PrimitiveType
    {
        TriangleList = 0,
        TriangleStrip,
        LineStrip
    }

    /// <summary>
    /// This renderable uses OpenGL's vertex buffer objects (VBOs) for storage
    /// for vertices and optionally indices.
    /// </summary>
    /// <remarks>
    /// The subclass needs to decide how to populate the index buffer.
    /// If the implementation does not support the GL_ARB_vertex_buffer_object extension then 
    ///  this falls back to main memory buffers.
    /// Subclasses are free to use system memory or video memory, but they should
    ///  populate the buffers in time for the 'render' callbacks.
    /// </remarks>
    public class VBORenderable<VertexType> : Renderable where VertexType : struct, IVertex
    {
        #region Members

        /// <summary>
        /// Set in the constructor, and every buffer method branches on it, so storage created under
        /// one value is only released and mapped correctly under the same value.
        /// </summary>
        protected bool _vboSupported;
        /// <summary>
        /// GL mode passed to glDrawArrays and glDrawElements, kept in step with _primType by the
        /// PrimitiveType setter.
        /// </summary>
        private int _primGLMode;

        /// <summary>
        /// The primitive type to render.
        /// </summary>
        public PrimitiveType PrimitiveType
        {
            get
            {
                return _primType;
            }
            set
            {
                _primType = value;
                // A value outside these three cases leaves _primGLMode at its previous mode.
                switch (_primType)
                {
                    case PrimitiveType.TriangleList:
                        _primGLMode = Gl.GL_TRIANGLES;
                        break;
                    case PrimitiveType.TriangleStrip:
                        _primGLMode = Gl.GL_TRIANGLE_STRIP;
                        break;
                    case PrimitiveType.LineStrip:
                        _primGLMode = Gl.GL_LINE_STRIP;
                        break;
                }
            }
        }

        private PrimitiveType _primType;

        /// <summary>
        /// Is GL_ARB_vertex_buffer_object available?
        /// </summary>
        public bool VBOSupported
        {
            get
            {
                return _vboSupported;
            }
        }
        // vertices
        protected uint _vboVertexBuffer;
        /// <summary>
        /// Host-memory vertex storage, used only when VBOs are unsupported. It is IntPtr.Zero when
        /// nothing is allocated.
        /// </summary>
        protected IntPtr _vertexBuffer;
        /// <summary>
        /// createVertexBuffer sizes the storage from this count, and Render draws nothing when it
        /// is zero.
        /// </summary>
        protected int _vertsCount;
        // indices
        protected uint _vboIndexBuffer;
        protected IntPtr _indexBuffer;
        /// <summary>
        /// When this is zero, Render draws without indices using glDrawArrays.
        /// </summary>
        protected int _indicesCount;
        /// <summary>
        /// Default instance used only to read the vertex layout, its Flags and element offsets, in
        /// Render.
        /// </summary>
        protected VertexType VertexDef;
        /// <summary>
        /// Unmarshalled byte size of one vertex, used both to size the vertex buffer and as the
        /// stride of every client array.
        /// </summary>
        protected int VertexSize;
        /// <summary>
        /// The start index of the vertices to rendered
        /// </summary>
        protected int _startVertexIndex;
        /// <summary>
        /// The end index of the vertices to rendered
        /// </summary>
        protected int _endVertexIndex;
        #endregion

        public VBORenderable()
        {
            _vboSupported = Gl.IsExtensionSupported("GL_ARB_vertex_buffer_object");

            _vboVertexBuffer = 0;
            _vboIndexBuffer = 0;
            _startVertexIndex = 0;
            _endVertexIndex = 0;
            _vertexBuffer = IntPtr.Zero;
            _indexBuffer = IntPtr.Zero;

            VertexDef = new VertexType();
            // Marshal.SizeOf gives the unmanaged size; for example, a struct of eight floats gives
            // 32 bytes.
            VertexSize = Marshal.SizeOf(typeof(VertexType));

            // Assigned through the property so the setter also initialises _primGLMode to
            // GL_TRIANGLES.
            PrimitiveType = PrimitiveType.TriangleList;
        }

        #region Public methods
        #region Managing the Vertex and Index Buffers
        /// <summary>
        /// Create and initialize the internal vertex buffer.
        /// </summary>
        protected virtual void createVertexBuffer()
        {
            // Releasing first means a repeat call, for example after _vertsCount changes, replaces
            // the old storage instead of keeping it. A zero count then leaves no buffer at all.
            releaseVertexBuffer();

            if (_vertsCount == 0)
                return;

            if (_vboSupported)
            {
                Gl.glGenBuffersARB(1, out _vboVertexBuffer);
                Gl.glBindBufferARB(Gl.GL_ARRAY_BUFFER, _vboVertexBuffer);
                // Allocates _vertsCount * VertexSize bytes with no initial data; for example, 100
                // vertices of 32 bytes give 3200 bytes, to be filled through mapVertexBuffer.
                Gl.glBufferDataARB(Gl.GL_ARRAY_BUFFER, (IntPtr)(this._vertsCount * VertexSize), IntPtr.Zero, Gl.GL_DYNAMIC_DRAW_ARB);
            }
            else
            {
                // This host memory is uninitialised and is freed by releaseVertexBuffer.
                _vertexBuffer = Marshal.AllocHGlobal(_vertsCount * VertexSize);
            }
        }
        /// <summary>
        /// Create and initialize the internal index buffer.
        /// </summary>
        protected virtual void createIndexBuffer()
        {
            releaseIndexBuffer();

            if (_indicesCount == 0)
                return;

            if (_vboSupported)
            {
                Gl.glGenBuffersARB(1, out _vboIndexBuffer);
                Gl.glBindBufferARB(Gl.GL_ELEMENT_ARRAY_BUFFER, _vboIndexBuffer);
                // Indices are 4-byte uints, matching GL_UNSIGNED_INT in Render, so 36 indices take
                // 144 bytes.
                Gl.glBufferDataARB(Gl.GL_ELEMENT_ARRAY_BUFFER, (IntPtr)(_indicesCount * Marshal.SizeOf(typeof(uint))), IntPtr.Zero, Gl.GL_DYNAMIC_DRAW_ARB);
            }
            else
            {
                _indexBuffer = Marshal.AllocHGlobal(_indicesCount * Marshal.SizeOf(typeof(uint)));
            }
        }

        /// <summary>
        /// Release the internal vertex buffer
        /// </summary>
        protected void releaseVertexBuffer()
        {
            if (!_vboSupported)
            {
                if (_vertexBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(_vertexBuffer);
                _vertexBuffer = IntPtr.Zero;
                return;
            }
            // glIsBufferARB is false for the name 0, so a release with nothing created does
            // nothing.
            if (Gl.glIsBufferARB(_vboVertexBuffer))
                Gl.glDeleteBuffersARB(1, ref _vboVertexBuffer);
            _vboVertexBuffer = 0;
        }
        /// <summary>
        /// Release the internal index buffer
        /// </summary>
        protected void releaseIndexBuffer()
        {
            if (!_vboSupported)
            {
                if (_indexBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(_indexBuffer);
                _indexBuffer = IntPtr.Zero;
                return;
            }
            if (Gl.glIsBufferARB(_vboIndexBuffer))
                Gl.glDeleteBuffersARB(1, ref _vboIndexBuffer);
            _vboIndexBuffer = 0;
        }
        #endregion
        #region read/write access to the buffers
        /// <summary>
        /// Get a pointer to the vertex data in the buffer
        /// </summary>
        /// <returns></returns>
        protected IntPtr mapVertexBuffer()
        {
            // In the fallback path the pointer is returned even if createVertexBuffer was never
            // called, in which case it is IntPtr.Zero.
            if (!_vboSupported)
            {
                return _vertexBuffer;
            }
            // In the VBO path, a name that is not a live buffer throws instead.
            if (!Gl.glIsBufferARB(_vboVertexBuffer))
                throw new NullReferenceException("Attempting to access uninitialized VBO. Call createVertexBuffer first");

            Gl.glBindBufferARB(Gl.GL_ARRAY_BUFFER, _vboVertexBuffer);
            // A read-write mapping lets callers both read and update vertices. GL does not allow
            // drawing from a buffer while it is mapped, so unmapVertexBuffer has to run before
            // Render.
            return Gl.glMapBufferARB(Gl.GL_ARRAY_BUFFER, Gl.GL_READ_WRITE);
        }
        /// <summary>
        /// Release the buffer once done with it
        /// </summary>
        protected void unmapVertexBuffer()
        {
            // Host memory needs no unmapping and stays valid until released.
            if (!_vboSupported || !Gl.glIsBufferARB(_vboVertexBuffer))
                return;

            Gl.glBindBufferARB(Gl.GL_ARRAY_BUFFER, _vboVertexBuffer);
            Gl.glUnmapBufferARB(Gl.GL_ARRAY_BUFFER);
        }

        /// <summary>
        /// Get a pointer to the index data in the buffer
        /// </summary>
        /// <returns></returns>
        protected unsafe uint* mapIndexBuffer()
        {
            if (!_vboSupported)
            {
                // Casting the raw address lets callers write indices by pointer indexing, such as
                // p[i] = value.
                return (uint*)_indexBuffer;
            }
            if (!Gl.glIsBufferARB(_vboIndexBuffer))
                throw new NullReferenceException("Attempting to access uninitialized VBO. Call createIndexBuffer first");

            Gl.glBindBufferARB(Gl.GL_ELEMENT_ARRAY_BUFFER, _vboIndexBuffer);
            return (uint*)Gl.glMapBufferARB(Gl.GL_ELEMENT_ARRAY_BUFFER, Gl.GL_READ_WRITE);
        }

        /// <summary>
        /// Release the buffer once done with it
        /// </summary>
        protected void unmapIndexBuffer()
        {
            if (!_vboSupported || !Gl.glIsBufferARB(_vboIndexBuffer))
                return;

            Gl.glBindBufferARB(Gl.GL_ELEMENT_ARRAY_BUFFER, _vboIndexBuffer);
            Gl.glUnmapBufferARB(Gl.GL_ELEMENT_ARRAY_BUFFER);
        }
        #endregion

        #region Rendering
       

        public override void Render(RenderSystemDrawArgs drawArgs)
        {
            if (_vertsCount == 0)
                return;

            if (_vboSupported)
            {
                // While a buffer is bound to GL_ARRAY_BUFFER, the pointer arguments of the
                // gl*Pointer calls below are byte offsets into it. Binding the element buffer
                // makes glDrawElements read indices from that buffer.
                Gl.glBindBufferARB(Gl.GL_ARRAY_BUFFER, _vboVertexBuffer);
                Gl.glBindBufferARB(Gl.GL_ELEMENT_ARRAY_BUFFER, _vboIndexBuffer);
            }
            if ((VertexDef.Flags & VertexFlags.Position) > 0)
            {
                long offset = VertexDef.GetElementOffset(VertexFlags.Position);
                // Without VBOs, the element offset becomes an absolute address by adding the start
                // of the host buffer.
                if (!_vboSupported)
                    offset = _vertexBuffer.ToInt64() + offset;
                Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                // Positions are read as three floats with stride VertexSize; with offset 0 and
                // stride 32, vertex n's position starts at byte 32n.
                Gl.glVertexPointer(3, Gl.GL_FLOAT, VertexSize, (IntPtr)offset);
            }

            if ((VertexDef.Flags & VertexFlags.Normal) > 0)
            {
                long offset = VertexDef.GetElementOffset(VertexFlags.Normal);
                if (!_vboSupported)
                    offset = _vertexBuffer.ToInt64() + offset;
                Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
                Gl.glNormalPointer(Gl.GL_FLOAT, VertexSize, (IntPtr)offset);
            }
            if ((VertexDef.Flags & VertexFlags.Color) > 0)
            {
                long offset = VertexDef.GetElementOffset(VertexFlags.Color);
                if (!_vboSupported)
                    offset = _vertexBuffer.ToInt64() + offset;
                Gl.glEnableClientState(Gl.GL_COLOR_ARRAY);
                // Colour is read as three floats, so the vertex struct's colour element must be
                // laid out that way.
                Gl.glColorPointer(3, Gl.GL_FLOAT, VertexSize, (IntPtr)offset);
            }
            if ((VertexDef.Flags & VertexFlags.Texture) > 0)
            {
                long offset = VertexDef.GetElementOffset(VertexFlags.Texture);
                if (!_vboSupported)
                    offset = _vertexBuffer.ToInt64() + offset;
                Gl.glEnableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
                // Texture coordinates are read as two floats each.
                Gl.glTexCoordPointer(2, Gl.GL_FLOAT, VertexSize, (IntPtr)offset);
            }

            if (_indicesCount == 0)
            {
                // Both range fields at zero means no range was set, so every vertex is drawn.
                if (_startVertexIndex == 0 && _endVertexIndex == 0)
                {
                    Gl.glDrawArrays(_primGLMode, 0, _vertsCount);
                }
                else if (!(_startVertexIndex > 0 && _startVertexIndex == _endVertexIndex) && _startVertexIndex < _endVertexIndex)
                {
                    // The count is end minus start, so the vertex at _endVertexIndex itself is
                    // excluded; start 4 and end 10 draw vertices 4 to 9. Any range whose start is
                    // not below its end draws nothing.
                    Gl.glDrawArrays(_primGLMode, _startVertexIndex, _endVertexIndex - _startVertexIndex);
                }
            }
            else
            {
                // The index source is either offset 0 in the bound element buffer or the host
                // index pointer. All _indicesCount indices are drawn and the start/end range is
                // ignored.
                Gl.glDrawElements(_primGLMode, _indicesCount, Gl.GL_UNSIGNED_INT, _vboSupported ? IntPtr.Zero : _indexBuffer);
            }

            if (_vboSupported)
            {
                // Unbinding makes later gl*Pointer calls elsewhere take client memory addresses
                // again instead of offsets into this object's buffers.
                Gl.glBindBufferARB(Gl.GL_ARRAY_BUFFER, 0);
                Gl.glBindBufferARB(Gl.GL_ELEMENT_ARRAY_BUFFER, 0);
            }
            // This disables only the client states that the same flags enabled above.
            if ((VertexDef.Flags & VertexFlags.Position) > 0)
            {
                Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            }
            if ((VertexDef.Flags & VertexFlags.Normal) > 0)
            {
                Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);
            }
            if ((VertexDef.Flags & VertexFlags.Color) > 0)
            {
                Gl.glDisableClientState(Gl.GL_COLOR_ARRAY);
            }
            if ((VertexDef.Flags & VertexFlags.Texture) > 0)
            {
                Gl.glDisableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
            }
        }
        #endregion
        #endregion
    }
}
