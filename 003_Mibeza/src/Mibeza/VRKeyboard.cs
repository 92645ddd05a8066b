/*
 * Drives an in-world keyboard popup that edits one TMP input field at a time, and does nothing
 * when the VR feature is off.
 */
using Mibeza.UI;
using Mibeza.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using VRKB;

namespace Mibeza
{
	public class VRKeyboard : MonoBehaviour
	{
		[SerializeField]
		private PopupUI popup;
		[SerializeField]
		private KeyboardBehaviour keyboardBehaviour;

		private TMP_InputField activeInputField;
		private bool open;

		public bool IsOpen => open;

		public void Open(TMP_InputField field)
		{
			if (!AppSettings.Features.VR)
				return;

			open = true;
			// UI presses stay locked until the popup has finished showing; only then is the
			// keyboard seeded with the field's current text.
			UIInput.lockUIPresses = true;

			activeInputField = field;
			popup.Show(() =>
			{
				UIInput.lockUIPresses = false;
				keyboardBehaviour.Text = activeInputField.text;
			});

			keyboardBehaviour.SetCharacterValidationType(activeInputField.characterValidation);
		}

		public void Close()
		{
			// The open flag and the active field are cleared only after the hide completes, so
			// IsOpen stays true during the fade.
			popup.Hide(() =>
			{
				open = false;
				keyboardBehaviour.Text = "";
				activeInputField = null;
			});
		}

		public void Awake()
		{
			// Confirm writes the final text into the field and closes the popup.
			keyboardBehaviour.OnConfirm.AddListener((s) =>
			{
				activeInputField.text = s;
				Close();
			});

			// Each key press copies the keyboard's text into the field as it is typed.
			keyboardBehaviour.OnKeyPress.AddListener((key, collider, colliderMatch) =>
			{
				activeInputField.text = keyboardBehaviour.Text;
			});

			keyboardBehaviour.OnCancel.AddListener((s) =>
			{
				Close();
			});
		}
	}
}
