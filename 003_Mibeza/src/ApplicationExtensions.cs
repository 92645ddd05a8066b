/*
 * Quit exits the app; StopUnitPlay fades out, unloads all avatars, then fades back in, if any
 * avatar is active.
 */
using UnityEngine;
using Mibeza.Avatars;
using Mibeza.Utility;

public static class ApplicationExtensions{
	public static void Quit(){
		Application.Quit();
	}

	public static void StopUnitPlay(){
		foreach (var avatar in AvatarManager.Instance.GetActiveAvatars()) {
			if (avatar != null && avatar.gameObject.activeSelf) {
				ScreenFade.Active.FadeOut(0.5f, onComplete: () => {
					AvatarManager.Instance.UnloadAll(true, () => {
						ScreenFade.Active.FadeIn(0.5f);
					});
				});
				// Stop at the first active avatar so the sequence starts once.
				break;
			}
		}
	}
}
