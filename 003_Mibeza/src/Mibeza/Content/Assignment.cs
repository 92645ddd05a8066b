/*
 * Plain data record for an assignment: identifiers, total duration, its ordered units, a title
 * dictionary, an order-enforcement flag and a visibility string.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mibeza.Content
{
    public class Assignment
    {
        public string id;
        public string @class;
        public string courseId;
        public int totalDuration;
        public Unit[] units;
        public Dictionary<string, string> title;
        public bool enforceOrder = true;
        public string visibility;

        /// <summary>
        /// The parameterless constructor leaves enforceOrder at its field default of true, unlike
        /// Course, whose default is false.
        /// </summary>
        public Assignment() { }

        public Assignment(string id, string @class, string courseId, int totalDuration, Unit[] units, Dictionary<string, string> title, bool enforceOrder, string visibility)
        {
            this.id = id;
            this.@class = @class;
            this.courseId = courseId;
            this.totalDuration = totalDuration;
            this.units = units;
            this.title = title;
            this.enforceOrder = enforceOrder;
            this.visibility = visibility;
        }
    }
}
