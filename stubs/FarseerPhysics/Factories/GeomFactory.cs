/*
 * Replacement for Farseer Physics 2's GeomFactory, as the game calls it: the geoms it makes hand
 * their shapes on to Aether.Physics2D fixtures.
 */
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;

namespace FarseerGames.FarseerPhysics.Factories
{
    public class GeomFactory
    {
        public static readonly GeomFactory Instance = new GeomFactory();

        private GeomFactory()
        {
        }

        // A width x height rectangle centred on the body. The simulator is the body's own, and
        // gridSize has no use here.
        public Geom CreateRectangleGeom(PhysicsSimulator physicsSimulator, Body body, float width, float height, float gridSize)
        {
            return new Geom(body, width, height);
        }
    }
}
