/*
 * Sums how far the object moves in local space each frame while tracking is on, and divides that
 * by the tracked time to give an average speed. StartTracking and ResumeTracking re-anchor the
 * previous position, so movement made while not tracking is not counted.
 */
using UnityEngine;

public class MovementCalculation : MonoBehaviour, ITracker
{
    Vector3 prevPos, currentPos;
    float totalDistance, currentDistance, timePassed;
    bool trackMovement;

    void Start()
    {
        prevPos = currentPos;
    }

    void Update()
    {
        if(trackMovement){
            currentPos = transform.localPosition;
            // Summing frame-to-frame steps measures path length, not net displacement.
            currentDistance = Vector3.Distance(currentPos, prevPos);
            prevPos = currentPos;
            totalDistance += currentDistance;
            timePassed += Time.deltaTime * 1f;        
        }
        
    }

    public float AverageVelocity()
    {
        // For example, 3 units travelled over 1.5 s returns 2.
        return totalDistance / timePassed;
    }
    public void ResetCalculation()
    {
        prevPos = transform.localPosition;
        totalDistance = 0;
        currentDistance = 0;
        timePassed = 0;
    }
    public void StartTracking()
    {
        trackMovement = true;
        ResetCalculation();
    }

    public void StopTracking()
    {
        trackMovement = false;
    }

    public void ResumeTracking()
    {
        prevPos = transform.localPosition;
        trackMovement = true;
    }

    public void PauseTracking()
    {
        trackMovement = false;
    }
}
