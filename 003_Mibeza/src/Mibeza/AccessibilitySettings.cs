/*
 * Declares an empty class in the Mibeza namespace, with no members.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Events;

namespace Mibeza {

	public class AccessibilitySettings {
	}
}
