// Stand-in for the Cinemachine package (Unity.Cinemachine): an impulse source keeps the last
// impulse it was asked to send.
using UnityEngine;

namespace Unity.Cinemachine
{
    public class CinemachineImpulseSource : Behaviour
    {
        /// <summary>Host side: the velocity of the last impulse generated.</summary>
        public Vector3 lastImpulse { get; private set; }

        public void GenerateImpulseWithVelocity(Vector3 velocity) => lastImpulse = velocity;
    }
}
