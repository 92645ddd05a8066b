/*
 * Activity handler that validates its data in Initialise and marks the activity Failed if the data
 * is invalid. In Run it passes the data to an EvaluationDialog, shows the dialog and polls until
 * it is hidden, then sets the state to Done.
 */
using System;
using System.Threading.Tasks;
using Mibeza.Activities;
using UnityEngine;

namespace Mibeza
{
    public class EvaluationHandler : ActivityHandler
    {
        [SerializeField] private EvaluationDialog questionnaireDialogUI;

        public override void Initialise()
        {
            if (!data.IsValid())
            {
                SetState(ActivityState.Failed);
                Debug.LogError("Data not set for prefab handler.");
                return;
            }

            SetState(ActivityState.Initialised);
        }

        public override async void Run()
        {
            base.Run();
            
            questionnaireDialogUI.SetData(data);
            questionnaireDialogUI.Show();

            // Run is async void, so it returns to its caller at the first await, and completion is
            // only signalled through SetState.
            while (questionnaireDialogUI.Visible)
                await Task.Delay(1);

            SetState(ActivityState.Done);
        }

        public override void SetData(ActivityData data)
        {
            this.data = data;
        }
    }
}
