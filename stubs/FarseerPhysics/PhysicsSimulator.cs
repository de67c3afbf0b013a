/*
 * Replacement for Farseer Physics 2's PhysicsSimulator, as the game calls it: it hands the
 * simulation on to an Aether.Physics2D World. The game works in pixels, Aether in units of Scale
 * pixels. Before each contact is solved, PreSolve weighs the game's collision rule and the geoms'
 * OnCollision handlers, and switches the contact off for that step when either says no.
 */
using Microsoft.Xna.Framework;

using FarseerGames.FarseerPhysics.Collisions;

using AetherManifold = nkast.Aether.Physics2D.Collision.Manifold;
using AetherVector2 = nkast.Aether.Physics2D.Common.Vector2;
using AetherWorld = nkast.Aether.Physics2D.Dynamics.World;
using AetherContact = nkast.Aether.Physics2D.Dynamics.Contacts.Contact;

namespace FarseerGames.FarseerPhysics
{
    public class PhysicsSimulator
    {
        // Pixels per Aether unit. Positions, lengths, velocities, forces and impulses divide by
        // it, angular impulses and inertias by its square; masses and angles stay.
        internal const float Scale = 100f;

        internal readonly AetherWorld World;
        private readonly ContactList _contactList = new ContactList();

        public PhysicsSimulator(Vector2 gravity)
        {
            World = new AetherWorld(ToAether(gravity));
            World.ContactManager.PreSolve += PreSolve;
        }

        public void Update(float seconds)
        {
            World.Step(seconds);
        }

        internal static AetherVector2 ToAether(Vector2 value)
        {
            return new AetherVector2(value.X / Scale, value.Y / Scale);
        }

        internal static Vector2 ToPixels(AetherVector2 value)
        {
            return new Vector2(value.X * Scale, value.Y * Scale);
        }

        // Aether calls this on every step for every pair of fixtures whose bounding boxes overlap;
        // only those that touch count.
        private void PreSolve(AetherContact contact, ref AetherManifold oldManifold)
        {
            if (!contact.IsTouching)
            {
                return;
            }
            Geom geomA = (Geom)contact.FixtureA.Tag;
            Geom geomB = (Geom)contact.FixtureB.Tag;
            if (!Geom.MayCollide(geomA, geomB))
            {
                contact.Enabled = false;
                return;
            }
            bool resolve = geomA.CallOnCollision(geomB, _contactList);
            if (!geomB.CallOnCollision(geomA, _contactList))
            {
                resolve = false;
            }
            if (!resolve)
            {
                contact.Enabled = false;
            }
        }
    }
}
