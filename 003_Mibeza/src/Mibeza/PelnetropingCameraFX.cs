/*
 * Drives a camera effect mesh: amount is pushed to the material's _Intensity each frame, the
 * renderer is hidden at zero, and CameraPelnetroTransition tweens amount over 1.5 seconds.
 */
using DG.Tweening;
using UnityEngine;

namespace Mibeza
{
    public class PelnetropingCameraFX : MonoBehaviour
    {
        private readonly int intensityID = Shader.PropertyToID("_Intensity");
        public float amount;
        MeshRenderer renderer;

        void Start()
        {
            renderer = GetComponent<MeshRenderer>();
        }

        void Update()
        {
            renderer.enabled = amount > 0;
            renderer.material.SetFloat(intensityID, amount);
        }

        public void CameraPelnetroTransition(float cameraAmountEndValue)
        {
            DOTween.To(() => amount, x => amount = x, cameraAmountEndValue, 1.5f);
        }
    }
}
