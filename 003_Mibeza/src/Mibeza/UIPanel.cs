/*
 * Base panel that fades its CanvasGroup in or out over 0.2 seconds and runs an optional callback
 * when the fade ends.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace Mibeza
{
	public class UIPanel : MonoBehaviour, IHideable
	{
		public bool Visible => gameObject.activeSelf;

		public virtual void Show(Action onComplete = null)
		{
			CanvasGroup group = GetComponent<CanvasGroup>();
			gameObject.SetActive(true);

			group.DOFade(1, 0.2f).From( 0 ).OnComplete(() =>
			{
				onComplete?.Invoke();
			});
		}

		public virtual void Hide(Action onComplete = null)
		{
			CanvasGroup group = GetComponent<CanvasGroup>();
			group.DOFade(0, 0.2f).From( 1 ).OnComplete(() =>
			{
				// Deactivation waits for the fade to finish, so the panel stays visible while it
				// fades.
				gameObject.SetActive(false);
				onComplete?.Invoke();
			});
		}
	}
}
