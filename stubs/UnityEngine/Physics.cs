// Part of the stand-in for the Unity engine: rigid bodies, joints and particle systems; nothing is simulated, values are kept.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public bool autoConfigureConnectedAnchor = true;
        public Vector3 connectedAnchor;
        public bool enablePreprocessing = true;
    }

    public class SpringJoint : Joint
    {
        public float spring = 10f;
        public float damper = 0.2f;
        public float minDistance;
        public float maxDistance;
    }

    public sealed class ParticleSystem : Component
    {
        [SerializeField] float m_SimulationSpeed = 1f;

        public struct MainModule
        {
            internal ParticleSystem system;
            public float simulationSpeed { get => system.m_SimulationSpeed; set => system.m_SimulationSpeed = value; }
        }

        public MainModule main => new MainModule { system = this };
        /// <summary>
        /// Play, Stop and Clear do nothing in this stub, whereas Unity starts, stops and clears the
        /// particles.
        /// </summary>
        public void Play() { }
        public void Stop() { }
        public void Clear() { }
    }
}
