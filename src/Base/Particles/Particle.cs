using LorlaLor.Math;

namespace LorlaLor.Drawing.RenderSystem.Particles
{
    /// <summary>
    /// A particle: it moves by its velocity and lives until its life runs out.
    /// </summary>
    public abstract class Particle
    {
        #region Members

        private Vector3 _position;
        private Vector3 _velocity;
        private float _life;
        private float _radius = 0.1f;

        #endregion

        protected Particle(Vector3 pos, Vector3 velocity, float life)
        {
            _position = pos;
            _velocity = velocity;
            _life = life;
        }

        #region Public methods

        public Vector3 Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public Vector3 Velocity
        {
            get { return _velocity; }
            set { _velocity = value; }
        }

        /// <summary>
        /// Seconds left to live; the particle is dead at 0 or below.
        /// </summary>
        public float Life
        {
            get { return _life; }
        }

        public float Radius
        {
            get { return _radius; }
            set { _radius = value; }
        }

        /// <summary>
        /// Moves by the velocity over dt seconds and loses dt of life.
        /// </summary>
        public void Update(float dt)
        {
            _position = new Vector3(_position.x + _velocity.x * dt, _position.y + _velocity.y * dt, _position.z + _velocity.z * dt);
            _life -= dt;
        }

        public abstract void Render(RenderSystemDrawArgs args);

        #endregion
    }
}
