/*
 * Assembles the launch graph in code: it creates every node first, then wires the ports. Each
 * step's prefab comes from LaunchPrefabs or ContentSelectionPrefabs. Agreement nodes get their
 * settings through Views.Set by field name. The graph has no end node, because finishing a module
 * leads back to content selection.
 */
using UnityEngine;
using XNode;

namespace Mibeza.Startup
{
    /// <summary>
    /// The launch graph of the deployment, in the order that the code implies: logo, permission
    /// check, internet check, the EULA (a refusal asks again), the licence step, the data-sharing
    /// agreement, content selection, then the session and the module, and back to content
    /// selection when the module ends.
    /// </summary>
    public static class LaunchGraph
    {
        public static BSNodeGraph Build()
        {
            var graph = ScriptableObject.CreateInstance<BSNodeGraph>();
            graph.name = "Launch";
            var start = Node<StartNode>(graph, "Start");
            // The start node's id is cleared, as DemoContent also does for its start nodes.
            start.id = "";
            var logo = Step(graph, "Logo", LaunchPrefabs.Logo());
            var permission = Step(graph, "PermissionCheck", LaunchPrefabs.Sequence<PermissionCheckSequence>("PermissionCheck"));
            var internet = Step(graph, "InternetCheck", LaunchPrefabs.InternetCheck());
            var eula = Agreement(graph, "Eula", "eula", AgreementAcceptanceSequence.Source.Localisation, "dialog/eula");
            var eulaAgreed = Node<BranchOnAgreementNode>(graph, "EulaAgreed");
            Views.Set(eulaAgreed, "agreementKey", "eula");
            var licence = Step(graph, "Licence", LaunchPrefabs.Licence());
            var dataSharing = Agreement(graph, "DataSharing", "dataSharing", AgreementAcceptanceSequence.Source.DataSharing, "dialog/dataSharing");
            var contentSelection = Step(graph, "ContentSelection", ContentSelectionPrefabs.Sequence());
            var session = Node<StartSessionNode>(graph, "StartSession");
            var module = Node<LaunchModuleNode>(graph, "LaunchModule");

            Link(start, "exit", logo);
            // Logo, internet check, EULA and data sharing send both exit and skip forward.
            // Permission check and licence wire only exit.
            Link(logo, "exit", permission);
            Link(logo, "skip", permission);
            Link(permission, "exit", internet);
            Link(internet, "exit", eula);
            Link(internet, "skip", eula);
            Link(eula, "exit", eulaAgreed);
            Link(eula, "skip", eulaAgreed);
            // Refusing the EULA returns to the EULA step, so the flow goes on to the licence only
            // once the agreement branch reads true.
            Link(eulaAgreed, "falseExit", eula);
            Link(eulaAgreed, "trueExit", licence);
            Link(licence, "exit", dataSharing);
            Link(dataSharing, "exit", contentSelection);
            Link(dataSharing, "skip", contentSelection);
            Link(contentSelection, "exit", session);
            // Skipping content selection re-enters it, so leaving it goes only through exit to a
            // session.
            Link(contentSelection, "skip", contentSelection);
            Link(session, "exit", module);
            // Closes the loop: every finished module returns to content selection.
            Link(module, "exit", contentSelection);
            return graph;
        }

        static T Node<T>(BSNodeGraph graph, string name) where T : Node
        {
            var node = graph.AddNode<T>();
            node.name = name;
            return node;
        }

        static GenericStepNode Step(BSNodeGraph graph, string name, GameObject prefab)
        {
            var node = Node<GenericStepNode>(graph, name);
            node.prefab = prefab;
            return node;
        }

        static AgreementNode Agreement(BSNodeGraph graph, string name, string key, AgreementAcceptanceSequence.Source source, string localeKey)
        {
            var node = Node<AgreementNode>(graph, name);
            Views.Set(node, "prefab", LaunchPrefabs.Agreement());
            Views.Set(node, "agreementKey", key);
            // Both agreements are created as not mandatory; the key, source and locale key differ
            // per agreement.
            Views.Set(node, "agreementMandatory", false);
            Views.Set(node, "source", source);
            Views.Set(node, "localeKey", localeKey);
            return node;
        }

        public static void Link(Node from, string port, Node to)
        {
            // Every target must have an input port named "enter". xNode returns null for an
            // unknown port name, so a misspelt port fails with a null reference here.
            from.GetOutputPort(port).Connect(to.GetInputPort("enter"));
        }
    }
}
