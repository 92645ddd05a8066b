/*
 * Declares a serializable class with no fields or methods.
 */
using System;
using Mibeza;
using Mibeza.Avatars;
using Mibeza.Utility;
using UnityEngine;

[Serializable]
public class AvatarSeatTools
{
}
