/*
 * Answers lookups about figure node ids from serialized arrays: it maps an id to a name and tests
 * whether an id is in the graft-node, graft-parent-node or valid-id lists. Each query builds its
 * own dictionary or set on first use and then keeps it, so changes to the public arrays after the
 * first query of that kind are not seen. A null or empty id returns null or false straight away,
 * before any cache is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using UltimateCore;

namespace SOLVEREN {
    // Maintains a mapping of ids from a geograft addon to the object id used in the .scene files for that figure
    public class Daz3dFigureNodeMapping : MonoBehaviour {
        /// <summary>
        /// One serialized pair of an id and the name it maps to, read by GetMapping.
        /// </summary>
        [System.Serializable]
        public class NodeMapping {
            public string id;
            public string name;
        }
        public NodeMapping[] nodeMappings;
        public string[] validNodeIds;
        public string[] validGeometryIds;
        public string[] graftNodes;
        public string[] graftParentNodes;

        /// <summary>
        /// Lazily built caches; each stays null until the first call to the matching query method.
        /// </summary>
        protected Dictionary<string, string> nodeIdToNodeName;
        protected HashSet<string> graftNodeSet;
        protected HashSet<string> graftParentNodeSet;
        protected HashSet<string> validIdsSet;

        public string GetMapping(string id) {
            if(string.IsNullOrEmpty(id)) {
                return null;
            }

            // The dictionary is built on the first call. If an id appears more than once in
            // nodeMappings, the first entry's name wins and later duplicates are skipped.
            if(nodeIdToNodeName == null) {
                nodeIdToNodeName = new Dictionary<string, string>();

                foreach(var nodeMapping in nodeMappings) {
                    if(!nodeIdToNodeName.ContainsKey(nodeMapping.id)) {
                        nodeIdToNodeName.Add(nodeMapping.id, nodeMapping.name);
                    }
                }
            }

            string name;
            // An unknown id gives null, the same result as a null or empty id, so callers cannot
            // tell the two apart.
            if(nodeIdToNodeName.TryGetValue(id, out name)) {
                return name;
            }
            else {
                return null;
            }
        }

        public bool IsGraftNode(string id) {
            if(string.IsNullOrEmpty(id)) {
                return false;
            }

            // The set is built from graftNodes on the first call, and matching is case-sensitive,
            // unlike IsValidId.
            if (graftNodeSet == null) {
                graftNodeSet = new HashSet<string>(graftNodes);
            }

            return graftNodeSet.Contains(id);
        }

        public bool IsGraftParentNode(string id) {
            if (string.IsNullOrEmpty(id)) {
                return false;
            }

            // Built from graftParentNodes on the first call; like IsGraftNode, the match is exact
            // and case-sensitive.
            if (graftParentNodeSet == null) {
                graftParentNodeSet = new HashSet<string>(graftParentNodes);
            }

            return graftParentNodeSet.Contains(id);
        }
        public bool IsValidId(string id) {
            if (string.IsNullOrEmpty(id)) {
                return false;
            }

            // Node ids and geometry ids share one set, lowercased with the invariant culture; null
            // or empty entries are left out.
            if(validIdsSet == null) {
                validIdsSet = new HashSet<string>();
                foreach(string vn in validNodeIds) {
                    if(!string.IsNullOrEmpty(vn)) {
                        validIdsSet.Add(vn.ToLowerInvariant());
                    }
                }
                foreach(string vg in validGeometryIds) {
                    if(!string.IsNullOrEmpty(vg)) {
                        validIdsSet.Add(vg.ToLowerInvariant());
                    }
                }
            }

            // The query is lowercased too, so matching ignores case: "Hip" and "hip" both match a
            // stored "HIP".
            return validIdsSet.Contains(id.ToLowerInvariant());
        }
    }
}
