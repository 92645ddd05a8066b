// Stand-in for xNode's Node: a port for each [Input]/[Output] field plus dynamic output ports.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace XNode
{
    public abstract class Node : ScriptableObject
    {
        public enum ShowBackingValue
        {
            Never,
            Unconnected
        }

        public enum ConnectionType
        {
            Multiple,
            Override
        }

        /// <summary>
        /// Only None exists in this stub, while xNode also defines Inherited, Strict and other
        /// constraint kinds.
        /// </summary>
        public enum TypeConstraint
        {
            None
        }

        public NodeGraph graph;

        private List<NodePort> mPorts;

        /// <summary>
        /// Built on first use: one port for each field marked [Input] or [Output] on this type and
        /// its bases, base fields first.
        /// </summary>
        private List<NodePort> PortList
        {
            get
            {
                if (mPorts == null)
                {
                    mPorts = new List<NodePort>();
                    List<Type> types = new List<Type>();
                    for (Type type = GetType(); type != null && type != typeof(Node); type = type.BaseType)
                    {
                        types.Insert(0, type);
                    }
                    foreach (Type type in types)
                    {
                        foreach (FieldInfo info in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            InputAttribute input = info.GetCustomAttribute<InputAttribute>();
                            OutputAttribute output = info.GetCustomAttribute<OutputAttribute>();
                            if (input != null)
                            {
                                mPorts.Add(new NodePort(info.Name, info.FieldType, NodePort.IO.Input, input.connectionType, input.typeConstraint, this, false));
                            }
                            else if (output != null)
                            {
                                mPorts.Add(new NodePort(info.Name, info.FieldType, NodePort.IO.Output, output.connectionType, output.typeConstraint, this, false));
                            }
                        }
                    }
                }
                return mPorts;
            }
        }
        public IEnumerable<NodePort> DynamicPorts => PortList.Where(x => x.IsDynamic);
        public IEnumerable<NodePort> DynamicOutputs => PortList.Where(x => x.IsDynamic && x.IsOutput);

        /// <summary>
        /// The graph that NodeGraph.AddNode is creating a node for, taken by the node's OnEnable.
        /// </summary>
        internal static NodeGraph sCreatingFor;

        /// <summary>
        /// Called when the node is created (ScriptableObject.CreateInstance or NodeGraph.AddNode,
        /// which sets graph first).
        /// </summary>
        protected virtual void Init()
        {
        }

        private void OnEnable()
        {
            if (sCreatingFor != null)
            {
                graph = sCreatingFor;
                sCreatingFor = null;
            }
            Init();
        }

        public NodePort GetPort(string fieldName)
        {
            return PortList.Find(x => x.fieldName == fieldName);
        }

        public NodePort GetInputPort(string fieldName)
        {
            NodePort port = GetPort(fieldName);
            return port != null && port.IsInput ? port : null;
        }

        public NodePort GetOutputPort(string fieldName)
        {
            NodePort port = GetPort(fieldName);
            return port != null && port.IsOutput ? port : null;
        }

        public bool HasPort(string fieldName)
        {
            return GetPort(fieldName) != null;
        }

        public NodePort AddDynamicOutput(Type type, ConnectionType connectionType = ConnectionType.Multiple, TypeConstraint typeConstraint = TypeConstraint.None, string fieldName = null)
        {
            return AddDynamicPort(type, NodePort.IO.Output, connectionType, typeConstraint, fieldName);
        }

        /// <summary>
        /// A null name becomes "dynamicInput_N"/"dynamicOutput_N"; a name already taken throws.
        /// </summary>
        private NodePort AddDynamicPort(Type type, NodePort.IO direction, ConnectionType connectionType, TypeConstraint typeConstraint, string fieldName)
        {
            if (fieldName == null)
            {
                int i = 0;
                do
                {
                    fieldName = "dynamic" + direction + "_" + i++;
                }
                while (HasPort(fieldName));
            }
            else if (HasPort(fieldName))
            {
                // xNode does not throw here; it logs a warning and returns the port already
                // present.
                throw new ArgumentException("Port '" + fieldName + "' already exists on " + name);
            }
            NodePort port = new NodePort(fieldName, type, direction, connectionType, typeConstraint, this, true);
            PortList.Add(port);
            return port;
        }

        public void RemoveDynamicPort(NodePort port)
        {
            if (port == null || !port.IsDynamic)
            {
                throw new ArgumentException("Not a dynamic port");
            }
            port.ClearConnections();
            PortList.Remove(port);
        }

        public void ClearDynamicPorts()
        {
            foreach (NodePort port in DynamicPorts.ToList())
            {
                RemoveDynamicPort(port);
            }
        }

        /// <summary>
        /// Called on both nodes after a connection is made, from the output to the input.
        /// </summary>
        public virtual void OnCreateConnection(NodePort from, NodePort to)
        {
        }

        /// <summary>
        /// Called on both nodes after a connection is removed, with the port on that node.
        /// </summary>
        public virtual void OnRemoveConnection(NodePort port)
        {
        }

        [AttributeUsage(AttributeTargets.Field)]
        public class InputAttribute : Attribute
        {
            public ConnectionType connectionType;
            public TypeConstraint typeConstraint;

            /// <summary>
            /// The backing-value and dynamic-list arguments are dropped in this stub, while xNode's
            /// attribute keeps both as fields.
            /// </summary>
            public InputAttribute(ShowBackingValue backingValue = ShowBackingValue.Unconnected, ConnectionType connectionType = ConnectionType.Multiple, TypeConstraint typeConstraint = TypeConstraint.None, bool dynamicPortList = false)
            {
                this.connectionType = connectionType;
                this.typeConstraint = typeConstraint;
            }
        }

        [AttributeUsage(AttributeTargets.Field)]
        public class OutputAttribute : Attribute
        {
            public ConnectionType connectionType;
            public TypeConstraint typeConstraint;

            /// <summary>
            /// As with InputAttribute, two of the arguments are dropped here.
            /// </summary>
            public OutputAttribute(ShowBackingValue backingValue = ShowBackingValue.Never, ConnectionType connectionType = ConnectionType.Multiple, TypeConstraint typeConstraint = TypeConstraint.None, bool dynamicPortList = false)
            {
                this.connectionType = connectionType;
                this.typeConstraint = typeConstraint;
            }
        }

        [AttributeUsage(AttributeTargets.Class)]
        public class CreateNodeMenuAttribute : Attribute
        {
            /// <summary>
            /// The menu name is dropped here, while xNode stores it for the editor's create menu.
            /// </summary>
            public CreateNodeMenuAttribute(string menuName)
            {
            }
        }

        [AttributeUsage(AttributeTargets.Class)]
        public class NodeTintAttribute : Attribute
        {
            /// <summary>
            /// The colour is dropped here, unlike xNode, which parses the hex string into a tint.
            /// </summary>
            public NodeTintAttribute(string hex)
            {
            }
        }

        [AttributeUsage(AttributeTargets.Class)]
        public class NodeWidthAttribute : Attribute
        {
            /// <summary>
            /// The width is dropped here, while xNode keeps it.
            /// </summary>
            public NodeWidthAttribute(int width)
            {
            }
        }
    }
}
