/*
 * Draws one particle as a textured square centred on its position, with red, green and blue lines
 * along its local X, Y and Z axes. Render builds a translation-only model matrix from Position and
 * multiplies it onto a pushed modelview matrix. It then emits the quad and the axes in local
 * coordinates and pops, so the caller's modelview matrix is unchanged afterwards.
 */
using LorlaLor.Math;
using Tao.OpenGl;
using LorlaLor.Drawing.OpenGL.RenderSystem;

namespace LorlaLor.Drawing.OpenGL.RenderSystem.Particles
{
    public class Particle : LorlaLor.Drawing.RenderSystem.Particles.Particle
    {
        #region Members

        /// <summary>
        /// Scratch 4x4 matrix in OpenGL's column-major order, reused on every Render call so no
        /// array is allocated per particle per frame.
        /// </summary>
        protected float[] _matrix  = new float[16];

        #endregion
        public Particle(Vector3 pos, Vector3 velocity, float life)
            : base (pos,velocity,life)
        {
        }

        #region Public methods

        public override void Render(LorlaLor.Drawing.RenderSystem.RenderSystemDrawArgs args)
        {
            // The first three columns are the unit axes, so the rotation part is identity. Only
            // elements 12-14, the translation column, vary, which makes this a pure translation to
            // Position.
            _matrix[0] = Vector3.UnitX.x;
            _matrix[1] = Vector3.UnitX.y;
            _matrix[2] = Vector3.UnitX.z;
            _matrix[3] = 0.0f;
            _matrix[4] = Vector3.UnitY.x;
            _matrix[5] = Vector3.UnitY.y;
            _matrix[6] = Vector3.UnitY.z;
            _matrix[7] = 0.0f;
            _matrix[8] = Vector3.UnitZ.x;
            _matrix[9] = Vector3.UnitZ.y;
            _matrix[10] = Vector3.UnitZ.z;
            _matrix[11] = 0.0f;
            _matrix[12] = this.Position.x;
            _matrix[13] = this.Position.y;
            _matrix[14] = this.Position.z;
            _matrix[15] = 1.0f;

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glMultMatrixf(_matrix);

            // The fan's four vertices span -Radius to +Radius in local X and Y at z=0, so a Radius
            // of 0.5 gives a 1x1 square around the particle.
            Gl.glBegin(Gl.GL_TRIANGLE_FAN);
            // Top right the top right of the quad should be the top right when looking at it
            Gl.glTexCoord2i(1, 0);
            Gl.glVertex3f(this.Radius, -this.Radius, 0);
            // Bottom right
            Gl.glTexCoord2i(1, 1);
            Gl.glVertex3f(this.Radius, this.Radius, 0);
            // Bottom left
            Gl.glTexCoord2i(0, 1);
            Gl.glVertex3f(-this.Radius, this.Radius, 0);
            // Top left
            Gl.glTexCoord2i(0, 0);
            Gl.glVertex3f(-this.Radius, -this.Radius, 0);


            Gl.glEnd();

            // The axis lines are twice the radius, so they reach past the quad's edge. They are
            // drawn before the pop so they share the particle's translation.
            drawAxis(this.Radius * 2);
            // restore the matrix
            Gl.glPopMatrix();
        }

        private void drawAxis(float len)
        {
            // Saving these attribute groups lets glPopAttrib restore lighting, depth testing, the
            // depth write mask and the current colour changed below, so the axes leave that state
            // as they found it for later draws.
            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_CURRENT_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(false);
            Gl.glBegin(Gl.GL_LINES);
            Gl.glColor3f(1, 0, 0);
            Gl.glVertex3f(0, 0, 0);
            Gl.glVertex3f(len, 0, 0);
            Gl.glColor3f(0, 1, 0);
            Gl.glVertex3f(0, 0, 0);
            Gl.glVertex3f(0, len, 0);
            Gl.glColor3f(0, 0, 1);
            Gl.glVertex3f(0, 0, 0);
            Gl.glVertex3f(0, 0, len);
            Gl.glEnd();
            Gl.glPopAttrib();
        }
        #endregion

    }
}
