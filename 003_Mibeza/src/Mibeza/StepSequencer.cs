/*
 * Scene singleton that runs node graphs as a stack. The top graph is the one playing: a push
 * starts a subgraph, and a pop resumes the graph beneath with Play(true). Awake registers this
 * object as BSNode.Sequencer, and each stack change fires OnGraphCountChange. Start adds terminal
 * commands that scale this transform to zero or to one.
 */
using System.Collections.Generic;
using Mibeza.Utility;
using CommandTerminal;
using UnityEngine;

namespace Mibeza
{
    public class StepSequencer : Singleton<StepSequencer>
    {
        /// <summary>
        /// Stack.Peek throws on an empty stack, so both properties need at least one pushed graph.
        /// </summary>
        public StepNode CurrentStep => graphStack.Peek()?.current;
        public BSNodeGraph currentGraph => graphStack.Peek();
        public System.Action OnGraphCountChange;
        public SequenceBank sequenceBank = null;

        private Stack<BSNodeGraph> graphStack = new Stack<BSNodeGraph>();

        private void Awake()
        {
            BSNode.Sequencer = this;
        }

        private void Start()
        {
            Terminal.Shell.AddCommand("HIDEUI", HideUI, 0, 0, "Hide the UI for screenshots");
            Terminal.Shell.AddCommand("SHOWUI", ShowUI, 0, 0, "Show the UI");
        }

        public bool InsideContent()
        {
            // More than one graph on the stack means a subgraph is running; quick launch always
            // counts as inside content.
            return ApplicationLauncher.Instance.QuickLaunch || (graphStack.Count > 1);
        }

        public void PushStackAndPlay(BSNodeGraph graph, StepNode startNode = null)
        {
            graphStack.Push(graph);

            // With no start node the graph plays from its start via Play(false); otherwise it
            // plays from that node.
            if (!startNode)
                graph.Play(false);
            else
                graph.PlayFrom(startNode);

            OnGraphCountChange?.Invoke();
        }

        public void PopStackAndPlay(BSNodeGraph graph = null)
        {
            graphStack.Pop();

            if (graph)
                graph.Play(true);
            else
                graphStack.Peek().Play(true);

            OnGraphCountChange?.Invoke();
        }

        /// <summary>
        /// Pops down to the bottom graph, then either plays a new graph on top of it or resumes the
        /// bottom one. When a graph is given, OnGraphCountChange fires twice, once inside
        /// PushStackAndPlay.
        /// </summary>
        public void PopToTopOfStackAndPlay(BSNodeGraph graph = null, StepNode entryNode = null)
        {
            while (graphStack.Count > 1)
                graphStack.Pop();

            if (graph)
                PushStackAndPlay(graph, entryNode);
            else
                graphStack.Peek().Play(true);

            OnGraphCountChange?.Invoke();
        }

        public void ClearStackAndPlay(BSNodeGraph graph = null, string startNodeID = "")
        {
            BSLogger.Log("Starting to play the graph " + graph?.name, BSLogger.LogClassification.Step);
            graphStack.Clear();
            // After Clear, the given graph is the only entry and becomes the bottom graph for
            // later pops.
            PushStackAndPlay(graph, graph.FindEntryPoint(startNodeID));
        }

        public void AbortCurrentSequence()
        {
            Scenegraph.DestroyImmediateChildren(transform);
        }

        public void ReloadCurrentSequence()
        {
            // Child objects are destroyed first, then the top graph is popped and pushed again
            // from its current node, which restarts that step.
            Scenegraph.DestroyImmediateChildren(transform);
            var graph = graphStack.Peek();
            graphStack.Pop();
            
            PushStackAndPlay(graph, graph.current);
        }

        public void HideUI(CommandArg[] args)
        {
            transform.localScale = Vector3.zero;
        }
        
        public void ShowUI(CommandArg[] args) => transform.localScale = Vector3.one;
    }
}
