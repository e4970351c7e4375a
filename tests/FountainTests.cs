/*
 * Tests the OpenGL particle fountain through a subclass that records each particle it creates and
 * where that particle starts. The collision callback is given the particles moved in each update.
 * Particles start at the fountain's position, rise, fall under gravity and are no longer passed on
 * once their life ends. Values that the collision callback sets are kept, and rendering inside a
 * frame draws at the view centre and leaves the GL stacks as they were.
 */
using System.Collections.Generic;
using LorlaLor.Drawing.RenderSystem;
using LorlaLor.Drawing.RenderSystem.Particles;
using LorlaLor.Math;
using Tao.OpenGl;
using Xunit;

namespace LorlaLor.Drawing.OpenGL.Tests
{
    /// <summary>
    /// The OpenGL fountain, noting each particle it creates and where.
    /// </summary>
    class RecordingFountain : LorlaLor.Drawing.OpenGL.RenderSystem.Particles.ParticleSystemFountain
    {
        public readonly List<Particle> Created = new List<Particle>();
        public readonly List<Vector3> Origins = new List<Vector3>();

        public RecordingFountain(CollisionCalc cc, Vector3 pos) : base(cc, pos) { }

        protected override Particle createParticle(Vector3 position, Vector3 velocity, float life)
        {
            // The base creates the particle, and its position is recorded at once, so the list
            // shows where particles start.
            Particle particle = base.createParticle(position, velocity, life);
            Created.Add(particle);
            Origins.Add(particle.Position);
            return particle;
        }
    }

    [Collection("GL")]
    public class FountainTests
    {
        [Fact]
        public void UpdatesEmitParticlesThatRiseFallAndAreDroppedWhenTheirLifeIsOver()
        {
            List<Particle> collided = new List<Particle>();
            RecordingFountain fountain = new RecordingFountain(collided.Add, new Vector3(1, 2, 3));
            List<float> heights = new List<float>();
            // Sixty updates of 0.05 s cover 3 s. The list is cleared before each update, so it
            // holds only the particles passed to the callback in the last one.
            for (int i = 0; i < 60; i++)
            {
                collided.Clear();
                fountain.Update(0.05f);
                heights.Add(fountain.Created[0].Position.y);
            }
            Particle first = fountain.Created[0];
            Assert.IsType<LorlaLor.Drawing.OpenGL.RenderSystem.Particles.Particle>(first);
            Assert.All(fountain.Origins, origin => Assert.Equal(new[] { 1f, 2f, 3f }, new[] { origin.x, origin.y, origin.z }));
            // The first particle is above y = 2 after the first update and keeps climbing, and by
            // the 26th update (1.3 s) it has fallen below its start.
            Assert.True(heights[1] > heights[0] && heights[0] > 2);
            Assert.True(heights[20] < heights[10] && heights[25] < 2);
            // After 3 s the first particles are dead: no longer moved, collided or drawn.
            Assert.DoesNotContain(first, collided);
            Assert.Contains(fountain.Created[fountain.Created.Count - 1], collided);
        }

        [Fact]
        public void WhatTheCollisionDoesToAParticleStands()
        {
            // The callback pins each particle at (7, 0, 7) and stops it. After two updates every
            // particle is still there, so the values the callback sets are the ones the update
            // leaves.
            RecordingFountain fountain = new RecordingFountain(p => { p.Position = new Vector3(7, 0, 7); p.Velocity = Vector3.Zero; }, Vector3.Zero);
            fountain.Update(0.1f);
            fountain.Update(0.1f);
            Assert.All(fountain.Created, p => Assert.Equal(new[] { 7f, 0f, 7f }, new[] { p.Position.x, p.Position.y, p.Position.z }));
            // Gravity works from the velocity the collision left.
            Assert.Equal(0f, fountain.Created[0].Velocity.y);
        }

        [Fact]
        public void AFrameWithTheFountainDrawsItsParticlesAndLeavesTheStacks()
        {
            using (Scene scene = new Scene())
            {
                // A null collision callback is passed here, and one short update creates the
                // particles that the frame then draws at the origin, which appears at the view
                // centre.
                RecordingFountain fountain = new RecordingFountain(null, Vector3.Zero);
                fountain.Update(0.01f);
                float[] before = null, after = null;
                byte[] pixels = scene.Frame(() =>
                {
                    before = new[] { Scene.Get(Gl.GL_MODELVIEW_STACK_DEPTH, 1)[0], Scene.Get(Gl.GL_ATTRIB_STACK_DEPTH, 1)[0] };
                    fountain.Render(new RenderSystemDrawArgs());
                    after = new[] { Scene.Get(Gl.GL_MODELVIEW_STACK_DEPTH, 1)[0], Scene.Get(Gl.GL_ATTRIB_STACK_DEPTH, 1)[0] };
                });
                Assert.NotEqual(Scene.Background, scene.Pixel(pixels, 400, 300));
                Assert.Equal(Scene.Background, scene.Pixel(pixels, 400, 200));
                // The stack depths read inside the frame before and after Render must match, so
                // Render pops everything it pushes.
                Assert.Equal(before, after);
            }
        }
    }
}
