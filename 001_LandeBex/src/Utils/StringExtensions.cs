/*
 * Trims that take a string: TrimEnd drops one trailing copy, so "x+#+#" becomes "x+#", while
 * TrimStart drops every leading copy.
 */
using System;
using System.Collections.Generic;

namespace LandeBex.Utils
{
    public static class StringExtensions
    {
		public static string TrimEnd(this string source, string value)
		{
			if (string.IsNullOrEmpty(value) || !source.EndsWith(value))
			{
				return source;
			}
			else
			{
				// When the string ends with value, LastIndexOf finds that trailing copy: "ab+#"
				// with "+#" gives index 2, leaving "ab".
				return source.Remove(source.LastIndexOf(value));
			}
		}

		public static string TrimStart(this string source, string value)
		{
			if (string.IsNullOrEmpty(value) || !source.StartsWith(value)) return source;
			string result = source;
			// Repeats, so "ababx" with "ab" gives "x".
			while (result.StartsWith(value))
			{
				result = result.Substring(value.Length);
			}
			return result;
		}
	}
}
