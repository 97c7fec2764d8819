// Stand-in for the host platform's sequence helpers: identifiers, the expression language's built-in functions and tokens.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi.Intellisense;

namespace NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi
{
    public static class Utilities
    {
        private static readonly Regex Token = new Regex(@"\s*(?:(?<Number>\d+(?:\.\d*)?(?:[eE][-+]?\d+)?)|(?<Identifier>[A-Za-z_]\w*)|(?<Operator>&&|\|\||[<>=!]=|[-+*/%^<>=!&|~?:,;()\[\]])|(?<Unknown>\S))");

        public static IEnumerable<string> KeywordList() => BuiltInFunctions.Parameters.Keys;

        // Letters, digits and underscores only, not starting with a digit, not a keyword.
        public static string ConvertToValidIdentifier(string name)
        {
            StringBuilder builder = new StringBuilder();
            foreach (char c in name ?? string.Empty)
            {
                builder.Append(char.IsLetterOrDigit(c) && c < 128 ? c : '_');
            }
            string identifier = builder.ToString();
            if (identifier.Length == 0 || char.IsDigit(identifier[0]) || BuiltInFunctions.Parameters.ContainsKey(identifier))
            {
                identifier = "_" + identifier;
            }
            return identifier;
        }

        // The tokens of an expression in order, each as (kind, text): Number, Keyword, Identifier, Operator or Unknown.
        public static List<KeyValuePair<string, string>> ParseExpression(string expression)
        {
            return Token.Matches(expression ?? string.Empty).Select(m =>
            {
                Group group = m.Groups.Cast<Group>().Skip(1).First(g => g.Success);
                string kind = group.Name == "Identifier" && BuiltInFunctions.Parameters.ContainsKey(group.Value) ? "Keyword" : group.Name;
                return new KeyValuePair<string, string>(kind, group.Value);
            }).ToList();
        }

        public static bool IsValidSequenceFile(string path, out Exception exception, bool unused)
        {
            exception = null;
            try
            {
                new RealTimeSequence(path, false);
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }
    }
}
