using System.Text;

namespace UltimateUtilities
{
    /// <summary>
    /// What reading a missing key gives: it equals null and its string value is null. Setting a value
    /// or a child on it adds the key to its owner.
    /// </summary>
    internal class JSONLazyCreator : JSONNode
    {
        #region Fields

        private readonly JSONNode owner;
        private readonly string key;
        private JSONClass created;

        #endregion

        internal JSONLazyCreator(JSONNode owner, string key)
        {
            this.owner = owner;
            this.key = key;
        }

        #region JSONNode

        public override JSONNode this[string childKey]
        {
            get { return new JSONLazyCreator(this, childKey); }
            set
            {
                if (created == null)
                {
                    created = new JSONClass();
                    owner[key] = created;
                }
                created[childKey] = value;
            }
        }

        public override string Value
        {
            get { return null; }
        }

        internal override bool IsNull
        {
            get { return true; }
        }

        internal override void SetData(string text, bool quoted)
        {
            owner[key] = new JSONData(text, quoted);
        }

        internal override void Write(StringBuilder sb, string prefix)
        {
            sb.Append("null");
        }

        #endregion
    }
}
