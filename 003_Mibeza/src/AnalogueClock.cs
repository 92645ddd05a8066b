using System;
using UnityEngine;

/// <summary>
/// Used for custom analogue clock UI elements
/// </summary>
public class AnalogueClock : MonoBehaviour{

    [SerializeField]
    private Transform hourHand;

    [SerializeField]
    private Transform minuteHand;

    [SerializeField]
    private Transform secondHand;

    /// <summary>
    /// Starts at -1 so the first frame always sets the hands.
    /// </summary>
    float lastSec = -1;

    void Update(){

        /* Only update the time anew, if it's .. you know .. NOW! */

        DateTime t = DateTime.Now;
        var newSec = t.Second;

        // The hands move only when the second changes, not every frame.
        if(lastSec!=newSec){

            lastSec = newSec;

            // Second hand:
            secondHand.localEulerAngles =  new Vector3(0, 0, newSec * 6);

            // Minute hand:
            minuteHand.localEulerAngles =  new Vector3(0, 0, (t.Minute*60 + newSec) * 0.1f);

            // Hour hand:
            hourHand.localEulerAngles =  new Vector3(0, 0, (t.Hour*60 + t.Minute) * 0.5f);

        }
    }

}
