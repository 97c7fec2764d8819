// Stand-in for the host platform's expression completion data: the built-in functions of the expression language.
using System.Collections.Generic;

namespace NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi.Intellisense
{
    internal static class BuiltInFunctions
    {
        // The built-in functions of the expression language and their parameter names.
        internal static readonly Dictionary<string, string[]> Parameters = new Dictionary<string, string[]>
        {
            { "abs", new[] { "x" } },
            { "sqrt", new[] { "x" } },
            { "exp", new[] { "x" } },
            { "ln", new[] { "x" } },
            { "sin", new[] { "x" } },
            { "cos", new[] { "x" } },
            { "tan", new[] { "x" } },
            { "floor", new[] { "x" } },
            { "ceil", new[] { "x" } },
            { "round", new[] { "x" } },
            { "min", new[] { "x", "y" } },
            { "max", new[] { "x", "y" } },
            { "pow", new[] { "x", "y" } },
        };
    }
}
