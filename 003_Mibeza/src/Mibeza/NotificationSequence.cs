/*
 * Plays a timed notification, either as a timeline for its duration or as a popup held for maxTime
 * seconds, with soft pause disabled while it runs. If interruptableByUser is set, either form can
 * be cut short by a trigger press. Run-once tracking uses the static ran list, keyed by GameObject
 * name and shared by all instances.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using Mibeza.UI;
using Mibeza.Utility;

namespace Mibeza
{
	public class NotificationSequence : Sequence
	{
		/// <summary>
		/// Holds GameObject names, so objects with the same name share one run-once record, and the
		/// list is never cleared here.
		/// </summary>
		public static List<string> ran = new List<string>();

		public PlayableDirector timeline;

		public PopupUI popup;

		public float maxTime;

		public bool interruptableByUser;

		public bool mobileOnly;

		public bool runOnceOnly;

		public override bool ShouldSkip()
		{
			// When mobileOnly is set, this sequence is always skipped.
			if (mobileOnly)
			{
				return true;
			}
			if (runOnceOnly)
			{
				return CheckRan();
			}
			return false;
		}

		private bool CheckRan()
		{
			return ran.Contains(base.gameObject.name);
		}

		private void MarkRan()
		{
			ran.Add(base.gameObject.name);
		}

		protected override IEnumerator TimelineCR()
		{
			// Waits one frame before marking the run and starting playback.
			yield return null;
			if (runOnceOnly)
			{
				MarkRan();
			}
			AppSettings.SoftPauseAllowed = false;
		 	if (timeline != null)
			{
				timeline.Play();
				// Time is counted by adding deltaTime. For example, a 5-second timeline holds for
				// about 5 seconds, unless an interruptible notification gets a trigger press
				// first.
				for (float t = 0f; t < timeline.duration && !(interruptableByUser && BSInput.Current.GetDown(ButtonType.Trigger)); t += Time.deltaTime)
				{
					yield return null;
				}
			}
			else
			{
				yield return popup.ShowCR();
				for (float t2 = 0f; t2 < maxTime && !(interruptableByUser && BSInput.Current.GetDown(ButtonType.Trigger)); t2 += Time.deltaTime)
				{
					yield return null;
				}
				yield return popup.HideCR();
			}
			// Soft pause is allowed again only after either branch has finished.
			AppSettings.SoftPauseAllowed = true;
		}
	}
}
