/*
 * A small stand-in for Farseer Physics 2's DemoBaseXNA sample framework: the view a screen keeps
 * of its physics simulator. It only holds the simulator; it draws nothing.
 */
using FarseerGames.FarseerPhysics;

namespace DemoBaseXNA
{
    public class PhysicsSimulatorView
    {
        public PhysicsSimulatorView(PhysicsSimulator physicsSimulator)
        {
            PhysicsSimulator = physicsSimulator;
        }

        public PhysicsSimulator PhysicsSimulator { get; private set; }
    }
}
