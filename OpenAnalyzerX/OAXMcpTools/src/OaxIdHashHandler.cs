using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using ApplicationLogic;
using ApplicationLogic.Tree;

namespace OAXMcpTools.Contracts
{
    /// <summary>
    /// The id the outside world knows a node by.
    /// </summary>
    public readonly record struct OaxNodeId(string Value)
    {
        public override string ToString() => Value;
    }
}

namespace OAXMcpTools
{
    using OAXMcpTools.Contracts;

    /// <summary>
    /// The ids the outside world knows nodes and apps by. They are generated once per node and app
    /// and kept for the life of the process, not computed from the raw ids: a raw id carries the
    /// name the node was created with, and a hash of it could be turned back by trying names. The
    /// same node keeps its external id across rebuilds of the register.
    /// </summary>
    public sealed class OaxIdHashHandler
    {
        private readonly int _length;
        private readonly object _gate = new();

        // Raw key -> external id, kept across registers. App nodes are keyed by their LocalID, every
        // other node by its object (it has no id of its own).
        private readonly Dictionary<string, string> _nodeIdsByLocalId = new(StringComparer.Ordinal);
        private readonly ConditionalWeakTable<BaseNodeHandler, string> _nodeIdsByObject = new();
        private readonly Dictionary<string, string> _appIds = new(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _issued = new(StringComparer.Ordinal);

        private Dictionary<string, string> _appRegister;
        private Dictionary<string, string> _appsByExternalId;
        private OaxNodeRegister _nodes;

        public OaxIdHashHandler(int length)
        {
            _length = Math.Clamp(length, 4, 32);
        }

        public bool HasAppRegister
        {
            get { lock (_gate) { return _appRegister is not null; } }
        }

        /// <summary>The current node register, or null when none is built or it was invalidated.</summary>
        public OaxNodeRegister Nodes
        {
            get { lock (_gate) { return _nodes; } }
        }

        /// <summary>
        /// Sets the app register to the given global ids (installed apps and documented profiles).
        /// </summary>
        public void SetApps(IEnumerable<string> globalIds)
        {
            var register = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var byExternal = new Dictionary<string, string>(StringComparer.Ordinal);

            lock (_gate)
            {
                foreach (var globalId in globalIds ?? Array.Empty<string>())
                {
                    if (string.IsNullOrWhiteSpace(globalId) || register.ContainsKey(globalId))
                    {
                        continue;
                    }

                    if (!_appIds.TryGetValue(globalId, out var external))
                    {
                        external = Issue("a");
                        _appIds[globalId] = external;
                    }

                    register[globalId] = external;
                    byExternal[external] = globalId;
                }

                _appRegister = register;
                _appsByExternalId = byExternal;
            }
        }

        public void InvalidateNodes()
        {
            lock (_gate)
            {
                _nodes = null;
            }
        }

        public void SetNodes(OaxNodeRegister register)
        {
            lock (_gate)
            {
                _nodes = register;
            }
        }

        /// <summary>
        /// Walks the project tree in display order and gives every node its external id.
        /// </summary>
        public OaxNodeRegister BuildNodeRegister(Project project, int version)
        {
            ArgumentNullException.ThrowIfNull(project);

            var register = new OaxNodeRegister(version);

            lock (_gate)
            {
                if (project.RootNode is not null)
                {
                    Walk(project.RootNode, register);
                }
            }

            return register;
        }

        private void Walk(BaseNodeHandler node, OaxNodeRegister register)
        {
            register.Add(ExternalIdOf(node), node, RawIdOf(node));

            foreach (var child in node.Children)
            {
                if (child is not null)
                {
                    Walk(child, register);
                }
            }
        }

        private string ExternalIdOf(BaseNodeHandler node)
        {
            var localId = RawIdOf(node);

            if (localId is not null)
            {
                if (!_nodeIdsByLocalId.TryGetValue(localId, out var known))
                {
                    known = Issue("n");
                    _nodeIdsByLocalId[localId] = known;
                }

                return known;
            }

            return _nodeIdsByObject.GetValue(node, _ => Issue("n"));
        }

        private static string RawIdOf(BaseNodeHandler node)
        {
            return node switch
            {
                AppNodeHandler app when !string.IsNullOrEmpty(app.LocalID) => app.LocalID,
                ParameterNodeHandler parameter when !string.IsNullOrEmpty(parameter.LocalID) => parameter.LocalID,
                _ => null
            };
        }

        private string Issue(string prefix)
        {
            // Random, never derived from anything; a collision is drawn again.
            string id;

            do
            {
                id = prefix + Convert.ToHexString(RandomNumberGenerator.GetBytes((_length + 1) / 2)).ToLowerInvariant().Substring(0, _length);
            }
            while (!_issued.Add(id));

            return id;
        }

        /// <summary>
        /// The ids one snapshot works with: the given node register and the current app register.
        /// </summary>
        public OaxIdScope CreateScope(OaxNodeRegister nodes)
        {
            lock (_gate)
            {
                return new OaxIdScope(nodes, _appRegister, _appsByExternalId);
            }
        }
    }

    /// <summary>
    /// The nodes of one project at one node-set version, each under its external id.
    /// </summary>
    public sealed class OaxNodeRegister
    {
        private readonly Dictionary<string, BaseNodeHandler> _byId = new(StringComparer.Ordinal);
        private readonly Dictionary<BaseNodeHandler, string> _byNode = new(ReferenceEqualityComparer.Instance);
        private readonly Dictionary<string, string> _byRawId = new(StringComparer.Ordinal);

        public OaxNodeRegister(int version)
        {
            Version = version;
        }

        public int Version { get; }

        internal void Add(string id, BaseNodeHandler node, string rawId)
        {
            _byId[id] = node;
            _byNode[node] = id;

            if (rawId is not null)
            {
                _byRawId[rawId] = id;
            }
        }

        public bool TryResolve(string id, out BaseNodeHandler node)
        {
            node = null;
            return !string.IsNullOrEmpty(id) && _byId.TryGetValue(id, out node);
        }

        public string IdOf(BaseNodeHandler node)
        {
            return node is not null && _byNode.TryGetValue(node, out var id) ? id : null;
        }

        /// <summary>
        /// The external id and the app of a node known by its raw id (the execution reports that).
        /// </summary>
        public bool TryDescribe(string rawId, out OaxNodeId id, out string name)
        {
            id = default;
            name = null;

            if (string.IsNullOrEmpty(rawId) || !_byRawId.TryGetValue(rawId, out var external))
            {
                return false;
            }

            id = new OaxNodeId(external);
            name = _byId[external].DisplayName;
            return true;
        }
    }

    /// <summary>
    /// The id lookups of one snapshot.
    /// </summary>
    public sealed class OaxIdScope
    {
        private readonly OaxNodeRegister _nodes;
        private readonly IReadOnlyDictionary<string, string> _apps;
        private readonly IReadOnlyDictionary<string, string> _appsByExternalId;

        public OaxIdScope(OaxNodeRegister nodes, IReadOnlyDictionary<string, string> apps, IReadOnlyDictionary<string, string> appsByExternalId)
        {
            _nodes = nodes;
            _apps = apps ?? new Dictionary<string, string>();
            _appsByExternalId = appsByExternalId ?? new Dictionary<string, string>();
        }

        public string NodeId(BaseNodeHandler node) => _nodes?.IdOf(node);

        /// <summary>
        /// The node a client named; an unknown or stale id throws with a message telling the client
        /// to fetch the tree again.
        /// </summary>
        public BaseNodeHandler Node(string id)
        {
            if (_nodes is not null && _nodes.TryResolve(id, out var node))
            {
                return node;
            }

            throw new OaxArgumentException(
                $"There is no node '{id}' in the open project (any more). Fetch the tree again with oax_get_project_tree and use an id from it.");
        }

        public string AppId(string globalId)
        {
            return globalId is not null && _apps.TryGetValue(globalId, out var id) ? id : null;
        }

        public bool TryGetAppGlobalId(string appId, out string globalId)
        {
            globalId = null;
            return appId is not null && _appsByExternalId.TryGetValue(appId, out globalId);
        }
    }
}
