/*
 * Declares a MonoBehaviour component with no fields or methods.
 */
using Mibeza;
using Mibeza.Utility;
using UnityEngine;

public class FileLocationHelper : MonoBehaviour
{
}
