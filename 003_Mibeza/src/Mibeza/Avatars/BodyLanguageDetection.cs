/*
 * Classifies a pose from hand positions: Closed when the hands are within 0.15 units or crossed
 * over the avatar's midline, otherwise Open.
 */
using UnityEngine;

namespace Mibeza.Avatars
{
    public class BodyLanguageDetection 
    {
        public enum BodyLanguagePose
        {
            Unknown,
            Open,
            Closed,
            Lap
        }

        public static BodyLanguagePose CalcBodyLanguagePose(Transform avatarsRootTransform, Transform rightHand, Transform leftHand)
        {
            BodyLanguagePose bodyLanguagePose = BodyLanguagePose.Open;

            // A missing hand yields Open; this method only ever returns Open or Closed.
            if (!leftHand || !rightHand) 
                return bodyLanguagePose;

            if (Vector3.Distance(leftHand.position, rightHand.position) < 0.15f)
            {
                bodyLanguagePose = BodyLanguagePose.Closed;
            }

            Vector3 leftHandLocalPos = avatarsRootTransform.InverseTransformPoint(leftHand.position);
            Vector3 rightHandLocalpos = avatarsRootTransform.InverseTransformPoint(rightHand.position);

            // In root-local space right hand at negative x and left at positive x means the arms
            // cross.
            if (rightHandLocalpos.x < 0 && leftHandLocalPos.x > 0)
                bodyLanguagePose = BodyLanguagePose.Closed;

            return bodyLanguagePose;
        }
    }
}
