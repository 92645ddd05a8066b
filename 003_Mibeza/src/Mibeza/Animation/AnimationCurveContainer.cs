/*
 * Pairs a property name with an AnimationCurve that is built one key at a time; each AddValue adds
 * a key with zero in and out tangents.
 */
namespace Mibeza.Animation
{
    using UnityEngine;

    public class AnimationCurveContainer
    {
        public AnimationCurve animCurve;
        public string propertyName = "";

        public AnimationCurveContainer(string _propertyName)
        {
            animCurve = new AnimationCurve();
            propertyName = _propertyName;
        }

        public void AddValue(float animTime, float animValue)
        {
            Keyframe temp = new Keyframe(animTime, animValue, 0, 0);
            animCurve.AddKey(temp);
        }
    }
}
