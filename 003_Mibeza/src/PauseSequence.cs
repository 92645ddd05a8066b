/*
 * Waits duration seconds of scaled game time, then ends.
 */
using System.Collections;
using Mibeza;
using UnityEngine;



public class PauseSequence : Sequence
{
    public float duration;

    protected override IEnumerator TimelineCR()
    {
        yield return new WaitForSeconds(duration);
    }
}
