using System;
using System.Text.RegularExpressions;

namespace AlreTor
{
	/// <summary>
	/// Wildcards
	/// </summary>
	public class Wildcard : Regex
	{
		/// <summary>
		/// Creer set wildcard
		/// </summary>
		/// <param name="pattern"></param>
		public Wildcard(string pattern) : base(WildcardToRegex(pattern)) { }

		/// <summary>
		/// nog meer wildcard
		/// </summary>
		/// <param name="pattern"></param>
		/// <param name="options"></param>
		public Wildcard(string pattern, RegexOptions options) : base(WildcardToRegex(pattern), options) {}

		/// <summary>
        /// en nog meer wildcard
		/// </summary>
		/// <param name="pattern"></param>
		/// <returns></returns>
		public	static String WildcardToRegex(string pattern)
		{
			return "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
		}
	}
}
