/*
 * Declares a MonoBehaviour component with no fields or methods.
 */
using UnityEngine;
using Avatar = Mibeza.Avatars.Avatar;

public class GalleryAvatarSpawner : MonoBehaviour
{}
