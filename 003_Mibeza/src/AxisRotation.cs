/*
 * Holds an axis vector and an angle as a serializable pair of public fields; no rotation is
 * computed from them here.
 */
using UnityEngine;
using System;
[Serializable]
public class AxisRotation
{
    public Vector3 axis;
    public float angle;

}
