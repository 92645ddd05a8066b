/*
 * Shows or hides configured meshes when this GameObject's avatar changes seat. It subscribes to
 * AvatarMovedSeatEvent on Awake and unsubscribes on OnDestroy. For each event about its own
 * avatar, the seat is classed as standing, bed or sitting, and every config entry for that seat
 * type sets its mesh's active state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mibeza.Avatars;
using Mibeza;

public class ChangeMeshesStateForSeat : MonoBehaviour
{
    public enum Seat { Sitting, Standing, Bed}
    [Serializable]
    public class MeshState
    {
            public Transform mesh;
            public Seat seatType;
            public bool visible;
    }

    /// <summary>
    /// Entries whose seatType differs from the new seat are left as they were, so a mesh needs an
    /// entry for each seat type in order to change on every move.
    /// </summary>
    public List<MeshState> meshesConfig;

    private void Awake()
    {
        EventsManager.Subscribe<AvatarMovedSeatEvent>(UpdateMeshes);
    }

    private void OnDestroy()
    {
        EventsManager.Unsubscribe<AvatarMovedSeatEvent>(UpdateMeshes);
    }

    void UpdateMeshes(AvatarMovedSeatEvent e)
    {
        // Every instance receives every seat event, so events about other avatars are dropped
        // here.
        if (gameObject.GetComponent<Mibeza.Avatars.Avatar>() != e.avatar)
            return;

        // Standing is checked before bed, so a seat flagged as both counts as Standing; a seat
        // with neither flag is Sitting.
        Seat currentSeat;
        //1. Check type of seat
        if (e.seat.standingSeat)
        {
            currentSeat = Seat.Standing;
        }
        else if (e.seat.bedSeat)
        {
            currentSeat = Seat.Bed;
        }
        else
            currentSeat = Seat.Sitting;

        //2. for each mesh in the list loop
        foreach (var meshConfig in meshesConfig)
        {
            //3. if the mesh status equals the seat type then set its status
            if (currentSeat == meshConfig.seatType)
                meshConfig.mesh.gameObject.SetActive(meshConfig.visible);
        }
    }
}
