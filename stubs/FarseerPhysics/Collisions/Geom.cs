/*
 * Replacement for Farseer Physics 2's Geom, as the game calls it: it hands the shape on to an
 * Aether.Physics2D fixture. The collision flags stay here, and PhysicsSimulator weighs them with
 * MayCollide on every step, since Aether's own filter works differently.
 */
using FarseerGames.FarseerPhysics.Dynamics;

using AetherFixture = nkast.Aether.Physics2D.Dynamics.Fixture;
using AetherVector2 = nkast.Aether.Physics2D.Common.Vector2;

namespace FarseerGames.FarseerPhysics.Collisions
{
    public class Geom
    {
        internal readonly AetherFixture Fixture;
        private readonly Body _body;
        private bool _disposed;

        public int CollisionGroup;
        public CollisionCategory CollisionCategories = CollisionCategory.All;
        public CollisionCategory CollidesWith = CollisionCategory.All;
        public bool CollisionEnabled = true;

        public event CollisionEventHandler OnCollision;

        // A width x height rectangle centred on the body. It has no density, so it leaves the
        // body's mass and inertia as they are.
        internal Geom(Body body, float width, float height)
        {
            _body = body;
            Fixture = body.Inner.CreateRectangle(width / PhysicsSimulator.Scale, height / PhysicsSimulator.Scale, 0f, AetherVector2.Zero);
            Fixture.Tag = this;
        }

        public Body Body
        {
            get { return _body; }
        }

        public float RestitutionCoefficient
        {
            get { return Fixture.Restitution; }
            set { Fixture.Restitution = value; }
        }

        public float FrictionCoefficient
        {
            get { return Fixture.Friction; }
            set { Fixture.Friction = value; }
        }

        // Removes the fixture from its body; a second call, or a call after the body's Dispose,
        // does nothing.
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (!_body.IsDisposed)
            {
                _body.Inner.Remove(Fixture);
            }
        }

        // Two geoms of one body never collide, nor any with CollisionEnabled off, nor two of the
        // same non-zero CollisionGroup; otherwise they collide when either one's CollidesWith
        // holds the other's category.
        internal static bool MayCollide(Geom a, Geom b)
        {
            if (a._body == b._body || !a.CollisionEnabled || !b.CollisionEnabled)
            {
                return false;
            }
            if (a.CollisionGroup != 0 && a.CollisionGroup == b.CollisionGroup)
            {
                return false;
            }
            return (a.CollidesWith & b.CollisionCategories) != 0 || (b.CollidesWith & a.CollisionCategories) != 0;
        }

        // Calls every OnCollision handler with this geom first; false when any of them is false.
        internal bool CallOnCollision(Geom other, ContactList contactList)
        {
            bool resolve = true;
            if (OnCollision == null)
            {
                return resolve;
            }
            foreach (CollisionEventHandler handler in OnCollision.GetInvocationList())
            {
                if (!handler(this, other, contactList))
                {
                    resolve = false;
                }
            }
            return resolve;
        }
    }
}
