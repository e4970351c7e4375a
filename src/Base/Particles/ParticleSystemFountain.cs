using System;
using System.Collections.Generic;
using LorlaLor.Math;

namespace LorlaLor.Drawing.RenderSystem.Particles
{
    /// <summary>
    /// Called for each particle after it moves, so the caller can stop or bounce it.
    /// </summary>
    public delegate void CollisionCalc(Particle particle);

    /// <summary>
    /// Emits particles upward from its position; they fall under gravity until their life ends.
    /// </summary>
    public abstract class ParticleSystemFountain : Renderable
    {
        #region Members

        private const float Gravity = 9.8f;
        private const int ParticlesPerUpdate = 4;

        private CollisionCalc _collisionCalc;
        private Vector3 _position;
        private List<Particle> _particles = new List<Particle>();
        private Random _random = new Random();

        #endregion

        protected ParticleSystemFountain()
            : this(null, Vector3.Zero)
        {
        }

        protected ParticleSystemFountain(CollisionCalc cc, Vector3 pos)
        {
            _collisionCalc = cc;
            _position = pos;
        }

        #region Public methods

        /// <summary>
        /// Emits new particles, moves the live ones over dt seconds and drops the dead.
        /// </summary>
        public void Update(float dt)
        {
            for (int i = 0; i < ParticlesPerUpdate; i++)
            {
                Vector3 velocity = new Vector3(spread(1.0f), 5.0f + spread(1.0f), spread(1.0f));
                _particles.Add(createParticle(_position, velocity, 2.0f + spread(0.5f)));
            }
            foreach (Particle particle in _particles)
            {
                Vector3 v = particle.Velocity;
                particle.Velocity = new Vector3(v.x, v.y - Gravity * dt, v.z);
                particle.Update(dt);
                if (_collisionCalc != null)
                    _collisionCalc(particle);
            }
            _particles.RemoveAll(particle => particle.Life <= 0.0f);
        }

        public override void Render(RenderSystemDrawArgs drawArgs)
        {
            foreach (Particle particle in _particles)
                particle.Render(drawArgs);
        }

        #endregion

        protected abstract Particle createParticle(Vector3 position, Vector3 velocity, float life);

        /// <summary>
        /// A random number in [-range, range).
        /// </summary>
        private float spread(float range)
        {
            return (float)(_random.NextDouble() * 2.0 - 1.0) * range;
        }
    }
}
