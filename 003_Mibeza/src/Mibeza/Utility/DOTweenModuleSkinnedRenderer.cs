using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using DG.Tweening.Plugins.Options;

namespace Mibeza.Utility {
    public static class DOTweenModuleSkinnedRenderer {
        // The following methods mirror those in the original DOTweenModuleRenderer so that we can tween on a SkinnedMeshRender's blendshapes
        #region Mesh 
        #region DOBlendShapeWeight
        public static TweenerCore<float, float, FloatOptions> DOBlendShapeWeight(this SkinnedMeshRenderer target, int blendShape, float endValue, float duration)
        {
            // Clamps the target weight to 0..100, so 140 tweens to 100 and -5 to 0. The start
            // value is read from the renderer.
            if (endValue < 0) endValue = 0;
            else if (endValue > 100) endValue = 100;
            TweenerCore<float, float, FloatOptions> t = DOTween.To(()=>target.GetBlendShapeWeight(blendShape), x=> target.SetBlendShapeWeight(blendShape, x), endValue, duration);
            // With the renderer as target, target-based DOTween calls such as Kill(renderer) reach
            // this tween.
            t.SetTarget(target);
            return t;
        }
        #endregion
        #endregion
    }
}
