/*
 * Extension helpers that search a transform hierarchy breadth-first, plus helpers that destroy
 * every direct child of a transform. Each search enqueues the start, checks each dequeued node,
 * then enqueues that node's children. The start object itself is tested first, and a shallower
 * match wins over a deeper one. GetComponentInChild builds on the GameObject Find.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Mibeza.Utility
{
    public static class Scenegraph
    {
        public static T GetComponentInChild<T>(this GameObject parent, string name) where T : class
        {
            var go = parent.Find(name);
            // Returns null when no object in the hierarchy has that name; the class constraint on
            // T lets null be returned.
            if (go == null) return null;
            return go.GetComponent<T>();
        }
	    
        public static Transform FindInChildren(this Transform aParent, string aName)
        {
            var queue = new Queue<Transform>();
            queue.Enqueue(aParent);
            while (queue.Count > 0)
            {
                var c = queue.Dequeue();
                // Among objects with the same name, the one nearest the start is returned, with
                // siblings taken in child order.
                if (c.name == aName)
                    return c;
                foreach(Transform t in c)
                    queue.Enqueue(t);
            }
            return null;
        }
	    
        public static Transform FindInChildrenPartialName(this Transform aParent, string aPartialName)
        {
            var queue = new Queue<Transform>();
            queue.Enqueue(aParent);
            while (queue.Count > 0)
            {
                var c = queue.Dequeue();
                // The match is case-sensitive, and an empty partial name matches the start object
                // itself.
                if (c.name.Contains(aPartialName))
                    return c;
                foreach(Transform t in c)
                    queue.Enqueue(t);
            }
            return null;
        }

        public static GameObject Find(this GameObject aParent, string aName)
        {
            var queue = new Queue<Transform>();
            queue.Enqueue(aParent.transform);
            while (queue.Count > 0)
            {
                var c = queue.Dequeue();
                if (c.name == aName)
                    return c.gameObject;
                foreach(Transform t in c)
                    queue.Enqueue(t);
            }
            return null;
        }

	    public static void DestroyChildren(this Transform parent)
	    {
		    // Children are gathered into a list before any destroy call, so the loop over
		    // childCount is not disturbed by objects being removed.
		    var children = new List<GameObject>();
		    for (int i = 0; i < parent.childCount; i++)
		    {
			    children.Add(parent.GetChild(i).gameObject);
		    }

		    foreach (GameObject child in children)
		    {
			    // Unity's overloaded null check skips children that have already been destroyed.
			    if (child != null)
				    Object.Destroy(child);
		    }
	    }
	    
	    public static void DestroyImmediateChildren(this Transform parent)
	    {
		    var children = new List<GameObject>();
		    for (int i = 0; i < parent.childCount; i++)
		    {
			    children.Add(parent.GetChild(i).gameObject);
		    }

		    foreach (GameObject child in children)
		    {
			    // DestroyImmediate removes each child at once, unlike Destroy, which defers
			    // removal to the end of the frame.
			    if (child != null)
				    Object.DestroyImmediate(child);
		    }
	    }
    }
}
