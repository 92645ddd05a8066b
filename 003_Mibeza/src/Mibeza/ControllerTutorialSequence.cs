/*
 * Runs a controller tutorial dialog in VR only. Before the dialog runs, it activates just the
 * instruction object whose controller type matches the current input controller and hides the
 * others.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mibeza.Utility;

namespace Mibeza
{
	public class ControllerTutorialSequence : Sequence
	{
		[System.Serializable]
		public struct InstructionControlsClass
		{
			public ControllerType controllerType;
			public GameObject controllerObject;
		}

		public List<InstructionControlsClass> instructionControl = new List<InstructionControlsClass>();

		[SerializeField]
		private UI.DialogUI dialogUI;

		/// <summary>
		/// Button hook that passes index 0 to the dialog's ButtonClicked.
		/// </summary>
		public void Press_ContinueButton()
		{
			dialogUI.ButtonClicked(0);
		}

		public override bool ShouldSkip()
		{
			return !AppSettings.Features.VR;
		}

		protected override IEnumerator TimelineCR()
		{
			ChangeControllerDetails();

			yield return dialogUI.RunCR();
		}

		private void ChangeControllerDetails()
		{
			if (!AppSettings.Features.VR)
			{
				return;
			}

			foreach (InstructionControlsClass instructionControls in instructionControl)
			{
				ControllerType controllerType = BSInput.Current.GetControllerType();
				if (instructionControls.controllerType == controllerType)
				{
					instructionControls.controllerObject.SetActive(true);
				}
				else
				{
					instructionControls.controllerObject.SetActive(false);
				}
			}
		}
	}
}
