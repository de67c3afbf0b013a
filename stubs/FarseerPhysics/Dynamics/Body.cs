/*
 * Replacement for Farseer Physics 2's Body, as the game calls it: it hands the simulation on to a
 * dynamic Aether.Physics2D body, converting pixels to Aether units at the boundary.
 */
using Microsoft.Xna.Framework;

using AetherBody = nkast.Aether.Physics2D.Dynamics.Body;
using AetherBodyType = nkast.Aether.Physics2D.Dynamics.BodyType;
using AetherVector2 = nkast.Aether.Physics2D.Common.Vector2;

namespace FarseerGames.FarseerPhysics.Dynamics
{
    public class Body
    {
        internal readonly AetherBody Inner;
        internal bool IsDisposed;

        public object Tag;

        // A body at the origin with the given mass and a width x height rectangle's inertia.
        internal Body(PhysicsSimulator simulator, float width, float height, float mass)
        {
            Inner = simulator.World.CreateBody(AetherVector2.Zero, 0f, AetherBodyType.Dynamic);
            Inner.Tag = this;
            Inner.SleepingAllowed = false;
            Inner.Mass = mass;
            float w = width / PhysicsSimulator.Scale;
            float h = height / PhysicsSimulator.Scale;
            Inner.Inertia = mass * (w * w + h * h) / 12f;
        }

        public Vector2 Position
        {
            get { return PhysicsSimulator.ToPixels(Inner.Position); }
            set { Inner.Position = PhysicsSimulator.ToAether(value); }
        }

        public float Rotation
        {
            get { return Inner.Rotation; }
            set { Inner.Rotation = value; }
        }

        public Vector2 LinearVelocity
        {
            get { return PhysicsSimulator.ToPixels(Inner.LinearVelocity); }
            set { Inner.LinearVelocity = PhysicsSimulator.ToAether(value); }
        }

        public float AngularVelocity
        {
            get { return Inner.AngularVelocity; }
            set { Inner.AngularVelocity = value; }
        }

        // Aether clears forces after each step, so a force acts through the next step only.
        public void ApplyForce(Vector2 force)
        {
            Inner.ApplyForce(PhysicsSimulator.ToAether(force));
        }

        // Changes the velocity by impulse / mass at once.
        public void ApplyImpulse(Vector2 impulse)
        {
            Inner.ApplyLinearImpulse(PhysicsSimulator.ToAether(impulse));
        }

        public void ApplyAngularImpulse(float impulse)
        {
            Inner.ApplyAngularImpulse(impulse / (PhysicsSimulator.Scale * PhysicsSimulator.Scale));
        }

        // Removes the body and its geoms from the world; a second call does nothing.
        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            Inner.World.Remove(Inner);
        }
    }
}
