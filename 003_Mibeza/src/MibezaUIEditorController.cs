using UnityEngine;
using Mibeza;

/// <summary>
/// This is a selector for editor mode
/// </summary>
public class MibezaUIEditorController : MonoBehaviour
{

}
