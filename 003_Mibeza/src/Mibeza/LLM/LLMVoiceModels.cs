/*
 * Serializable string holders for an answer split into parts. CAR has context, action and result,
 * and STAR adds situation and task. Any part is null until it is set.
 */
using System;
using UnityEngine;

namespace Mibeza.LLM
{
    [Serializable]
    public struct BreakdownCARData
    {
        public string context;
        public string action;
        public string result;
    }

    [Serializable]
    public struct BreakdownSTARData
    {
        public string situation;
        public string task;
        public string action;
        public string result;
    }
}
