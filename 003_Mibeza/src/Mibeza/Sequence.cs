using System.Collections;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Base of every step's staged content. A StepNode instantiates it and sets nodeOwner; on Start
    /// it either leaves at once through the skip route (ShouldSkip) or runs TimelineCR then
    /// PostTimelineCR as one coroutine, from the next frame (after a subclass's Start has set its
    /// fields), and leaves through the owner's "exit" port. The timeline may
    /// instead leave by calling nodeOwner.OnExit with a port of its own; the step is then not left
    /// again.
    /// </summary>
    public class Sequence : MonoBehaviour
    {
        [HideInInspector] public IStepManager nodeOwner;

        private Coroutine timeline;
        private bool leaving;

        public virtual void Start()
        {
            // A skip requested before the first frame has already left.
            if (leaving)
                return;
            if (ShouldSkip())
            {
                Leave(true);
                return;
            }
            timeline = StartCoroutine(RunCR());
        }

        private IEnumerator RunCR()
        {
            // Started inside Start: the timeline waits for the frame after it, so that what a
            // subclass sets after base.Start() is there when the timeline runs.
            yield return null;
            // Nested (not a second coroutine), so stopping the run on a skip also stops the timeline.
            yield return TimelineCR();
            yield return PostTimelineCR();
            // A timeline that left through its own port is not left a second time: its step
            // destroyed this sequence, which stops this coroutine at the end of the frame (also
            // when that port led back into the same step, or into an EndNode).
            yield return null;
            if (StillOwned())
                Leave(false);
        }

        /// <summary>
        /// The sequence's content; when it ends, PostTimelineCR runs and the step exits.
        /// </summary>
        protected virtual IEnumerator TimelineCR()
        {
            yield break;
        }

        /// <summary>
        /// Clean-up run after the timeline, also when the user skips.
        /// </summary>
        protected virtual IEnumerator PostTimelineCR()
        {
            yield break;
        }

        /// <summary>
        /// Asked once on Start: true leaves through the skip route without running the timeline.
        /// </summary>
        public virtual bool ShouldSkip()
        {
            return false;
        }

        /// <summary>
        /// Whether a skip may be requested (from the pause menu, a skip button or a command).
        /// </summary>
        public virtual bool AllowUserSkip()
        {
            return true;
        }

        /// <summary>
        /// Lets a sequence take a skip itself (e.g. interrupting the current part); true means it was
        /// handled and the step stays.
        /// </summary>
        protected virtual bool HandleUserSkip()
        {
            return false;
        }

        /// <summary>
        /// Skips the step when allowed: unless HandleUserSkip takes it, the timeline stops,
        /// PostTimelineCR runs and the step leaves through the owner's skip route.
        /// </summary>
        public void RequestSkip()
        {
            if (leaving || !AllowUserSkip() || HandleUserSkip())
                return;
            if (timeline != null)
                StopCoroutine(timeline);
            leaving = true;
            StartCoroutine(SkipCR());
        }

        private IEnumerator SkipCR()
        {
            yield return PostTimelineCR();
            if (StillOwned())
                Leave(true);
        }

        /// <summary>
        /// Leaves the step back through its input, to the step before it.
        /// </summary>
        protected void Back()
        {
            nodeOwner?.OnBack();
        }

        private void Leave(bool skip)
        {
            leaving = true;
            if (nodeOwner == null)
                return;
            if (skip)
                nodeOwner.OnSkip();
            else
                nodeOwner.OnExit();
        }

        /// <summary>
        /// False once this sequence is destroyed or its step node is no longer the graph's current
        /// node (it left through another port).
        /// </summary>
        private bool StillOwned()
        {
            if (this == null)
                return false;
            StepNode node = nodeOwner as StepNode;
            BSNodeGraph graph = node != null ? node.graph as BSNodeGraph : null;
            return graph == null || graph.current == node;
        }
    }
}
