/*
 * Declares a plain class with no fields or methods.
 */
using Mibeza;
using UnityEngine;
using Mibeza.Avatars;
using Avatar = Mibeza.Avatars.Avatar;

public class ScenarioTools
{ }
