/*
 * Shows, hides and embodies an object by tweening a single amount value, where 0 is fully shown
 * and, in alpha mode, 1 is hidden. Each frame the value changes, a curve of it is pushed into
 * every child material. While amount is above zero, Update swaps child materials to the BDSP set,
 * and at zero it swaps back to URP, re-collecting materials after each swap. Commands arrive as
 * strings through SetCommand, and the transition type decides between tweening and a screen fade.
 */
using Mibeza.Avatars;
using Mibeza.Utility;
using DG.Tweening;
using DG.Tweening.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mibeza
{
    public class Reveal : ScriptTarget
    {
        [HeaderAttribute("Reveal settings")]
        [FormerlySerializedAs("revealAmount")]
        [Range(0, 1)]
        public float amount;
        [SerializeField] private float transitionDuration = 3;
        [SerializeField]
        private AnimationCurve curve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        /// <summary>
        /// Last value pushed to materials. Starting at -1, it differs from any valid amount, so a
        /// refresh is pending until UpdateMaterials runs.
        /// </summary>
        private float currentAmount = -1;

        [SerializeField] private bool addGameObjectNameToPath; // For when objects with reveal scripts need to be addressable
        [SerializeField] private string path;
        private float lastY = float.MinValue;

        private Renderer[] renderers;
        /// <summary>
        /// Set of all child materials, so shared instances are written once. It is rebuilt after
        /// every material switch so the swapped-in materials are the ones written.
        /// </summary>
        private HashSet<Material> materials;

        /// <summary>
        /// When true, reaching amount 1 disables the renderers. When false, as for embodying, the
        /// renderers stay on and the shader alpha control is 0.
        /// </summary>
        private bool alphaMode;

        [SerializeField] private bool hideOnStart;



        private static readonly int intensityParam = Shader.PropertyToID("_Intensity");
        private static readonly int alphaControlParam = Shader.PropertyToID("_AlphaControl");
        private static readonly int emissionColorParam = Shader.PropertyToID("_EmissionColor");

        // Called when any reveal script changes to either URP or BDSP material type
        public static event Action<MaterialType> OnMaterialTypeChanged;

        [HideInInspector]
        public MaterialType currentMaterialType = MaterialType.URP;

        [HideInInspector]
        public enum MaterialType
        {
            None,
            URP,
            BDSP
        }

        private void Start()
        {
            // Forces the URP set first so currentMaterialType matches the materials actually on
            // the renderers.
            SwitchToMaterialType(MaterialType.URP);
            GetMaterials();
            UpdateMaterials();

            if (hideOnStart)
                InstantHide();
        }

        private void GetMaterials()
        {
            materials = new HashSet<Material>();
            renderers = GetComponentsInChildren<Renderer>();

            foreach (var r in renderers)
                foreach (var m in r.materials)
                    materials.Add(m);
        }

        private void SetParamInAll(int param, float value)
        {
            if (materials == null) return;

            foreach (var avatarMaterial in materials)
            {
                // Emission colour is set to white scaled by the value on every call, whichever
                // param is being written.
                avatarMaterial.SetColor(emissionColorParam, Color.white * value);
                avatarMaterial.SetFloat(param, value);
            }
        }

        public void UpdateMaterials()
        {
            // The curve reshapes the linear amount; with the default ease-in-out, 0.5 maps to 0.5
            // but 0.25 maps to about 0.16.
            SetParamInAll(intensityParam, curve.Evaluate(amount));
            currentAmount = amount;

            // In alpha mode, renderers turn off only at amount 1, e.g. 0.99 still renders.
            if (alphaMode)
                SetRenderersEnable(amount < 1);
            else
                SetRenderersEnable(true);
        }

        private void FadeTransition(float fadeDuration, bool showBetweenFading = true)
        {
            // The swap happens in the fade-out callback while the screen is covered, then the
            // screen fades back in over the same duration.
            ScreenFade.Active.FadeOut(fadeDuration, () =>
            {
                if (showBetweenFading)
                    InstantShow();
                else
                    InstantHide();

                ScreenFade.Active.FadeIn(fadeDuration);
            });
        }

        /// <summary>
        /// Pelnetro tweens amount over transitionDuration. Fade only swaps visibility behind a 0.6
        /// s screen fade, and skipFading leaves the avatar untouched.
        /// </summary>
        private void SetTransitionEffect(bool alphaMode, float endValue, bool skipFading = false,
            bool showAvatar = true)
        {
            // Transition types other than Pelnetro and Fade do nothing.
            switch (TransitionManager.transitionType)
            {
                case TransitionType.Pelnetro:
                    SetAlphaMode(alphaMode);
                    // Only amount is tweened; Update notices the change each frame and refreshes
                    // materials.
                    DOTween.To(() => amount, x => amount = x, endValue, transitionDuration);
                    break;
                case TransitionType.Fade:
                    if (!skipFading)
                        FadeTransition(0.6f, showAvatar);

                    break;
            }
        }

        private void Update()
        {
            // Materials are switched only on crossing zero, so the swap runs once per direction
            // rather than every frame.
            if (amount > 0)
            {
                if (currentMaterialType == MaterialType.URP)
                {
                    SwitchToMaterialType(MaterialType.BDSP);
                    GetMaterials();
                    // The fresh BDSP materials need the alpha control reapplied, since
                    // SetAlphaMode wrote it to the previous set.
                    SetParamInAll(alphaControlParam, alphaMode ? 1 : 0);
                }
            }
            else
            {
                if (currentMaterialType == MaterialType.BDSP)
                {
                    SwitchToMaterialType(MaterialType.URP);
                    GetMaterials();
                }
            }

            // Exact inequality is enough because currentAmount is copied from amount on every
            // update.
            if (amount != currentAmount)
                UpdateMaterials();
        }

        private void SwitchToMaterialType(MaterialType materialType)
        {
            currentMaterialType = materialType;

            var switchers = GetComponentsInChildren<AvatarMaterialSwitcher>();
            foreach (var switcher in switchers)
                switcher.SwitchMaterials(materialType);

            // Simulated avatars don't have the same switcher, so do the same here, but with Avatar Config
            var avatar = GetComponent<Avatars.Avatar>();

            // Objects without an Avatar skip the legacy mesh path through the null-conditional
            // check.
            if (avatar?.avatarVersion == AvatarVersion.Legacy)
            {
                var mesh = GetComponentInChildren<AvatarMeshConfig>();

                if (mesh != null)
                {
                    if (materialType == MaterialType.URP)
                        mesh.ChangeToURPMaterials();
                    else
                        mesh.ChangeToBDSPMaterials();
                }
            }

            // Raised on every switch, including the initial URP switch in Start.
            OnMaterialTypeChanged?.Invoke(materialType);
        }

        private void SetRenderersEnable(bool state)
        {
            foreach (var r in renderers)
                r.enabled = state;
        }

        #region API

        // Targeted from BS commands
        public void Show(bool skipFading = false)
        {
            SetTransitionEffect(true, 0f, skipFading);
        }

        public void Hide(bool skipFading = false)
        {
            SetTransitionEffect(true, 1f, skipFading, false);
        }

        private void InstantHide(bool isUser = false)
        {
            var avatar = GetComponent<Avatars.Avatar>();

            // Non-user calls leave user-embodied avatars alone; the User command variants pass
            // isUser to override this.
            if (!isUser && avatar != null && avatar.embodiedByUser)
                return;

            SetAlphaMode(true);
            // Setting currentAmount to 0 while amount becomes 1 guarantees that Update sees a
            // difference and refreshes.
            currentAmount = 0;
            amount = 1;
        }

        private void InstantShow(bool isUser = false)
        {
            var avatar = GetComponent<Avatars.Avatar>();

            if (!isUser && avatar != null && avatar.embodiedByUser)
                return;

            SetAlphaMode(true);
            // Unlike InstantHide, currentAmount is left as it is, so if amount was already 0 no
            // refresh runs.
            amount = 0;
        }

        // May be called from BS commands
        public void EmbodyIn()
        {
            // Embodying skips the screen fade and uses non-alpha mode, tweening amount to 1.
            SetTransitionEffect(false, 1f, true);
        }

        public void PrepEmbodyIn()
        {
            SetAlphaMode(false);
            // Sets the start point for EmbodyIn, which tweens from here to 1.
            amount = 0;
        }

        public void PrepEmbodyOut()
        {
            SetAlphaMode(false);
            // Start point for EmbodyOut, which tweens from 1 back to 0.
            amount = 1;
        }

        /// <summary>
        /// Waits out the same duration as the pelnetro tween. Under the Fade transition nothing is
        /// tweened, but the wait still happens.
        /// </summary>
        public IEnumerator EmbodyInCR()
        {
            EmbodyIn();
            yield return new WaitForSeconds(transitionDuration);
        }

        public IEnumerator EmbodyOutCR()
        {
            EmbodyOut();
            yield return new WaitForSeconds(transitionDuration);
        }

        public void EmbodyOut()
        {
            SetTransitionEffect(false, 0f, true);
        }

        #endregion

        private void SetAlphaMode(bool state)
        {
            alphaMode = state;
            // Writes only to the currently collected materials; after a material switch, Update
            // reapplies it.
            SetParamInAll(alphaControlParam, alphaMode ? 1 : 0);
        }

        public override void SetCommand(string command)
        {
            // Unknown commands are ignored.
            switch (command)
            {
                case "show":
                    Show();
                    break;
                case "hide":
                    Hide();
                    break;
                case "embodyIn":
                    EmbodyIn();
                    break;
                case "embodyOut":
                    EmbodyOut();
                    break;
                case "instantHide":
                    InstantHide();
                    break;
                case "instantShow":
                    InstantShow();
                    break;
                case "instantHideUser":
                    InstantHide(true);
                    break;
                case "instantShowUser":
                    InstantShow(true);
                    break;
            }
        }

        public override string GetName()
        {
            // Prefixing with the object name keeps paths distinct when several objects share the
            // same path value.
            if (addGameObjectNameToPath)
                return gameObject.name + "/" + path;

            return path;
        }
    }
}
