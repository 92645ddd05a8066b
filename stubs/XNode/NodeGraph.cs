// Stand-in for xNode's NodeGraph: the list of a graph's nodes, with nodes added and removed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace XNode
{
    public abstract class NodeGraph : ScriptableObject
    {
        public List<Node> nodes = new List<Node>();

        public T AddNode<T>() where T : Node
        {
            return AddNode(typeof(T)) as T;
        }

        /// <summary>
        /// Creates a node of the given type in this graph; its Init runs with graph already set.
        /// </summary>
        public virtual Node AddNode(Type type)
        {
            Node.sCreatingFor = this;
            Node node = (Node)CreateInstance(type);
            Node.sCreatingFor = null;
            node.graph = this;
            nodes.Add(node);
            return node;
        }
    }
}
