/*
 * Exposes an avatar's eyelids as a named script target: the command "close" closes the eyes
 * through Face, "open" opens them, and any other command is ignored. The eyes also reopen whenever
 * the sibling Avatar raises onReset; the handler is subscribed in OnEnable and removed in
 * OnDestroy.
 */
using UnityEngine;
namespace Mibeza.Avatars {
	public class AvatarCloseEyesBehaviour: ScriptTarget {
		public Face face;
		public EyesAndHead eyesAndHead;
		public static readonly string eyesClose = "close";
		public static readonly string eyesOpen = "open";

		void OpenEyes() {
			face.OpenEyes();
		}

		public override void SetCommand(string command) {
			if (command == eyesClose) {
				face.CloseEyes();
			}
			if (command == eyesOpen) {
				face.OpenEyes();
			}
		}

		public override string GetName() {
			return gameObject.name + "Eyes";
		}

		public override void OnEnable() {
			base.OnEnable();
			GetComponent<Avatar>().onReset += OpenEyes;
		}

		public override void OnDestroy() {
			base.OnDestroy();
			GetComponent<Avatar>().onReset -= OpenEyes;
		}
	}
}
