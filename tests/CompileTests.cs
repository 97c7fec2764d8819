/*
 * Drives the editor's compile command over documents opened from files written into a temporary
 * folder, then checks the compilation results it reports. It also checks that pause, stop and
 * abort are refused while nothing runs. Compile attaches a PropertyChanged handler before it
 * starts the compile, then blocks on a ManualResetEventSlim that is set when CompilationResults
 * changes. Each assertion therefore reads the results only after they have been published. The
 * tests that count results depend on the whole list being in place at that moment.
 */
using System.ComponentModel;
using System.Linq;
using System.Threading;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using NationalInstruments.VeriStand.StimulusEditor.Utilities;
using NationalInstruments.VeriStand.StimulusProfileDefinitionApi;
using Xunit;

namespace NationalInstruments.VeriStand.StimulusEditor.Tests
{
    /// <summary>Jobs 19 and 20: compile of the open documents, and the run buttons' rules.</summary>
    public class CompileTests : TestFiles
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own UI
        /// data object. The document caches and options behind it are still shared across tests.
        /// </summary>
        private readonly StimulusProfileUIData ui = new StimulusProfileUIData();

        /// <summary>Compiles every open document and waits (up to 10 s) for the background worker to finish.</summary>
        private bool Compile()
        {
            using (var done = new ManualResetEventSlim())
            {
                PropertyChangedEventHandler handler = (s, e) =>
                {
                    if (e.PropertyName == "CompilationResults")
                    {
                        done.Set();
                    }
                };
                // The handler is attached before the compile starts, so a CompilationResults
                // change raised before Wait begins still sets the event.
                this.ui.PropertyChanged += handler;
                this.ui.CompileCommandExecuted(null);
                // Wait gives false after 10000 ms without a signal. The caller then fails with
                // "the compile did not end" instead of hanging.
                bool ended = done.Wait(10000);
                // The handler is detached before the using block disposes the event. A later
                // CompilationResults change then cannot reach the disposed ManualResetEventSlim.
                this.ui.PropertyChanged -= handler;
                return ended;
            }
        }

        [Fact]
        public void CompileWithAnUnsavedSequenceEndsAndReportsOnlyItsError()
        {
            // The saved document holds an expression that should compile cleanly. Assert.Single
            // below also fails if it reports anything.
            this.ui.OpenCommandExecuted(this.WriteSequence("clean.nivsseq", null, "count + 1"));
            this.ui.NewSequenceCommandExecuted();
            // The new sequence is second in the list. It has never been saved, so the compile has
            // to cover a document with no file.
            var unsaved = this.ui.Documents[1];
            var body = ((CodeSection)((RealTimeSequence)unsaved.OwnedBaseNode).Code.Children[0]).Body;
            // "y" is not declared in the new sequence, so it should be the one error of the run.
            body.AppendChild(new Expression("y"));

            Assert.True(this.Compile(), "the compile did not end");

            // This fails if the unsaved document is skipped, if it reports twice, or if the clean
            // file adds any result.
            var result = Assert.Single(this.ui.CompilationResults);
            Assert.Equal(CompilationEventCode.UndeclaredIdentifier, result.CompilationEvent.Code);
            Assert.Same(unsaved, result.Node.Document);
        }

        [Fact]
        public void CompileMapsErrorsToTheirDocumentAndNodeOnce()
        {
            // This path is never written, so the sequence's reference and the profile's call step
            // both point at an absent file.
            string missing = System.IO.Path.Combine(this.Dir, "missing.nivsseq");
            this.ui.OpenCommandExecuted(this.WriteSequence("s.nivsseq", missing, "x + x"));
            this.ui.OpenCommandExecuted(this.WriteProfile("p.nivsstimprof", missing));
            var sequence = (StimulusDocumentViewModel)this.ui.Documents[0];
            var profile = (StimulusProfileDocumentViewModel)this.ui.Documents[1];

            Assert.True(this.Compile(), "the compile did not end");

            var results = this.ui.CompilationResults;
            // Every result must be an error; a warning anywhere fails the test.
            Assert.All(results, r => Assert.Equal(CompilationEventType.Error, r.CompilationEvent.EventType));
            // The reference to the missing file, in the sequence.
            var reference = Assert.Single(results, r => r.Node != null && r.Node.OwnedBaseNode is Reference);
            Assert.Equal(CompilationEventCode.FileNotFound, reference.CompilationEvent.Code);
            Assert.Same(sequence, reference.Node.Document);
            // The profile's call step that names the missing file.
            var call = Assert.Single(results, r => r.Node != null && r.Node.OwnedBaseNode is RealTimeSequenceCallStep);
            Assert.Equal(CompilationEventCode.FileNotFound, call.CompilationEvent.Code);
            Assert.Same(profile, call.Node.Document);
            // "x + x" reports the undeclared x twice at one node: the duplicate is dropped.
            var undeclared = Assert.Single(results, r => r.CompilationEvent.Code == CompilationEventCode.UndeclaredIdentifier);
            Assert.Same(sequence, undeclared.Node.Document);
            Assert.IsType<Expression>(undeclared.Node.OwnedBaseNode);
            // The count is 1 (reference) + 1 (call step) + 1 (the undeclared x left after the
            // duplicate is dropped) = 3. A fourth result would mean the same event was kept twice
            // at one node.
            Assert.Equal(3, results.Count);
        }

        [Fact]
        public void CompileReportsEachExpressionThatDoesNotParseAtItsNode()
        {
            // This expression combines assignment, unary minus, a function call, parentheses and
            // multiplication. It must parse, because results from Documents[0] are ruled out
            // below.
            this.ui.OpenCommandExecuted(this.WriteSequence("clean.nivsseq", null, "count = -abs(count) + (count - 1) * 2"));
            // Two '=' signs in a row should not parse.
            this.ui.OpenCommandExecuted(this.WriteSequence("equals.nivsseq", null, "count = = 1"));
            // '#' is not a valid token, so this expression should fail to parse.
            this.ui.OpenCommandExecuted(this.WriteSequence("unknown.nivsseq", null, "count + #"));

            Assert.True(this.Compile(), "the compile did not end");

            var results = this.ui.CompilationResults;
            // There are two results, one for each file that fails to parse. The parseable file
            // adds none.
            Assert.Equal(2, results.Count);
            Assert.All(results, r => Assert.Equal(CompilationEventCode.InvalidExpression, r.CompilationEvent.Code));
            Assert.All(results, r => Assert.IsType<Expression>(r.Node.OwnedBaseNode));
            Assert.DoesNotContain(results, r => r.Node.Document == this.ui.Documents[0]);
        }

        [Fact]
        public void IdleProfileOrSequenceCannotBePausedStoppedOrAborted()
        {
            // Every later state change reaches Application.Current.Dispatcher (WPF): only the idle state is checked here.
            this.ui.NewStimulusProfileCommandExecuted();
            this.ui.NewSequenceCommandExecuted();
            // The profile was created first, so Documents[1] is the sequence. The sequence is
            // checked while idle first.
            this.ui.CurrentDocument = this.ui.Documents[1];
            Assert.False(this.ui.PauseCommandCanExecute() || this.ui.StopCommandCanExecute() || this.ui.AbortCommandCanExecute());

            this.ui.CurrentDocument = this.ui.Documents[0];
            // A profile that has never run must be Inactive, and no pause, stop or abort may be
            // offered in that state.
            Assert.Equal(StepExecutionState.Inactive, ((StimulusProfileDocumentViewModel)this.ui.CurrentDocument).ExecutionStatus);
            Assert.False(this.ui.PauseCommandCanExecute() || this.ui.StopCommandCanExecute() || this.ui.AbortCommandCanExecute());
        }
    }
}
