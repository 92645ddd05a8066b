/*
 * Accumulates wall-clock usage time against a one-hour limit and resets the total a week after
 * usage begins. LoadTimers restores the total and the reset time from persistent settings.
 * UpdateTimers, called repeatedly, checks for a reset and adds the time since its previous call
 * while StartTimer is in effect and the caller is not paused, saving at most every 10 seconds.
 * StopTimer saves at once.
 */
using System;
using UnityEngine;
using CommandTerminal;

namespace Mibeza
{
    /// <summary>
    /// Centralised registry for how long the user has been using the application.
    /// </summary>
    public class UsageRegistry
    {
        public DateTime NextResetTime { get; private set; }
        public TimeSpan UsageTimer { get; private set; }
        public TimeSpan UsageLimit { get; } = new TimeSpan(1, 0, 0); //1hr
        private readonly TimeSpan resetPeriod = new TimeSpan(7, 0, 0, 0); //1 week

        private DateTime lastUpdateTime;
        private DateTime lastSaveTime;
        private bool timing;

        public void StartTimer()
        {
            timing = true;
        }

        public void StopTimer()
        {
            timing = false;
            SaveTimers();
        }

        public void TimerResetCheck()
        {
            if (UsageTimer > TimeSpan.Zero)
            {
                if (System.DateTime.Now > NextResetTime)
                {
                    UsageTimer = TimeSpan.Zero;
                    // After a reset the total is zero, so the check below sets the next reset a
                    // week from now.
                    NextResetTime += resetPeriod;
                }
            }

            if (UsageTimer == TimeSpan.Zero)
            {
                // While nothing has been used, each check pushes the reset a week ahead, so the
                // week starts from the first counted use.
                NextResetTime = System.DateTime.Now + resetPeriod;
            }
        }

        public void LoadTimers()
        {
            UsageTimer = AppSettings.Persistent.UsageTimer;
            NextResetTime = AppSettings.Persistent.NextResetTime;
        }

        public void SaveTimers()
        {
            lastSaveTime = DateTime.Now;
            AppSettings.Persistent.UsageTimer = UsageTimer;
            AppSettings.Persistent.NextResetTime = NextResetTime;
            AppSettings.Save();
        }

        public void UpdateTimers(bool paused)
        {
            TimerResetCheck();

            DateTime time = DateTime.Now;
            if (time < lastUpdateTime)
            {
                Debug.LogError("The system clock has been fiddled with!");
            }
            if (timing && !paused)
            {
                TimeSpan timePassed = time - lastUpdateTime;
                UsageTimer += timePassed;
                if (time > lastSaveTime.AddSeconds(10))
                {
                    SaveTimers();
                }
            }

            // Advanced on every call, even when not timing or paused, so time outside timing is
            // never added later.
            lastUpdateTime = time;
        }
    }
}
