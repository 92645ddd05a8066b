using UnityEngine;
using XNode;

namespace Mibeza
{
  /// <summary>
  /// Base graph step: enter, exit, and skip ports, and one owned sequence GameObject that is
  /// destroyed whenever the step leaves.
  /// </summary>
  [Node.NodeWidth(320)]
  [CreateNodeMenu(null)]
  public class StepNode : BSNode, IStepManager
  {
    [Input]
    public Empty enter;
    [Output]
    public Empty exit;
    [Output]
    public Empty skip;

    protected Sequence sequence;
    protected GameObject sequenceGO;

    [HideInInspector] public string inputPortName;

    /// <summary>
    /// Instantiates a gameobject prefab containing a Sequence component.
    /// Adds itself to the sequence, and also returns the specific concrete sequence class type if found.
    /// </summary>
    public virtual T InstantiateSequenceFromBank<T>(string prefabName) where T : class
    {
      GameObject prefabObj = Sequencer.sequenceBank.GetSequencePrefabViaID(prefabName);

      return InstantiatePrefabObj<T>(prefabObj);
    }


    public virtual T InstantiatePrefabObj<T>(GameObject prefabObj = null)
    {
      // A null prefab from the bank is passed straight to Instantiate, which throws.
      sequenceGO = Instantiate<GameObject>(prefabObj, Sequencer.transform);
      sequence = sequenceGO.GetComponent<Sequence>();
      if (sequence == null) {
        UnityEngine.Debug.LogError("The sequence prefab could not be created - does it have a Sequence component on it?");
        return default;
      }
      // The sequence is given its owning node so it can call back to exit or skip.
      sequence.nodeOwner = this;
      return sequenceGO.GetComponent<T>();
    }

    /// <summary>
    /// Expects object to have a convention of MyScriptName.cs and  MyScriptName.prefab
    /// Uses Unity Resources to load files from Resources/Steps/[prefabName].prefab
    /// assets can exist in any subfolder of Resources folder, and are loaded
    /// when used. Referenced from XNode
    /// </summary>
    [System.Obsolete("Use LoadPrefab instead - see conversation sequence")]
    public virtual T InstantiatePrefab<T>(string prefabName)
    {
      var prefab = Resources.Load("Steps/" + prefabName) as GameObject;
      
      return InstantiatePrefabObj<T>(prefab);
    }

    /// <summary>
    ///  Genericised create function.
    ///  Kinda messy as has to return the component first, cast to base Sequence, CAN FAIL, then continue
    /// </summary>
    public virtual T InstantiateSequence<T>() where T : class
    {
      // Builds a bare GameObject with a new component of T; it is stored in sequenceGO, so
      // leaving the step destroys it.
      sequenceGO = new GameObject();
      T component = sequenceGO.AddComponent(typeof(T)) as T;
      sequence = component as Sequence;
      if (sequence == null) {
        UnityEngine.Debug.LogError("The sequence could not be created because generic does not derive from Sequence");
        return default(T);
      }
      sequence.nodeOwner = this;
      return component;
    }


    #region Exit and skip functionality

    /// <summary>
    /// Sends signals into XNode graph to say we're exiting
    /// </summary>
    public virtual void OnExit(string preferredExitPort = "exit")
    {
      NodePort port = GetOutputPort(preferredExitPort);

      ExitViaPort(port);
    }

    public virtual void OnBack()
    {
      NodePort port = GetInputPort("enter");

      ExitViaPort(port);
    }

    /// <summary>
    /// Looks for a skip xNode attribute otherwise skips to exit
    /// </summary>
    public virtual void OnSkip()
    {

      // Uses the skip port only when it is connected, and falls back to exit otherwise.
      NodePort port = GetOutputPort("skip");

      if (port != null && port.IsConnected) {
        ExitViaPort(port);
        return;
      }
      port = GetOutputPort("exit");

      ExitViaPort(port);
    }

    public virtual void OnOtherSkip(string skipPort){
      NodePort port = GetOutputPort(skipPort);

      if (port != null && port.IsConnected) {
        ExitViaPort(port);
        return;
      }
      port = GetOutputPort("exit");

      ExitViaPort(port);
    }
    #endregion
    
    
    

    /// <summary>
    /// Every leave path comes here: it destroys the staged sequence, then enters the connected
    /// StepNode or EndNode. Anything else connected is ignored.
    /// </summary>
    private void ExitViaPort(NodePort port)
    {
      // Destroy step prefab if there is one.
      if (sequenceGO != null)
      {
        Destroy(sequenceGO);
      }
      sequence = null;

      var g = (graph as BSNodeGraph);
      // A mismatch is only logged, and the exit still goes ahead.
      if (g.current != this)
      {
        Debug.LogWarning("Attempting to exit node: " + g.current.name + " but expected to be in this: " + name);
      }
      // An unconnected port logs an error and returns after the sequence has already been
      // destroyed, so the step ends with nothing shown.
      if (!port.IsConnected)
      {
        UnityEngine.Debug.LogError("Node " + g.current.name + " in graph " + g.name + " port " + port.fieldName + " isn't connected.");
        return;
      }

      StepNode node = port.Connection.node as StepNode;
      if (node)
      {
        // Set before OnEnter, so the next node can tell which input it was entered through.
        node.inputPortName = port.Connection.fieldName;
        node.OnEnter();
      }
      else
      {
        EndNode endNode = port.Connection.node as EndNode;
        if (endNode)
        {
          endNode.OnEnter();
        }
      }

    }


    public virtual void SendInterrupt()
    {
      sequence?.GetComponent<Sequence>()?.RequestSkip();
    }

    public virtual bool CanInterrupt()
    {
      if(!sequence)
        return false;
      return sequence.GetComponent<Sequence>().AllowUserSkip();
    }

    #region lifecycle
    /// <summary>
    /// Marks this node as the graph's current node, which ExitViaPort later checks.
    /// </summary>
    public virtual void OnEnter()
    {
        (graph as BSNodeGraph).current = this;
      BSLogger.Log("User entered node "+name, BSLogger.LogClassification.Step);
        
    }
    #endregion
  }
}
