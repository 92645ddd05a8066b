// Stand-in for xNode's NodePort: a named port of a node, connected both ways to other ports.
using System;
using System.Collections.Generic;

namespace XNode
{
    public class NodePort
    {
        public enum IO
        {
            Input,
            Output
        }

        private readonly List<NodePort> mConnections = new List<NodePort>();

        /// <summary>
        /// type and typeConstraint are dropped in this stub, while xNode's port keeps its value
        /// type and constraint.
        /// </summary>
        public NodePort(string fieldName, Type type, IO direction, Node.ConnectionType connectionType, Node.TypeConstraint typeConstraint, Node node, bool isDynamic)
        {
            this.fieldName = fieldName;
            this.direction = direction;
            this.connectionType = connectionType;
            this.node = node;
            IsDynamic = isDynamic;
        }

        public string fieldName { get; }
        public Node node { get; }
        public IO direction { get; }
        public Node.ConnectionType connectionType { get; }
        public bool IsDynamic { get; }
        public bool IsInput => direction == IO.Input;
        public bool IsOutput => direction == IO.Output;
        public bool IsConnected => mConnections.Count > 0;

        /// <summary>
        /// The first connected port, or null.
        /// </summary>
        public NodePort Connection => mConnections.Count > 0 ? mConnections[0] : null;

        public bool IsConnectedTo(NodePort port)
        {
            return mConnections.Contains(port);
        }

        /// <summary>
        /// Connects an input to an output (either way round), recorded on both ports; an Override
        /// port drops its other connections first. Two ports of one direction throw.
        /// </summary>
        public void Connect(NodePort port)
        {
            // xNode logs a warning for each of these cases before returning, but this stub returns
            // silently.
            if (port == null || port == this || IsConnectedTo(port))
            {
                return;
            }
            if (port.direction == direction)
            {
                // xNode only logs a warning and returns here instead of throwing.
                throw new ArgumentException("Cannot connect two " + direction + " ports");
            }
            if (connectionType == Node.ConnectionType.Override)
            {
                ClearConnections();
            }
            if (port.connectionType == Node.ConnectionType.Override)
            {
                port.ClearConnections();
            }
            mConnections.Add(port);
            port.mConnections.Add(this);
            NodePort from = IsOutput ? this : port;
            NodePort to = IsOutput ? port : this;
            node.OnCreateConnection(from, to);
            port.node.OnCreateConnection(from, to);
        }

        public void Disconnect(NodePort port)
        {
            if (port == null || !mConnections.Remove(port))
            {
                return;
            }
            port.mConnections.Remove(this);
            node.OnRemoveConnection(this);
            port.node.OnRemoveConnection(port);
        }

        public void ClearConnections()
        {
            while (mConnections.Count > 0)
            {
                Disconnect(mConnections[0]);
            }
        }
    }
}
