// Stand-in for the host platform's real-time sequence document: variables, references and code, read from and written to a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NationalInstruments.VeriStand.Data;

namespace NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi
{
    // Children: Variables, References, Code.
    public class RealTimeSequence : RootNode
    {
        public RealTimeSequence() : this("Pass", new BooleanValue(false))
        {
        }

        public RealTimeSequence(string returnVariableName, DataValue returnDefault)
        {
            AppendChild(new Variables());
            AppendChild(new References());
            AppendChild(new Code());
            Variables.ReplaceChild(Variables.ReturnType, new ReturnDeclaration(returnVariableName, returnDefault));
        }

        // Reads a sequence (or a sequence template) file.
        public RealTimeSequence(string path, bool unused = false)
        {
            NodeXml.Load(this, path);
            FilePath = path;
        }

        public RealTimeSequence(RealTimeSequence copy) : base(copy)
        {
        }

        public Variables Variables => ChildAt<Variables>(0);

        public References References => ChildAt<References>(1);

        public Code Code => ChildAt<Code>(2);

        public void SaveSequence(string path)
        {
            NodeXml.Save(this, path);
            FilePath = path;
        }

        // The full paths of the sequences this sequence references.
        public IEnumerable<string> FindAllCalledSubsequencePaths()
        {
            return References.Children.Cast<Reference>().Select(r => ResolvePath(FilePath, r.Path)).ToList();
        }

        // A path relative to the folder of the file at sequencePath (or to the current folder) made full.
        internal static string ResolvePath(string sequencePath, string path)
        {
            string folder = string.IsNullOrEmpty(sequencePath) ? Directory.GetCurrentDirectory() : Path.GetDirectoryName(Path.GetFullPath(NodeXml.LocalPath(sequencePath)));
            return Path.GetFullPath(Path.Combine(folder, NodeXml.LocalPath(path)));
        }
    }

    // The code sections of a sequence. Children: the main section, then CleanUp.
    public class Code : BaseNode
    {
        public Code()
        {
            AppendChild(new CodeSection());
            AppendChild(new CleanUp());
        }
    }

    public class References : BaseNode
    {
        public void AddReference(Reference reference) => AppendChild(reference);

        protected override bool AcceptsChild(Type childType) => typeof(Reference).IsAssignableFrom(childType);
    }

    // Another sequence this one calls by its alias.
    public class Reference : BaseNode
    {
        private string alias = string.Empty;
        private string path = string.Empty;

        public Reference()
        {
        }

        public Reference(string alias, string path)
        {
            this.alias = alias;
            this.path = path;
        }

        public Reference(Reference copy) : base(copy)
        {
        }

        [PropertyUIDisplay("Alias")]
        public string Alias
        {
            get => alias;
            set => Set(ref alias, value);
        }

        [PropertyUIDisplay("Path"), PathString(".nivsseq", "Real-Time Sequence")]
        public string Path
        {
            get => path;
            set => Set(ref path, value);
        }
    }
}
