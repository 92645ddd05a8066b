/*
 * Declares AddressableHelpers, a plain class with no fields or methods.
 */
using Mibeza.UI;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

public class AddressableHelpers
{

}
