/*
 * Holds an ordered list of child nodes, reads them by index and enumerates them, and writes itself
 * as JSON text, either compact or indented.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace UltimateUtilities
{
    /// <summary>
    /// A JSON array: children by index.
    /// </summary>
    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        #region Fields

        private readonly List<JSONNode> children = new List<JSONNode>();

        #endregion

        #region Children

        /// <summary>
        /// The child at index (null when out of range).
        /// </summary>
        public override JSONNode this[int index]
        {
            // An out-of-range index gives null instead of throwing.
            get { return index >= 0 && index < children.Count ? children[index] : null; }
        }

        public int Count
        {
            get { return children.Count; }
        }

        /// <summary>
        /// Appends a child (null appends a JSON null).
        /// </summary>
        public void Add(JSONNode node)
        {
            // A null is stored as a JSON null node, so Write never meets a null child.
            children.Add(node ?? new JSONData(null, false));
        }

        public IEnumerator<JSONNode> GetEnumerator()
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
            // A null prefix means compact output, and inner stays null at every depth; otherwise
            // each level adds two spaces.
            string inner = prefix == null ? null : prefix + "  ";
            sb.Append('[');
            for (int i = 0; i < children.Count; i++)
            {
                if (i > 0)
                    sb.Append(',');
                if (inner != null)
                    sb.Append('\n').Append(inner);
                children[i].Write(sb, inner);
            }
            // An empty array prints "[]" even when indented; [1,2] with prefix "" gives "[\n  1,\n
            // 2\n]".
            if (inner != null && children.Count > 0)
                sb.Append('\n').Append(prefix);
            sb.Append(']');
        }

        #endregion
    }
}
