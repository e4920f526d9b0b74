/*
 * Adds spaces to identifier-like strings in two ways: one splits at lower-to-upper changes and
 * before the last capital of an acronym, never next to a dash; the other spaces before every
 * uppercase letter except the first character.
 */
using System;
using System.Text;
using System.Linq;

namespace SOLVEREN
{
	public static class StringExtensions
	{
		/// <summary>
		/// Reused by every call and cleared at its start.
		/// </summary>
		private static readonly StringBuilder k_StringBuilder = new StringBuilder();

		public static string SOLVERENInsertSpacesBetweenWords(this string str)
		{
			if (string.IsNullOrEmpty(str))
				return string.Empty;

			k_StringBuilder.Length = 0;
			k_StringBuilder.Append(str[0]);
			var strLength = str.Length;
			for (var i = 0; i < strLength - 1; i++)
			{
				var prevCh = str[i];
				var ch = str[i + 1];

				var prevIsLower = char.IsLower(prevCh);
				var prevIsDash = prevCh == '-';
				var isLower = char.IsLower(ch);
				var isDash = ch == '-';
				var split = prevIsLower && !isLower && !prevIsDash && !isDash;
				if(i + 2 < strLength)
				{
					var nextIsLower = char.IsLower(str[i + 2]);
					// For "HTTPServer", the triple P,S,e splits before S, giving "HTTP Server";
					// "myValue" splits at y,V.
					split |= !prevIsLower && !isLower && nextIsLower && !prevIsDash && !isDash;
				}

				if(split)
					k_StringBuilder.Append(' ');

				k_StringBuilder.Append(ch);
			}
			return k_StringBuilder.ToString();
		}

        public static string SpaceBeforeCapital(this string Input)
        {
			string str = Input;
			// "ABc" becomes "A Bc"; digits and lowercase letters never get a space.
			return new String(str.SelectMany((c, i) => i > 0 && Char.IsUpper(c) ? new Char[] { ' ', c } : new Char[] { c }).ToArray());
        }
	}
}
