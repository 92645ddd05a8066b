/*
 * Declares a MonoBehaviour component with no fields or methods, so attaching it adds no behaviour.
 */
using Mibeza.Avatars;
using UnityEngine;

public class AvatarPictureSetup : MonoBehaviour
{
}
