/*
 * Parses JSON by recursive descent over one cursor, pos, which each helper takes by ref and leaves
 * just past what it read. ParseNode picks the value kind from its first character and calls itself
 * for nested values, ParseString reads quoted text, and Consume and SkipWhitespace step over
 * punctuation and blanks. Errors come from Error as FormatExceptions naming the position.
 */
using System;
using System.Globalization;
using System.Text;

namespace UltimateUtilities
{
    /// <summary>
    /// Reads JSON text into a tree of <see cref="JSONNode"/>s.
    /// </summary>
    public static class JSON
    {
        #region Parsing

        /// <summary>
        /// Parses JSON text: objects give <see cref="JSONClass"/>, arrays <see cref="JSONArray"/>, strings,
        /// numbers, true/false and null <see cref="JSONData"/>. Malformed text throws a FormatException.
        /// </summary>
        public static JSONNode Parse(string text)
        {
            int pos = 0;
            JSONNode node = ParseNode(text, ref pos);
            SkipWhitespace(text, ref pos);
            // Only whitespace may follow the root value, so "1 2" throws at position 2.
            if (pos < text.Length)
                throw Error("unexpected text", pos);
            return node;
        }

        private static JSONNode ParseNode(string text, ref int pos)
        {
            SkipWhitespace(text, ref pos);
            if (pos >= text.Length)
                throw Error("unexpected end", pos);
            char c = text[pos];
            if (c == '{')
            {
                JSONClass jc = new JSONClass();
                pos++;
                // Consume skips whitespace first, so "{ }" is an empty object.
                if (!Consume(text, ref pos, '}'))
                {
                    do
                    {
                        SkipWhitespace(text, ref pos);
                        if (pos >= text.Length || text[pos] != '"')
                            throw Error("key expected", pos);
                        string key = ParseString(text, ref pos);
                        if (!Consume(text, ref pos, ':'))
                            throw Error("':' expected", pos);
                        // A repeated key goes through the indexer setter, so the later value
                        // replaces the earlier one.
                        jc[key] = ParseNode(text, ref pos);
                    }
                    while (Consume(text, ref pos, ','));
                    if (!Consume(text, ref pos, '}'))
                        throw Error("'}' expected", pos);
                }
                return jc;
            }
            if (c == '[')
            {
                JSONArray ja = new JSONArray();
                pos++;
                if (!Consume(text, ref pos, ']'))
                {
                    do
                    {
                        // A trailing comma, as in "[1,]", reaches ParseNode at ']'; ']' ends the
                        // token at once, so the token is empty and throws "bad value ''".
                        ja.Add(ParseNode(text, ref pos));
                    }
                    while (Consume(text, ref pos, ','));
                    if (!Consume(text, ref pos, ']'))
                        throw Error("']' expected", pos);
                }
                return ja;
            }
            if (c == '"')
                return new JSONData(ParseString(text, ref pos), true);

            int start = pos;
            // A bare token runs up to structural punctuation, a quote or a space, tab, CR or LF,
            // so in "12}" the token is "12".
            while (pos < text.Length && "{}[],:\" \t\r\n".IndexOf(text[pos]) < 0)
                pos++;
            string token = text.Substring(start, pos - start);
            double number;
            if (token == "null")
                return new JSONData(null, false);
            if (token == "true" || token == "false"
                || double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return new JSONData(token, false);
            throw Error("bad value '" + token + "'", start);
        }

        private static string ParseString(string text, ref int pos)
        {
            StringBuilder sb = new StringBuilder();
            // pos starts on the opening quote.
            pos++;
            while (pos < text.Length && text[pos] != '"')
            {
                char c = text[pos++];
                // A backslash that is the last character is kept as is; the loop then ends and
                // "unterminated string" is thrown.
                if (c == '\\' && pos < text.Length)
                {
                    c = text[pos++];
                    // Any other escaped character, such as a quote, a backslash or a slash, stands
                    // for itself.
                    switch (c)
                    {
                        case 'n': c = '\n'; break;
                        case 'r': c = '\r'; break;
                        case 't': c = '\t'; break;
                        case 'b': c = '\b'; break;
                        case 'f': c = '\f'; break;
                        case 'u':
                            if (pos + 4 > text.Length)
                                throw Error("bad \\u escape", pos);
                            // Exactly four hex digits follow; if they are not hex, int.Parse
                            // throws its own FormatException without a position.
                            c = (char)int.Parse(text.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                            pos += 4;
                            break;
                    }
                }
                sb.Append(c);
            }
            if (pos >= text.Length)
                throw Error("unterminated string", pos);
            // Steps past the closing quote.
            pos++;
            return sb.ToString();
        }

        private static bool Consume(string text, ref int pos, char c)
        {
            SkipWhitespace(text, ref pos);
            // The cursor moves only on a match, so a failed Consume leaves pos on the next
            // non-blank character.
            if (pos < text.Length && text[pos] == c)
            {
                pos++;
                return true;
            }
            return false;
        }

        private static void SkipWhitespace(string text, ref int pos)
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                pos++;
        }

        private static FormatException Error(string what, int pos)
        {
            // The exception is returned rather than thrown, so callers write "throw Error(...)".
            return new FormatException("JSON parse error at " + pos + ": " + what);
        }

        #endregion
    }
}
