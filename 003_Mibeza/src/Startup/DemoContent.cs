/*
 * Builds in code the demo module manifest and the scenarios its units point to. Manifest adds the
 * onboarding unit and the welcome demo, lets each area's partial method append its own units, then
 * freezes the list into an array. Unit links each UnitInfo to a scenario factory through a GUID
 * derived from the unit id, so the manifest's AssetReference and the registered factory share one
 * key. Scenarios are put together with NewScenario, Node, End and Link.
 */
using System;
using System.Collections.Generic;
using Mibeza.Avatars;
using Mibeza.Content;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.AddressableAssets;
using XNode;

namespace Mibeza.Startup
{
    /// <summary>
    /// The module manifest that ScenarioManager reads (Resources/BuildModuleManifest): the demo
    /// series and the onboarding unit. Each unit's Scenario is registered as its addressable and
    /// built afresh on each load, as a reload of the asset would give.
    /// </summary>
    public static partial class DemoContent
    {
        /// <summary>
        /// This one array is shared by every unit that goes into the demo series.
        /// </summary>
        static readonly string[] Demos = { ScenarioManifest.demosFilter };

        /// <summary>
        /// Units keep the order they were added in: onboarding, then welcome, then each area's
        /// units in the order of the calls below.
        /// </summary>
        public static ScenarioManifest Manifest(SequenceBank sequences)
        {
            var manifest = ScriptableObject.CreateInstance<ScenarioManifest>();
            manifest.ID = "demo";
            // The scenario lambdas are only handed to Unit, which calls them later inside the
            // registered factory. The onboarding unit gets an empty series array, not null.
            var units = new List<UnitInfo>
            {
                Unit("onboarding", new string[0], () => Onboarding(sequences), onboarding: true),
                Unit("demo-welcome", Demos, () => Welcome(sequences)),
            };
            // A partial method with no implementing part makes its call do nothing, so an area
            // with no demo units is skipped here.
            AddAccountUnits(units, sequences);
            AddContentUnits(units, sequences);
            AddStepUnits(units, sequences);
            AddAnalysisUnits(units, sequences);
            AddSpeechUnits(units, sequences);
            AddToolUnits(units, sequences);
            manifest.units = units.ToArray();
            return manifest;
        }

        // Each area of the program adds the demo units (and their sequence prefabs) that its jobs
        // need, in its own file under Content/.
        static partial void AddAccountUnits(List<UnitInfo> units, SequenceBank sequences);
        static partial void AddContentUnits(List<UnitInfo> units, SequenceBank sequences);
        static partial void AddStepUnits(List<UnitInfo> units, SequenceBank sequences);
        static partial void AddAnalysisUnits(List<UnitInfo> units, SequenceBank sequences);
        static partial void AddSpeechUnits(List<UnitInfo> units, SequenceBank sequences);
        static partial void AddToolUnits(List<UnitInfo> units, SequenceBank sequences);

        /// <summary>
        /// Adds a sequence prefab to the bank under its id, once.
        /// </summary>
        static void Bank(SequenceBank sequences, string id, Func<GameObject> build)
        {
            // The first prefab banked under an id wins. A repeat id returns before build runs, so
            // no second prefab is made.
            if (sequences.sequences.Exists(x => x.id == id))
                return;
            sequences.sequences.Add(new SequenceBank.Sequences { id = id, prefab = build() });
        }

        /// <summary>
        /// Because Guid is deterministic, two units with the same id would map to the same
        /// addressable key. Defaults are a duration of 5, English only, restartable, and no tags or
        /// cast.
        /// </summary>
        public static UnitInfo Unit(string id, string[] series, Func<Scenario> build, bool onboarding = false, int duration = 5)
        {
            string guid = Guid(id);
            Addressables.Register(guid, () =>
            {
                // The factory names the scenario, its asset and its graph after the unit id,
                // overriding whatever build set.
                var scenario = build();
                scenario.ID = id;
                scenario.name = id;
                scenario.graph.name = id;
                return scenario;
            });
            return new UnitInfo
            {
                ID = id,
                type = UnitType.Module,
                isOnboardingUnit = onboarding,
                duration = duration,
                seriesID = series,
                tags = new string[0],
                castAvatars = new string[0],
                supportedLocales = new[] { "en" },
                scenarioAddressable = new AssetReference(guid),
                canRestartUnit = true,
            };
        }

        /// <summary>
        /// A stable addressable GUID (32 hex digits) for a name.
        /// </summary>
        public static string Guid(string name)
        {
            // MD5 gives 16 bytes, the size the Guid byte constructor takes, and format N prints
            // them as 32 hex digits without hyphens. The name's UTF-8 bytes are the only input, so
            // a name maps to the same GUID on every run.
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return new System.Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(name))).ToString("N");
        }

        /// <summary>
        /// The new graph comes back through out so callers can add nodes to it. With no pairs
        /// passed, state is an empty array.
        /// </summary>
        static Scenario NewScenario(out BSNodeGraph graph, params SerializableKeyValuePair[] state)
        {
            var scenario = ScriptableObject.CreateInstance<Scenario>();
            graph = ScriptableObject.CreateInstance<BSNodeGraph>();
            scenario.graph = graph;
            scenario.initSessionState = state;
            scenario.castGroups = new[] { new Scenario.CastGroup { languageCode = "en", cast = new CastMember[0] } };
            scenario.version = "1";
            return scenario;
        }

        static T Node<T>(BSNodeGraph graph, string name) where T : Node
        {
            var node = graph.AddNode<T>();
            node.name = name;
            // Only start nodes have their id cleared.
            if (node is StartNode start)
                start.id = "";
            return node;
        }

        static EndNode End(BSNodeGraph graph, bool lastNodeInModule = false)
        {
            var end = Node<EndNode>(graph, "End");
            end.lastNodeInModule = lastNodeInModule;
            return end;
        }

        /// <summary>
        /// Uses the same wiring as the launch graph: the named output goes to the target's "enter"
        /// input.
        /// </summary>
        static void Link(Node from, string port, Node to)
        {
            LaunchGraph.Link(from, port, to);
        }

        static Scenario Welcome(SequenceBank sequences)
        {
            // The flow is Start, the welcome popup, then an End not marked as the module's last
            // node.
            var scenario = NewScenario(out var graph);
            var step = Popup(graph, "Welcome", "demo-welcome/welcome");
            Link(Node<StartNode>(graph, "Start"), "exit", step);
            Link(step, "exit", End(graph));
            return scenario;
        }
    }
}
