/*
 * Fills a set number of seats with copies of avatars drawn from a pool when it receives the
 * "spawn" command, at most once per instance. Both lists are shuffled, and seats are taken in
 * their shuffled order. Avatars are cycled through, and the pool is reshuffled each time it runs
 * out, so repeats are spread out. Every spawned avatar is parented to this object and looks at a
 * named avatar's gaze target, or at nothing if that avatar isn't found.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mibeza.Avatars;
using Mibeza.Utility;

namespace Mibeza
{
    public class CrowdSpawner : ScriptTarget
    {
        public static string SPAWN_COMMAND = "spawn";

        /// <summary>
        /// Pool of avatars from which to pick from to create the crowd.
        /// </summary>
        public List<LODAvatar> avatarsPool;

        /// <summary>
        /// All the seats available in the crowd.
        /// </summary>
        public List<AvatarSeat> seatsPool;

        /// <summary>
        /// Use to show a specific amount of avatars in the crowd.
        /// </summary>
        [SerializeField]
        [Tooltip("How many seats to occupy? Make sure it's less or equal the amount of seats available.")]
        private int seatsToFill;

        private bool crowdSpawned;

        private void Awake()
        {
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
        }

        public override void SetCommand(string command)
        {
            // Commands have the form "spawn:<name>", where the part after the colon names the
            // avatar the crowd looks at; for example, "spawn:Host" faces the crowd toward Host.
            string[] commandParsedInformation = command.Split(':', System.StringSplitOptions.None);
            if (commandParsedInformation[0].Equals("spawn"))
            {
                SpawnCrowd(commandParsedInformation[1]);
            }
        }

        void SpawnCrowd(string lookAt)
        {
            // Repeated spawn commands are ignored once a crowd exists.
            if (crowdSpawned) return;

            // Asking for more seats than exist logs an error and spawns nothing, rather than
            // filling some of the seats.
            if (seatsToFill > seatsPool.Count)
            {
                Debug.LogError("Not enough seats to spawn the crowd.");
                return;
            }

            ListUtils.Shuffle(avatarsPool);
            ListUtils.Shuffle(seatsPool);

            Avatars.Avatar avatarToLookAt = Singleton<AvatarManager>.Instance?.GetAvatar(lookAt);
            int avatarsPoolIndex = 0;

            for (int i = 0; i < seatsToFill; i++)
            {
                // Example with 3 avatars and 7 seats: indices run 0,1,2, reshuffle, 0,1,2,
                // reshuffle, 0.
                if (avatarsPoolIndex == avatarsPool.Count)
                {
                    ListUtils.Shuffle(avatarsPool);
                    avatarsPoolIndex = 0;
                }

                LODAvatar avatar = Instantiate(avatarsPool[avatarsPoolIndex], transform);
                avatar.PlaceInSeat(seatsPool[i]);
                if (avatarToLookAt != null) avatar.SetLookAt(avatarToLookAt.gazeTarget.transform);
                else avatar.SetLookAt(null);

                avatarsPoolIndex++;
            }

            crowdSpawned = true;
        }

        void GetAllSeats()
        {
            seatsPool = FindObjectsOfType<AvatarSeat>().ToList();
        }
    }
}
