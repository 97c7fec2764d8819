// Stand-in for the host platform's sequence compiler: checks a sequence tree and reports what it finds as events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi
{
    public enum CompilationEventType
    {
        Message,
        Warning,
        Error
    }

    public enum CompilationEventCode
    {
        FileNotFound = 1001,
        InvalidFile = 1002,
        DuplicateIdentifier = 1003,
        UndeclaredIdentifier = 1004,
        EmptyExpression = 1005,
        InvalidExpression = 1006
    }

    public class CompilationEvent
    {
        internal CompilationEvent(CompilationEventType type, CompilationEventCode code, string message, string sourceFile, BaseNode node)
        {
            EventType = type;
            Code = code;
            Message = message;
            SourceFile = sourceFile;
            SourceNodePath = node == null ? new int[0] : node.NodePath().ToArray();
        }

        public CompilationEventType EventType { get; }

        public CompilationEventCode Code { get; }

        public string Message { get; }

        public string SourceFile { get; private set; }

        // The child indexes from the root down to the node the event is about.
        public IEnumerable<int> SourceNodePath { get; }

        public void SetSourceFile(string sourceFile) => SourceFile = sourceFile;

        public override string ToString() => EventType + " " + (int)Code + ": " + Message;
    }

    public class StimulusProfileCompilationException : Exception
    {
        public StimulusProfileCompilationException(CompilationEvent[] events) : base(string.Join(Environment.NewLine, events.Select(e => e.ToString())))
        {
            Events = events;
        }

        public CompilationEvent[] Events { get; set; }
    }

    // Compiles the sequence at a path (an open, loaded copy first) and the sequences it references; throws with the events when there are errors.
    public class Compiler
    {
        private readonly List<CompilationEvent> events = new List<CompilationEvent>();
        private readonly HashSet<string> compiled = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, RealTimeSequence> loaded;

        public Compiler(string path, bool unused, Dictionary<string, RealTimeSequence> loadedSequences, object unused2, bool unused3) : this(loadedSequences)
        {
            RealTimeSequence sequence = Open(path, path, null);
            if (sequence != null)
            {
                Compile(sequence, path);
            }
            if (events.Any(e => e.EventType == CompilationEventType.Error))
            {
                throw new StimulusProfileCompilationException(events.ToArray());
            }
        }

        // For other documents' checks (a profile's call steps): Open reports unreadable sequence files into Events.
        internal Compiler(Dictionary<string, RealTimeSequence> loadedSequences)
        {
            loaded = loadedSequences ?? new Dictionary<string, RealTimeSequence>();
        }

        public IEnumerable<CompilationEvent> CompilationEvents => events;

        internal List<CompilationEvent> Events => events;

        // The sequence at a path, or null with an error event about the node that names it.
        internal RealTimeSequence Open(string path, string sourceFile, BaseNode node)
        {
            if (loaded.TryGetValue(path, out RealTimeSequence sequence))
            {
                return sequence;
            }
            if (!File.Exists(NodeXml.LocalPath(path)))
            {
                events.Add(new CompilationEvent(CompilationEventType.Error, CompilationEventCode.FileNotFound, "The sequence file " + path + " does not exist.", sourceFile, node));
                return null;
            }
            try
            {
                return new RealTimeSequence(path, false);
            }
            catch (Exception e)
            {
                events.Add(new CompilationEvent(CompilationEventType.Error, CompilationEventCode.InvalidFile, "The sequence file " + path + " cannot be read: " + e.Message, sourceFile, node));
                return null;
            }
        }

        internal void Compile(RealTimeSequence sequence, string path)
        {
            if (!compiled.Add(Path.GetFullPath(NodeXml.LocalPath(path))))
            {
                return;
            }
            HashSet<string> names = new HashSet<string>(Utilities.KeywordList()) { "true", "false" };
            foreach (BaseNode node in sequence.Variables.Descendants().Concat(sequence.References.Children))
            {
                string name = (node as AbstractDeclaration)?.Identifier ?? (node as Reference)?.Alias;
                if (!string.IsNullOrEmpty(name) && !names.Add(name))
                {
                    events.Add(new CompilationEvent(CompilationEventType.Error, CompilationEventCode.DuplicateIdentifier, "The name " + name + " is declared more than once.", path, node));
                }
            }
            names.UnionWith(sequence.Code.Descendants().OfType<VariableLoop>().Select(l => l.LoopVariable));
            foreach (Expression expression in sequence.Code.Descendants().OfType<Expression>())
            {
                List<KeyValuePair<string, string>> tokens = Utilities.ParseExpression(expression.ExpressionString);
                int next = 0;
                if (string.IsNullOrWhiteSpace(expression.ExpressionString))
                {
                    events.Add(new CompilationEvent(expression.Parent is Block ? CompilationEventType.Warning : CompilationEventType.Error, CompilationEventCode.EmptyExpression, "The expression is empty.", path, expression));
                }
                else if (!Parses(tokens, ref next, null))
                {
                    events.Add(new CompilationEvent(CompilationEventType.Error, CompilationEventCode.InvalidExpression, "The expression does not parse.", path, expression));
                }
                foreach (KeyValuePair<string, string> token in tokens.Where(t => t.Key == "Identifier" && !names.Contains(t.Value)))
                {
                    events.Add(new CompilationEvent(CompilationEventType.Error, CompilationEventCode.UndeclaredIdentifier, "The name " + token.Value + " is not declared.", path, expression));
                }
            }
            foreach (Reference reference in sequence.References.Children.Cast<Reference>())
            {
                string referencedPath = RealTimeSequence.ResolvePath(path, reference.Path);
                RealTimeSequence referenced = Open(referencedPath, path, reference);
                if (referenced != null)
                {
                    Compile(referenced, referencedPath);
                }
            }
        }

        // Reads tokens from next on: prefix -, ! or ~, an operand (a number, a name or a parenthesised expression) with its
        // calls f(a, b) or f() and indexes a[i], then a binary operator and again, then the closing token (null: the end).
        private static bool Parses(List<KeyValuePair<string, string>> tokens, ref int next, string close)
        {
            while (Is(tokens, next, "-", "!", "~"))
            {
                next++;
            }
            bool named = !Is(tokens, next, "(");
            if (named && (next == tokens.Count || tokens[next].Key == "Operator" || tokens[next++].Key == "Unknown"))
            {
                return false;
            }
            while (Is(tokens, next, "(", "["))
            {
                string inner = tokens[next++].Value == "(" ? ")" : "]";
                if (named && inner == ")" && Is(tokens, next, ")"))
                {
                    next++;
                }
                else if (!Parses(tokens, ref next, inner))
                {
                    return false;
                }
            }
            if (next < tokens.Count && tokens[next].Key == "Operator" && !"()[]!~".Contains(tokens[next].Value) && (close != null || tokens[next].Value != ","))
            {
                next++;
                return Parses(tokens, ref next, close);
            }
            return close == null ? next == tokens.Count : Is(tokens, next++, close);
        }

        private static bool Is(List<KeyValuePair<string, string>> tokens, int index, params string[] texts) => index < tokens.Count && texts.Contains(tokens[index].Value);
    }
}
