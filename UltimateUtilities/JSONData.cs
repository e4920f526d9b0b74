using System.Text;

namespace UltimateUtilities
{
    /// <summary>
    /// A JSON value: a string, or a number, true/false or null (kept as their printed text).
    /// </summary>
    public class JSONData : JSONNode
    {
        #region Fields

        private string text;
        private bool quoted;

        #endregion

        #region Construction

        /// <summary>
        /// A value printed as text, quoted as a string or bare as a number/literal. A null string is a JSON null.
        /// </summary>
        public JSONData(string text, bool quoted)
        {
            SetData(text, quoted);
        }

        #endregion

        #region JSONNode

        public override string Value
        {
            get { return text; }
        }

        internal override bool IsNull
        {
            get { return text == null; }
        }

        internal override void SetData(string text, bool quoted)
        {
            this.text = text;
            this.quoted = quoted && text != null;
        }

        internal override void Write(StringBuilder sb, string prefix)
        {
            if (text == null)
                sb.Append("null");
            else if (quoted)
                WriteString(sb, text);
            else
                sb.Append(text);
        }

        #endregion
    }
}
