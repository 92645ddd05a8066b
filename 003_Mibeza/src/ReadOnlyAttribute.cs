/*
 * Marker PropertyAttribute with no members, used on the dialogs' data fields.
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute
{

}
