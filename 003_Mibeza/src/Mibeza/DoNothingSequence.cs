/*
 * A sequence whose timeline coroutine yields every frame in an endless loop, so it never finishes
 * by itself; ending it must come from outside this class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mibeza.Activities;
using JetBrains.Annotations;
using I2.Loc;
using UnityEngine;
using UnityEngine.Networking;
using Vector3 = UnityEngine.Vector3;
using Random = System.Random;

namespace Mibeza
{
    public class DoNothingSequence : Sequence
    {
        #region TIMELINE
        protected override IEnumerator TimelineCR()
        {
            while(true)
            {
                yield return null;
            }
        }
        #endregion
    }
}
