/*
 * Floating ball the user touches with a hand. Appear activates it at its parent's position, and
 * FixedUpdate then bobs the parent around that point. Hand hits, by collision or trigger, push the
 * ball, send a haptic pulse and call Touched, which does nothing unless the static allowTouches is
 * set. Non-hand collisions play an impact sound at most once per physics step.
 */
using Mibeza.Audio;
using Mibeza.Utility;
using System;
using UnityEngine;

namespace Mibeza
{
    public class TouchBall : MonoBehaviour
    {
        public static bool allowTouches = false;
        public Action onHandTouch;
        public bool activateOnTouch;

        [SerializeField] private float force = 30;

        private Animator animator;
        private new Collider collider;
        private bool hasBeenTouched;
        private bool soundThisFrame = false;
        private Vector3 origPos;
        private float speed = 4;
        private float t;

        private void Awake()
        {
            animator = transform.parent.GetComponent<Animator>();
            collider = GetComponent<Collider>();
            // The collider stays off until Appear, so the ball cannot be hit before it shows.
            collider.enabled = false;
            hasBeenTouched = false;
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (collision.rigidbody != null && collision.rigidbody.gameObject.CompareTag("Hand"))
            {
                Touched();
                float multiplier = collision.relativeVelocity.magnitude;
                Debug.Log(multiplier);
                GetComponent<Rigidbody>().AddForce(Vector3.up * force);
                // A hand object whose name contains "_l" or "_L" is treated as the left hand; any
                // other is treated as the right.
                BSInput.Current.Haptic(HapticType.Touch, collision.rigidbody.transform.name.Contains("_l") || collision.rigidbody.transform.name.Contains("_L") ? HandType.Left : HandType.Right);
            } else {
                float vol = collision.relativeVelocity.magnitude;
                // soundThisFrame is cleared in FixedUpdate. Relative speed sets the volume, so 0.6
                // gives 0.6 and 3 clamps to 1. Speeds up to 0.1 stay silent but still use up that
                // step's sound.
                if (!soundThisFrame) {
                    if (vol > 0.1f) {
                        AudioController.Instance.Play("collision", transform).Randomise(0, 0.2f).SetVolume(Mathf.Clamp01(vol));
                    }
                    soundThisFrame = true;
                }
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.CompareTag("Hand"))
            {
                Touched();
                // Pushes the ball directly away from the hand that entered the trigger.
                GetComponent<Rigidbody>().AddForce(Vector3.Normalize(transform.position - other.transform.position) * force);
                if (other.transform.name.Contains("_l") || other.transform.name.Contains("_L"))
                {
                    BSInput.Current.Haptic(HapticType.Touch, HandType.Left);
                }
                else
                {
                    BSInput.Current.Haptic(HapticType.Touch, HandType.Right);
                }
            }
        }

        public void Appear()
        {
            origPos = transform.parent.position;
            // A random rate between 3 and 5 gives a bob period of about 2.1 to 1.3 s.
            speed = UnityEngine.Random.Range(3.0f, 5.0f);

            gameObject.SetActive(true);
            if (animator) animator.Play("Appear");
            if (collider) collider.enabled = true;
            GetComponent<Rigidbody>().AddForce(Vector3.up * 0.4f);
            hasBeenTouched = false;
        }

        private void Touched()
        {
            if (!allowTouches)
            {
                //the ball can only be touched at specific times
                return;
            }

            onHandTouch?.Invoke();
            if (activateOnTouch)
            {
                ParticleSystem ps = GetComponentInChildren<ParticleSystem>();
                if (ps != null)
                {
                    ps.Play();
                }
                if (animator) animator.Play("Touched");
                GetComponent<Rigidbody>().useGravity = true;
                GetComponent<SpringJoint>().connectedBody = null;
                // Released from its spring and dropped under gravity, the ball is destroyed 0.4 s
                // later. Its collider is disabled so no second touch lands in the meantime.
                Destroy(gameObject, 0.4f);
                if (collider) collider.enabled = false;
                hasBeenTouched = true;
            }
        }

        private void FixedUpdate()
        {
            soundThisFrame = false;
            // float the ball up and down
            if (isActiveAndEnabled)
            {
                // Moves the parent, not the ball, up to 0.01 above and below origPos. Inside
                // FixedUpdate, Time.deltaTime is the fixed step.
                transform.parent.position = origPos + Vector3.up * 0.01f * Mathf.Cos(t * speed);
                t += Time.deltaTime;
            }
        }
    }
}
