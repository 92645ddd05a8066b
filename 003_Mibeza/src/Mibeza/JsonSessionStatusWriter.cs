/*
 * Keeps one session status record and writes it as JSON to session_status.json in the
 * application's persistent data folder after each change. StartSession must run first, because
 * UpdateSession and CompleteSession do nothing until the record exists. Each write replaces the
 * whole file with the current record.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using UnityEngine;

namespace Mibeza
{
    public class JsonSessionStatusWriter
    {
        [Serializable]
        public class SessionStatus
        {
            public DateTime lastChanged;
            public string moduleID = null;
            public bool complete = false;
            public float percentage = 0f;
            public float playTime = 0f;
        }
        /// <summary>
        /// Null until StartSession runs; UpdateSession checks it and skips both the update and the
        /// write while it is null.
        /// </summary>
        private SessionStatus sessionStatus;

        public void Init()
        {

        }

        public void StartSession(string moduleID)
        {
            sessionStatus = new SessionStatus
            {
                lastChanged = DateTime.Now,
                moduleID = moduleID,
                complete = false,
                percentage = 0,
                playTime = 0
            };

            WriteJSON();
        }

        public void UpdateSession(string moduleID, float completionPercentage, float playTime)
        {
            if (sessionStatus != null)
            {
                sessionStatus.lastChanged = DateTime.Now;
                sessionStatus.moduleID = moduleID;
                sessionStatus.percentage = completionPercentage;
                sessionStatus.playTime = playTime;
                // Only an exact value of 100 marks completion, so 99.9 leaves complete false;
                // CompleteSession passes 100 to set it.
                sessionStatus.complete = (completionPercentage == 100);

                WriteJSON();
            }
        }

        public void CompleteSession(string moduleID, float playTime)
        {
            UpdateSession(moduleID, 100, playTime);
        }

        private void WriteJSON()
        {
            string filename = Application.persistentDataPath + "/" + "session_status.json";
            string json = JsonConvert.SerializeObject(sessionStatus);

            // WriteAllText replaces any earlier file, so the file always holds just the latest
            // snapshot.
            File.WriteAllText(filename, json);
        }
    }
}
