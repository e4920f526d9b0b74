using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace UltimateUtilities
{
    /// <summary>
    /// A JSON object: children by key, kept in the order they were added.
    /// </summary>
    public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
    {
        #region Fields

        private readonly OrderedDictionary<string, JSONNode> children = new OrderedDictionary<string, JSONNode>();

        #endregion

        #region Children

        /// <summary>
        /// The child under key; a missing key gives a node that equals null and adds the key when set.
        /// Setting null stores a JSON null.
        /// </summary>
        public override JSONNode this[string key]
        {
            get
            {
                JSONNode node;
                return children.TryGetValue(key, out node) ? node : new JSONLazyCreator(this, key);
            }
            set { children[key] = value ?? new JSONData(null, false); }
        }

        public bool HasKey(string key)
        {
            return children.ContainsKey(key);
        }

        /// <summary>
        /// Removes the child under key and returns it (null if there was none).
        /// </summary>
        public JSONNode Remove(string key)
        {
            JSONNode node;
            return children.Remove(key, out node) ? node : null;
        }

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            return children.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Text

        internal override void Write(StringBuilder sb, string prefix)
        {
            string inner = prefix == null ? null : prefix + "  ";
            sb.Append('{');
            bool first = true;
            foreach (KeyValuePair<string, JSONNode> kvp in children)
            {
                if (!first)
                    sb.Append(',');
                first = false;
                if (inner != null)
                    sb.Append('\n').Append(inner);
                WriteString(sb, kvp.Key);
                sb.Append(inner != null ? ": " : ":");
                kvp.Value.Write(sb, inner);
            }
            if (inner != null && !first)
                sb.Append('\n').Append(prefix);
            sb.Append('}');
        }

        #endregion
    }
}
