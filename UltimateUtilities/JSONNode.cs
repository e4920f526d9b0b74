using System.Globalization;
using System.Text;

namespace UltimateUtilities
{
    /// <summary>
    /// A node of a JSON tree: an object (<see cref="JSONClass"/>), an array (<see cref="JSONArray"/>) or a
    /// value (<see cref="JSONData"/>). Reading a missing key gives a stand-in node that equals null, whose
    /// string value is null, and that adds the key to its owner when a value is set on it.
    /// Numbers are parsed and printed in the invariant culture.
    /// </summary>
    public abstract class JSONNode
    {
        #region Tree access

        /// <summary>
        /// The child under a key (objects only; other nodes give null).
        /// </summary>
        public virtual JSONNode this[string key]
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// The child at an index (arrays only; null when out of range).
        /// </summary>
        public virtual JSONNode this[int index]
        {
            get { return null; }
        }

        /// <summary>
        /// True for a missing key and for a JSON null: such nodes compare equal to null.
        /// </summary>
        internal virtual bool IsNull
        {
            get { return false; }
        }

        /// <summary>
        /// Sets a value: text is the printed form, quoted tells a string from a number or a literal.
        /// </summary>
        internal virtual void SetData(string text, bool quoted) { }

        #endregion

        #region Values

        /// <summary>
        /// The string value (null for a missing key or a JSON null, "" for objects and arrays).
        /// </summary>
        public virtual string Value
        {
            get { return ""; }
        }

        public float AsFloat
        {
            get { return (float)AsDouble; }
            set { SetNumber(value.ToString(CultureInfo.InvariantCulture), float.IsFinite(value)); }
        }

        public double AsDouble
        {
            get
            {
                double d;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0.0;
            }
        }

        /// <summary>
        /// true/false literals, or a number other than 0.
        /// </summary>
        public bool AsBool
        {
            get
            {
                bool b;
                return bool.TryParse(Value, out b) ? b : AsDouble != 0.0;
            }
        }

        /// <summary>
        /// This node as an array, or null.
        /// </summary>
        public JSONArray AsArray
        {
            get { return this as JSONArray; }
        }

        /// <summary>
        /// This node as an object, or null.
        /// </summary>
        public JSONClass AsObject
        {
            get { return this as JSONClass; }
        }

        // NaN and infinities have no JSON number form, so they are kept as strings.
        void SetNumber(string text, bool finite)
        {
            SetData(text, !finite);
        }

        #endregion

        #region Conversions and comparison

        public static implicit operator JSONNode(string s)
        {
            return new JSONData(s, true);
        }

        public static implicit operator string(JSONNode node)
        {
            return ReferenceEquals(node, null) ? null : node.Value;
        }

        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b))
                return true;
            bool aNull = ReferenceEquals(a, null) || a.IsNull;
            bool bNull = b == null || (b is JSONNode node && node.IsNull);
            return aNull && bNull;
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region Text

        /// <summary>
        /// Parses JSON text (see <see cref="JSON.Parse"/>).
        /// </summary>
        public static JSONNode Parse(string text)
        {
            return JSON.Parse(text);
        }

        /// <summary>
        /// The compact JSON text of this node.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            Write(sb, null);
            return sb.ToString();
        }

        /// <summary>
        /// The indented JSON text of this node, every line after the first starting with prefix.
        /// </summary>
        public string ToString(string prefix)
        {
            StringBuilder sb = new StringBuilder();
            ToString(prefix, sb);
            return sb.ToString();
        }

        /// <summary>
        /// Appends the indented JSON text of this node to sb.
        /// </summary>
        public void ToString(string prefix, StringBuilder sb)
        {
            Write(sb, prefix ?? "");
        }

        /// <summary>
        /// Writes the JSON text; prefix null means compact, else indented with prefix on each line.
        /// </summary>
        internal abstract void Write(StringBuilder sb, string prefix);

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                            sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else
                            sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        #endregion
    }
}
