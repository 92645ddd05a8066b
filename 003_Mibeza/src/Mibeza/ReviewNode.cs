/*
 * Keeps one dynamic output port per survey question string. On entry it spawns the "Review"
 * sequence and hands it the survey and the question ports already left through. Each exit through
 * a port other than "exit" is recorded once, so the sequence can see which exercises were visited
 * when the graph returns here.
 */
using XNode;
using System;
using System.Collections.Generic;

namespace Mibeza
{
    [CreateNodeMenu("Analysis/Review")]
    public class ReviewNode : StepNode
    {
        /// <summary>
        /// NonSerialized, so the list exists only in memory and starts empty after each load.
        /// OnEnter passes this same list instance to the sequence.
        /// </summary>
        [NonSerialized] private List<string> visitedPorts = new();
        public Survey survey;
        private const string SEQUENCE_NAME = "Review";

        protected override void Init()
        {
            RefreshPorts();
        }

        /// <summary>
        /// Syncs ports in two passes: first it removes ports whose name matches no question, then
        /// it adds an Empty override output for each question that lacks a port. For example,
        /// questions {a,c} with ports {a,b} removes b and adds c.
        /// </summary>
        public void RefreshPorts()
        {
            if (survey != null)
            {
                List<NodePort> toBeDeleted = new();
                foreach (var port in DynamicOutputs) {
                    var found = false;

                    for (int i = 0; i < survey.questions.Length; i++)
                    {
                        if (port.fieldName == survey.questions[i]) {
                            found = true;
                        }
                    }

                    if (!found)
                    {
                        toBeDeleted.Add(port);
                    }
                }

                for (int i = 0; i < toBeDeleted.Count; i++)
                {
                    RemoveDynamicPort(toBeDeleted[i]);

                }

                for (int i = 0; i < survey.questions.Length; i++)
                {
                    bool found = false;
                    foreach (var port in DynamicOutputs) {
                        if (port.fieldName == survey.questions[i]) { found = true; }
                    }

                    if (!found)
                    {
                        AddDynamicOutput(typeof(Empty), ConnectionType.Override, TypeConstraint.None, survey.questions[i]);
                    }
                    
                }
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            
            ReviewSequence reviewSequence = InstantiateSequenceFromBank<ReviewSequence>(SEQUENCE_NAME);

            reviewSequence.SelfAssessmentSurvey = survey;
            reviewSequence.PreviousExercises = visitedPorts;
        }

        public override void OnExit(string preferredExitPort = "exit")
        {
            if (preferredExitPort != "exit" && !visitedPorts.Contains(preferredExitPort))
            {
                visitedPorts.Add(preferredExitPort);
            }
            base.OnExit(preferredExitPort);
        }
    }
}
