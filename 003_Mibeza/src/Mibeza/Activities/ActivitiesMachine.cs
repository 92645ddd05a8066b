/*
 * Plays a list of activity prefabs one after another, each paired by index with an ActivityData.
 * After InitialiseMachine fills the lists, StartMachine launches RunMachineSequential as an
 * unawaited task. For each entry it instantiates the prefab, hands the data to its
 * ActivityHandler, initialises and runs it, then polls the handler's state every 100 ms until it
 * leaves Running. Only one instance is kept at a time, because each new instantiation destroys the
 * previous one. StopMachine and Dispose destroy the current instance and cancel the shared token
 * source to end the loop.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Mibeza.Activities
{
    [System.Serializable]
    public class ActivitiesMachine : System.IDisposable
    {
        /// <summary>
        /// Set true when a run begins, and reset by StopMachine, by a completed run, or by the
        /// fault continuation in StartMachine.
        /// </summary>
        private bool machineRunning = false;
        public bool MachineRunning
        {
            get { return machineRunning; }
        }
        /// <summary>
        /// Parallel lists: datas[i] goes to the instance of prefabs[i], so datas needs at least as
        /// many entries as prefabs.
        /// </summary>
        private List<GameObject> prefabs = new List<GameObject>();
        private List<ActivityData> datas = new List<ActivityData>();

        private GameObject instantiatedPrefab;
        private ActivityHandler instantiatedHandler;
        private Transform overrideParent; 
        private CancellationTokenSource cancellationTokenSource;
        
        private const string PARENT_TAG = "Prefabs";
        
        public void InitialiseMachine(List<GameObject> prefabs, List<ActivityData> datas, Transform overrideParent = null)
        {
            // Keeps the caller's lists by reference, so changes made to them before StartMachine
            // are seen by the run.
            this.prefabs = prefabs;
            this.datas = datas;
            this.overrideParent = overrideParent;
        }
        public void InitialiseMachine(GameObject prefabs, ActivityData datas, Transform overrideParent = null)
        {
            // Wraps a single prefab and its data in fresh one-element lists, giving a one-step
            // sequence.
            this.prefabs = new List<GameObject>();
            this.datas = new List<ActivityData>();
            this.prefabs.Add(prefabs);
            this.datas.Add(datas);
            this.overrideParent = overrideParent;
        }
        public void StartMachine()
        {
            this.cancellationTokenSource = new CancellationTokenSource();
            // The continuation runs only on a fault, such as an index past the end of datas, and
            // logs it. Cancellation inside Task.Delay ends the task as canceled rather than
            // faulted, so it is not logged.
            RunMachineSequential(this.cancellationTokenSource.Token).ContinueWith(t =>
            {
                machineRunning = false;
                Debug.LogException(t.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }
        public void StopMachine()
        {
            DestroyInstantiatedPrefab();
            // The token source is only created by StartMachine, so it may not exist yet.
            this.cancellationTokenSource?.Cancel();
            machineRunning = false;
        }
        private async Task<bool> RunMachineSequential(CancellationToken cancellationToken)
        {
            machineRunning = true;
            
            for(int i = 0; i < prefabs.Count; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                    return false;
                
                if (InstantiatePrefab(this.prefabs[i], this.datas[i]))
                {
                    // Initialise may set the state to Failed; such an activity is not run.
                    instantiatedHandler.Initialise();
                    if (instantiatedHandler.activityState != ActivityHandler.ActivityState.Failed)
                        instantiatedHandler.Run();
                    // The base handler leaves Running when its GameObject is destroyed (OnDestroy
                    // sets Done) or when other code sets a new state. Either one ends this step.
                    while (instantiatedHandler.activityState == ActivityHandler.ActivityState.Running)
                    {
                        if (cancellationToken.IsCancellationRequested)
                            return false;
                        await Task.Delay(100, cancellationToken); // Wait and check another if tha activity handler
                    }
                }
                else
                {
                    return false;
                }
            }

            machineRunning = false;
            DestroyInstantiatedPrefab();
            return true;
        }
        public bool InstantiatePrefab(GameObject prefab, ActivityData data)
        {
            DestroyInstantiatedPrefab();
            // Without an override parent, the scene must contain a GameObject tagged "Prefabs".
            // Otherwise the lookup returns null and reading its transform throws.
            Transform parentTransform = overrideParent != null ? overrideParent : GameObject.FindGameObjectWithTag(PARENT_TAG).transform; 
            instantiatedPrefab = GameObject.Instantiate(prefab, parentTransform);
            instantiatedHandler = instantiatedPrefab.GetComponent<ActivityHandler>();
            if (instantiatedHandler == null)
                return false;
            instantiatedHandler.SetData(data);
            instantiatedHandler.SetState(ActivityHandler.ActivityState.Instantiated);
            return instantiatedHandler != null;
        }
        public void DestroyInstantiatedPrefab()
        {
            if (instantiatedPrefab != null)
            {
                GameObject.Destroy(instantiatedPrefab);
                instantiatedPrefab = null;    
            }
        }
        public void Dispose()
        {
            StopMachine();
        }
    }
}
