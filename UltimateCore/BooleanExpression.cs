/*
 * Matches a set of tags against a tag expression by recursive descent. Evaluate splits the text
 * into tokens and resets a cursor. Or, And and Not each read tokens at _position and call the next
 * tighter level, and Not goes back into Or for parentheses. Because the cursor lives in fields,
 * each Evaluate call rebuilds the tokens before parsing.
 */
using System.Collections.Generic;

namespace UltimateCore
{
    /// <summary>
    /// A tag expression such as "Volume &amp; !Expert | (Pose)": tags joined with &amp; (and), | (or),
    /// ! (not) and parentheses; &amp; binds tighter than |. It matches a controllable whose tags make
    /// it true; an empty expression matches everything.
    /// </summary>
    public class BooleanExpression
    {
        protected readonly string _expression;
        protected List<string> _tokens;
        protected int _position;

        public BooleanExpression(string expression)
        {
            _expression = expression ?? "";
        }

        public string Expression => _expression;

        /// <summary>
        /// Whether the tags satisfy the expression.
        /// </summary>
        public bool Evaluate(ICollection<string> tags)
        {
            _tokens = Tokenize(_expression);
            _position = 0;
            // Text with no tokens (empty or only whitespace) matches any tags. Example: "A & !B |
            // C" with tags {A, C}: A is true and !B is true, so And gives true, then Or still
            // reads C.
            return _tokens.Count == 0 || Or(tags);
        }

        protected static List<string> Tokenize(string text)
        {
            List<string> tokens = new List<string>();
            string tag = "";
            foreach (char c in text)
            {
                bool isOperator = c == '&' || c == '|' || c == '!' || c == '(' || c == ')';
                if (isOperator || char.IsWhiteSpace(c))
                {
                    if (tag != "") tokens.Add(tag);
                    tag = "";
                    // A & or | that follows the same operator is dropped, so "&&" and "& &" both
                    // give one "&".
                    if (isOperator && !(tokens.Count > 0 && (c == '&' || c == '|') && tokens[tokens.Count - 1] == c.ToString())) tokens.Add(c.ToString());
                }
                else tag += c;
            }
            if (tag != "") tokens.Add(tag);
            return tokens;
        }

        protected string Peek => _position < _tokens.Count ? _tokens[_position] : null;

        protected bool Or(ICollection<string> tags)
        {
            bool result = And(tags);
            while (Peek == "|")
            {
                _position++;
                // The right side is always called even when the result is already known, because
                // that call moves _position past the operand.
                result |= And(tags);
            }
            return result;
        }

        protected bool And(ICollection<string> tags)
        {
            bool result = Not(tags);
            while (Peek == "&")
            {
                _position++;
                result &= Not(tags);
            }
            return result;
        }

        protected bool Not(ICollection<string> tags)
        {
            string token = Peek;
            _position++;
            if (token == "!") return !Not(tags);
            if (token == "(")
            {
                bool result = Or(tags);
                // A closing parenthesis is consumed only if present, so a missing one lets the
                // group run to the end of the tokens.
                if (Peek == ")") _position++;
                return result;
            }
            // Past the end, Peek is null, which gives false.
            return token != null && tags.Contains(token);
        }
    }
}
