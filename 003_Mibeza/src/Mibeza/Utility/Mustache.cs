using System.Text.RegularExpressions;
using System.Collections.Generic;
using Sirenix.Utilities;
 
namespace Mibeza.Utility
{
	public class Mustache
	{
		/// <summary>
		/// Replace tokenize expressions with in a string with matching dictionary values.
		/// When tokinized expressions don't match, replacement is omited.
		/// 
		/// Example: Replace("This {{name}} isn't quiet {{color}} enough?", new Dictionary<string, string> { { "name", "statement" });
		/// </summary>
		/// <param name="expression">Expression to perfrom replacement on</param>
		/// <param name="replacements">Key/value pairs to perform replacements with</param>
		public static string Replace(string expression, Dictionary<string, string> replacements)
		{
			// Null or whitespace-only input is returned unchanged.
			if (expression.IsNullOrWhitespace())
			{
				return expression;
			}
 
			// Spaces are allowed inside the braces, and names may hold word characters, dots and
			// hyphens, so "{{ user.name }}" looks up "user.name".
			var tokenExpression = new Regex(@"{{\s*[\w\.-]+\s*}}");
			var tokenNameExpression = new Regex(@"[\w\.-]+");
 
			var matches = tokenExpression.Matches(expression);
			var replaced = false;
 
			foreach (Match match in matches)
			{
				var matchToken = tokenNameExpression.Match(match.Value);
 
				if (replacements.ContainsKey(matchToken.Value))
				{
					// Replaces every occurrence of this exact token text, including repeats and
					// ones with other spacing already matched.
					expression = expression.Replace(match.Value, replacements[matchToken.Value]);
					replaced = true;
				}
			}
 
			// Recursion stops once a pass replaces nothing, so unknown tokens stay in the text. A
			// value must not bring back its own token, or the calls never end.
			if (!replaced)
			{
				return expression;
			}
 
			// Try another round which will attempt to match tokens that are added from replacement expressions
			return Replace(expression, replacements);
		}
	}
}
