/*
 * Plays the clips in m_collisionSounds in turn at the object's position on every collision. It
 * also plays them on trigger entry when m_vibrateOnTrigger is set, and both paths share one
 * rotation.
 */
using UnityEngine;

namespace Mibeza.Audio
{
    public class SoundOnCollision : MonoBehaviour
    {
        public AudioClip[] m_collisionSounds;
        public bool m_vibrateOnTrigger;
        /// <summary>
        /// Index of the next clip to play, wrapping back to 0, so three clips play as 0, 1, 2, 0.
        /// </summary>
        private int m_lastSound;

        void Start()
        {
        }

        void OnCollisionEnter()
        {
            if (m_collisionSounds.Length > 0)
            {
                AudioSource.PlayClipAtPoint(m_collisionSounds[m_lastSound], transform.position);
                m_lastSound += 1;
                if (m_lastSound >= m_collisionSounds.Length)
                {
                    m_lastSound = 0;
                }
            }
        }

        void OnTriggerEnter(Collider other)
        {
            if (!m_vibrateOnTrigger)
                return;

            if (m_collisionSounds.Length > 0)
            {
                AudioSource.PlayClipAtPoint(m_collisionSounds[m_lastSound], transform.position);
                m_lastSound += 1;
                if (m_lastSound >= m_collisionSounds.Length)
                {
                    m_lastSound = 0;
                }
            }
        }
    }
}
