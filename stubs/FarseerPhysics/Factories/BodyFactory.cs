/*
 * Replacement for Farseer Physics 2's BodyFactory, as the game calls it: the bodies it makes hand
 * the simulation on to Aether.Physics2D.
 */
using FarseerGames.FarseerPhysics.Dynamics;

namespace FarseerGames.FarseerPhysics.Factories
{
    public class BodyFactory
    {
        public static readonly BodyFactory Instance = new BodyFactory();

        private BodyFactory()
        {
        }

        // A dynamic body at the origin with that mass and a width x height rectangle's inertia.
        public Body CreateRectangleBody(PhysicsSimulator physicsSimulator, float width, float height, float mass)
        {
            return new Body(physicsSimulator, width, height, mass);
        }
    }
}
