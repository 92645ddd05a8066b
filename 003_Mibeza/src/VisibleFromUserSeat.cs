/*
 * Shows or hides this object depending on which seat the user's avatar moves to: it is active when
 * that seat is listed, or the reverse when invert is set. It reacts only to seat-move events, so
 * until the user first moves, the object keeps its scene state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Serialization;
using Mibeza;
using Mibeza.Avatars;
using Mibeza.Utility;

public class VisibleFromUserSeat : MonoBehaviour
{
    [Tooltip("List of seat positions that can see this object")]
    [SerializeField, FormerlySerializedAs("visibleFromSeatPositions")]
    private List<AvatarSeat> avatarSeats = new List<AvatarSeat>();

    [Tooltip("If you select this then this object becomes invisible from this seat")]
    [SerializeField] private bool invert = false;

    void Start()
    {
    }

    private void Awake()
    {
        EventsManager.Subscribe<AvatarMovedSeatEvent>(OnAvatarMovedSeatEvent);
    }

    private void OnDestroy()
    {
        EventsManager.Unsubscribe<AvatarMovedSeatEvent>(OnAvatarMovedSeatEvent);
    }

    private void OnAvatarMovedSeatEvent(AvatarMovedSeatEvent e)
    {
        // Moves of other avatars are ignored; only the user's own seat decides visibility.
        if (Singleton<AvatarManager>.Instance.IsUserAvatar(e.avatar))
        {
            UpdateVisibilityFrom(e.seat);
        }
    }

    private void UpdateVisibilityFrom(AvatarSeat seat)
    {
        if (invert)
        {
            // Deactivating this object keeps the subscription, so it still reacts to later
            // seat moves.
            gameObject.SetActive(!avatarSeats.Contains(seat));
        }
        else
        {
            gameObject.SetActive(avatarSeats.Contains(seat));
        }
    }
}
