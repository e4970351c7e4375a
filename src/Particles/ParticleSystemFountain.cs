/*
 * Fountain particle system for the OpenGL renderer that keeps the base fountain's behaviour and
 * overrides only the factory that builds each particle.
 */
using LorlaLor.Drawing.RenderSystem.Particles;
using LorlaLor.Math;

namespace LorlaLor.Drawing.OpenGL.RenderSystem.Particles
{
    public class ParticleSystemFountain : LorlaLor.Drawing.RenderSystem.Particles.ParticleSystemFountain
    {
        public ParticleSystemFountain()
        {
        }

        /// <summary>
        /// Passes the collision calculator and position straight to the base constructor.
        /// </summary>
        public ParticleSystemFountain(CollisionCalc cc, Vector3 pos)
            : base(cc, pos)
        {
        }

        /// <summary>
        /// Returns the base Particle type, so callers see no OpenGL-specific type.
        /// </summary>
        protected override LorlaLor.Drawing.RenderSystem.Particles.Particle createParticle(Vector3 position, Vector3 velocity, float life)
        {
            return new Particle(position, velocity, life);
        }
    }
}
