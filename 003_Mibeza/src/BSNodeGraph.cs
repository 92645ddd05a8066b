using System;
using System.Collections.Generic;
using UnityEngine;
using XNode;
using Mibeza;

[CreateAssetMenu(fileName = "BSNodeGraph", menuName = "Mibeza/Node Graph")]
public class BSNodeGraph : NodeGraph
{
	/// <summary>
	/// Entry point and current node are runtime state only and are not saved with the asset.
	/// </summary>
	[NonSerialized]
	public StepNode entryPoint;
	[NonSerialized]
	public StepNode current;
	public string translationID;

	[Tooltip("E.g. AL for Active Listening")]
	public string initials;
	public bool allowToSkipGraph;

	/// <summary>
	/// With continueFromCurrent and a current node, playback resumes by leaving the current node
	/// through "exit" instead of entering it again.
	/// </summary>
	public void Play(bool continueFromCurrent = true)
	{
		var startNode = entryPoint;

		// Without an assigned entry point, the StartNode with an empty id is used.
		if (!entryPoint)
            startNode = FindEntryPoint();

        if (!continueFromCurrent || !current)
        {
            current = startNode;
            current.OnEnter();
        }
        else
        {
            current.OnExit("exit");
        }

        // This check runs after OnEnter, so a null start node has already thrown before it is
        // reached.
        if (current == null)
        {
            Debug.LogError("Playing without a current stepnode");
            return;
        }
	}

	public void PlayFrom(StepNode entryNode)
    {
        current = entryNode;
        current.OnEnter();
    }
    
    /// <summary>
    /// Finds the entry point for the given start node id
    /// </summary>
    /// <param name="startNodeID">The start node ID to find the exit node from</param>
    /// <param name="recurse">If false, only searches the current graph. Setting this to true will search subgraphs as well</param>
    /// <returns></returns>
    public StepNode FindEntryPoint(string startNodeID = "", bool recurse = false) {
		// The recursive search looks through subgraphs depth-first in node order and returns the
		// first match.
		if (recurse)
        {
	        return FindEntryPointRecursive(this, startNodeID);
        }
        
        StepNode entryPoint = null;
        foreach (var node in nodes) {
			var startNode = node as StartNode;
			// Only a StartNode whose id equals startNodeID counts; the default empty id matches a
			// start node with an empty id.
			if (startNode == null || startNode.id != startNodeID) continue;
			entryPoint = startNode.ExitNode;
			break;
		}

		return entryPoint;
    }

    /// <summary>
    /// Returns nodes matching the provided type. If subgraphs contain the node type as well
    /// they will be searched through
    /// </summary>
    /// <typeparam name="T">Node type</typeparam>
    /// <returns></returns>
    public List<T> GetNodesOfType<T>() where T : Node
    {
	    List<T> matchedNodes = new List<T>();
        foreach(Node node in nodes)
        {
            // Subgraph nodes are replaced by the matching nodes inside them and are never added
            // themselves.
            var sg = node as SubGraphNode;
            if (sg)
            {
                if (sg.subGraph == null) continue;
                matchedNodes.AddRange(sg.subGraph?.GetNodesOfType<T>());
                continue;
            }
            var typedNode = node as T;
            if (typedNode != null)
            {
                matchedNodes.Add(typedNode);
            }
            
        }

        return matchedNodes;
    }
    
    StepNode FindEntryPointRecursive(BSNodeGraph graph, string startNodeID = "")
    {
	    StepNode entryPoint = null;
        
        foreach (var node in graph.nodes)
        {
	        var sg = node as SubGraphNode;
	        // A subgraph match wins over start nodes that come later in this graph.
	        if (sg && sg.subGraph != null)
	        {
		        entryPoint = FindEntryPointRecursive(sg.subGraph, startNodeID);
		        if (entryPoint != null)
		        {
			        return entryPoint;
		        }
	        }
	        
	        var startNode = node as StartNode;
	        if (startNode == null || startNode.id != startNodeID) continue;
	        return startNode.ExitNode;
        }
        
        return null;
    }

	public void Continue()
    {
        // Moves past the current node through "exit"; a null current node throws.
        current.OnExit("exit");
    }
}
