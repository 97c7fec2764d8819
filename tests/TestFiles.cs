using System;
using System.IO;
using NationalInstruments.VeriStand.Data;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using NationalInstruments.VeriStand.StimulusProfileDefinitionApi;
using Xunit;

// The program keeps shared singletons (options, document caches, the untitled counter): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NationalInstruments.VeriStand.StimulusEditor.Tests
{
    /// <summary>A temporary folder per test class, holding the input files the tests write.</summary>
    public abstract class TestFiles : IDisposable
    {
        protected readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "spe-tests-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(this.Dir, true);
        }

        /// <summary>A sequence file with one local variable and, when given, a reference and an expression.</summary>
        protected string WriteSequence(string name, string referencePath = null, string expression = null)
        {
            var sequence = new RealTimeSequence();
            sequence.Variables.LocalVariables.AddLocalVariable(new LocalDeclaration("count", new DoubleValue(1)));
            if (referencePath != null)
            {
                sequence.References.AddReference(new Reference("sub", referencePath));
            }

            if (expression != null)
            {
                ((CodeSection)sequence.Code.Children[0]).Body.AppendChild(new Expression(expression));
            }

            string path = Path.Combine(this.Dir, name);
            sequence.SaveSequence(path);
            return path;
        }

        /// <summary>A profile file with one step that calls the given sequence.</summary>
        protected string WriteProfile(string name, string sequencePath)
        {
            var profile = new StimulusProfile();
            profile.AppendChild(new RealTimeSequenceCallStep(sequencePath));
            string path = Path.Combine(this.Dir, name);
            profile.SaveStimulusProfile(path);
            return path;
        }
    }
}
