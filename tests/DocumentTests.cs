/*
 * Exercises new, open, New from Template, save, variable and reference edits through
 * StimulusProfileUIData and the document caches. Each check looks at the open-documents list and
 * at display names, where a trailing '*' marks unsaved changes. Saves are checked by reading the
 * files back into new RealTimeSequence and StimulusProfile objects. Input files come from the
 * TestFiles helpers in a temporary folder for each class instance. Options and caches are
 * process-wide, so a test that changes an option restores it in a finally block.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.Data;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using NationalInstruments.VeriStand.StimulusEditor.Utilities;
using NationalInstruments.VeriStand.StimulusProfileDefinitionApi;
using Xunit;

namespace NationalInstruments.VeriStand.StimulusEditor.Tests
{
    /// <summary>Jobs 7-10, 14 and 15: new, open, template, save, variables, references, through StimulusProfileUIData and the caches.</summary>
    public class DocumentTests : TestFiles
    {
        private readonly StimulusProfileUIData ui = new StimulusProfileUIData();

        private static bool IsRecent(string path)
        {
            // MostRecentFiles is one comma-separated string. A path counts as recent only if it
            // equals one of the entries exactly.
            return SPEOptions.Instance.MostRecentFiles.Split(',').Contains(path);
        }

        [Fact]
        public void NewSequenceAndProfileOpenAsNumberedUntitledDocuments()
        {
            this.ui.NewSequenceCommandExecuted();
            this.ui.NewStimulusProfileCommandExecuted();

            var sequence = Assert.IsType<StimulusDocumentViewModel>(this.ui.Documents[0]);
            var profile = Assert.IsType<StimulusProfileDocumentViewModel>(this.ui.Documents[1]);
            Match first = Regex.Match(sequence.FileName, @"^Untitled (\d+)\.nivsseq$");
            Match second = Regex.Match(profile.FileName, @"^Untitled (\d+)\.nivsstimprof$");
            Assert.True(first.Success && second.Success, sequence.FileName + " / " + profile.FileName);
            // The untitled counter is shared by both document kinds and by earlier tests, so only
            // the order is checked. For example, "Untitled 3.nivsseq" followed by "Untitled
            // 4.nivsstimprof" passes.
            Assert.True(int.Parse(second.Groups[1].Value) > int.Parse(first.Groups[1].Value));
            // A new document counts as unsaved, so its display name is the file name with '*'
            // appended.
            Assert.Equal(sequence.FileName + "*", sequence.DisplayName);
            Assert.True(Caches.Instance.Stimulus.IsDocumentLoaded(sequence));
            Assert.True(Caches.Instance.StimulusProfile.IsDocumentLoaded(profile));

            // The current document picks the built-in functions palette of its kind.
            this.ui.CurrentDocument = profile;
            Assert.Equal(StimulusProfileUIData.GetString(ResXKeys.BuiltInExpressions_Profile), this.ui.BuiltInFunctionsPaletteTitle);
            this.ui.CurrentDocument = sequence;
            Assert.Equal(StimulusProfileUIData.GetString(ResXKeys.BuiltInExpressions_Sequence), this.ui.BuiltInFunctionsPaletteTitle);
        }

        [Fact]
        public void SequenceOpensEditsSavesAndIsSelectedWhenOpenedAgain()
        {
            string path = this.WriteSequence("in.nivsseq");
            this.ui.OpenCommandExecuted(path);
            var doc = Assert.IsType<StimulusDocumentViewModel>(Assert.Single(this.ui.Documents));
            Assert.Equal("in.nivsseq", doc.DisplayName);
            Assert.True(IsRecent(path));
            // The test uses entry 2 as the local-variables node, since its only child is the count
            // declaration that WriteSequence writes.
            var locals = doc.VariablesAsList[2];
            Assert.Equal("count", ((LocalDeclaration)Assert.Single(locals.Children).OwnedBaseNode).Identifier);

            // An edit of the tree marks the document unsaved; Save writes it and clears the mark.
            ((LocalVariables)locals.OwnedBaseNode).AddLocalVariable(new LocalDeclaration("total", new DoubleValue(2)));
            // The variable was added on the model, not through the view model, yet the title still
            // gains its '*'.
            Assert.Equal("in.nivsseq*", doc.DisplayName);
            this.ui.CurrentDocument = doc;
            // Save acts on the current document, which is why the document is made current first.
            this.ui.SaveCommandExecuted();
            Assert.Equal("in.nivsseq", doc.DisplayName);
            // Reading the file back into a new object proves the write reached the disk, not just
            // the in-memory tree.
            var saved = new RealTimeSequence(path);
            Assert.Equal(new[] { "count", "total" }, saved.Variables.LocalVariables.Children.Cast<LocalDeclaration>().Select(l => l.Identifier));

            // Opening the open file again selects it and adds nothing.
            this.ui.NewSequenceCommandExecuted();
            // Another document is made current first, so the check below shows that reopening
            // moves the selection.
            this.ui.CurrentDocument = this.ui.Documents[1];
            this.ui.OpenCommandExecuted(path);
            Assert.Same(doc, this.ui.CurrentDocument);
            Assert.Equal(2, this.ui.Documents.Count);
        }

        [Fact]
        public void ProfileOpensEditsAndSavesWithSaveAll()
        {
            // The referenced a.nivsseq is never written; opening the profile must not depend on
            // that file existing.
            string path = this.WriteProfile("in.nivsstimprof", "a.nivsseq");
            this.ui.OpenCommandExecuted(path);
            var doc = Assert.IsType<StimulusProfileDocumentViewModel>(Assert.Single(this.ui.Documents));
            Assert.Equal("in.nivsstimprof", doc.DisplayName);
            Assert.Equal("a.nivsseq", ((RealTimeSequenceCallStep)Assert.Single(doc.Children).OwnedBaseNode).SequencePath);

            doc.OwnedBaseNode.AppendChild(new RealTimeSequenceCallStep("b.nivsseq"));
            Assert.True(doc.UnsavedChanges);
            // SaveAll is expected to return true once every unsaved document has been written.
            Assert.True(this.ui.SaveAllCommandExecuted());
            Assert.Equal("in.nivsstimprof", doc.DisplayName);
            Assert.True(IsRecent(path));
            var saved = new StimulusProfile(path);
            // The appended step comes after the original one in the saved file, so order is
            // preserved.
            Assert.Equal(new[] { "a.nivsseq", "b.nivsseq" }, saved.Children.Cast<RealTimeSequenceCallStep>().Select(s => s.SequencePath));
        }

        [Fact]
        public void DeletedVariableLeavesTheTreeAndMarksTheDocumentUnsaved()
        {
            this.ui.OpenCommandExecuted(this.WriteSequence("in.nivsseq"));
            var doc = Assert.IsType<StimulusDocumentViewModel>(Assert.Single(this.ui.Documents));
            var locals = doc.VariablesAsList[2];

            // The node is removed through its view model; the next line checks that the model's
            // list is emptied too.
            Assert.Single(locals.Children).Remove();
            Assert.Empty(locals.Children);
            Assert.Empty(((RealTimeSequence)doc.OwnedBaseNode).Variables.LocalVariables.Children);
            Assert.True(doc.UnsavedChanges);
        }

        [Fact]
        public void ReturnValueShowsItsLabelOnce()
        {
            this.ui.OpenCommandExecuted(this.WriteSequence("in.nivsseq"));
            var doc = Assert.IsType<StimulusDocumentViewModel>(Assert.Single(this.ui.Documents));
            var declaration = ((RealTimeSequence)doc.OwnedBaseNode).Variables.ReturnType;
            var returnValue = doc.FindBaseNodeViewModelFromOwnedNodeDeep(declaration);

            declaration.Identifier = "Pass";
            declaration.DefaultValue = new BooleanValue(false);
            // The name and the new default both appear, and the "Return Value" label appears only
            // once.
            Assert.Equal("Return Value Pass = false", returnValue.DisplayName);
        }

        [Fact]
        public void TemplateOpensAsUnsavedUntitledDocument()
        {
            string path = this.WriteSequence("t.nivsseqt");

            // The step after the New from Template file dialog.
            this.ui.OpenDocumentHelper(true, path);

            var doc = Assert.IsType<StimulusDocumentViewModel>(Assert.Single(this.ui.Documents));
            // The document has no file path, so it is not tied to the template file.
            Assert.Null(doc.DocumentFilePath);
            Assert.Matches(@"^Untitled \d+\.nivsseq\*$", doc.DisplayName);
            // Instantiating a template does not add it to the recent files.
            Assert.False(IsRecent(path));
            Assert.Equal("count", ((LocalDeclaration)Assert.Single(doc.VariablesAsList[2].Children).OwnedBaseNode).Identifier);
        }

        [Fact]
        public void OpenCommandRoutesByExtension()
        {
            // A template named on Open (not New from Template) opens as itself, keeping its path.
            string template = this.WriteSequence("t.nivsseqt");
            this.ui.OpenCommandExecuted(template);
            // Opened this way, the template keeps its own path.
            Assert.Equal(template, Assert.Single(this.ui.Documents).DocumentFilePath);

            // A name tagged with '*' (an unsaved document's title) selects that open document.
            this.ui.NewStimulusProfileCommandExecuted();
            DocumentViewModel profile = this.ui.Documents[1];
            this.ui.CurrentDocument = this.ui.Documents[0];
            // An unsaved new profile's title ends in '*', for example "Untitled 5.nivsstimprof*".
            // Passing that title to Open selects the document instead of reading a file.
            this.ui.OpenCommandExecuted(profile.DisplayName);
            Assert.Same(profile, this.ui.CurrentDocument);
            Assert.Equal(2, this.ui.Documents.Count);
        }

        [Fact]
        public void LicenceStandInRefusesTheCommands()
        {
            this.ui.NewStimulusProfileCommandExecuted();
            // A current document is set, so each refusal below happens with a document present.
            this.ui.CurrentDocument = this.ui.Documents[0];

            Assert.False(this.ui.NewSequenceCommandCanExecute());
            Assert.False(this.ui.NewStimulusProfileCommandCanExecute());
            Assert.False(this.ui.NewSequenceFromTemplateCommandCanExecute());
            Assert.False(this.ui.SaveCommandCanExecute());
            Assert.False(this.ui.SaveAllCommandCanExecute());
            Assert.False(this.ui.CloseAllCommandCanExecute());
            Assert.False(this.ui.CompileCommandCanExecute());
            Assert.False(this.ui.RunCommandCanExecute());
            Assert.False(this.ui.RunSingleStepCommandCanExecute());
            // The current document itself reports no valid licence.
            Assert.False(this.ui.CurrentDocument.HasValidLicense);
        }

        [Fact]
        public void AddedReferenceMarksUnsavedAndJoinsTheCompletionList()
        {
            string sub = this.WriteSequence("sub.nivsseq");
            this.ui.OpenCommandExecuted(this.WriteSequence("main.nivsseq"));
            var doc = (StimulusDocumentViewModel)this.ui.Documents[0];
            Assert.False(doc.UnsavedChanges);

            // What Add Reference does once its file dialog has given a file.
            ((RealTimeSequence)doc.OwnedBaseNode).References.AddReference(new Reference("sub", sub));

            // Adding the reference to the model alone is enough to mark the document unsaved.
            Assert.True(doc.UnsavedChanges);
            // The reference's name "sub" becomes a completion item whose operation calls the
            // referenced sequence.
            VSenseData call = Assert.Single(doc.VSenseSequenceItems, item => item.Name == "sub");
            Assert.Equal(Op.CallReferencedSequence, call.Op);
        }

        [Fact]
        public void CacheCountsReferencesAndFindsByPathAndName()
        {
            string path = this.WriteSequence("c.nivsseq");
            var cache = Caches.Instance.Stimulus;
            // A path is not loaded before its first fetch.
            Assert.False(cache.IsDocumentLoaded(path));

            StimulusDocumentViewModel doc = cache.GetDocument(path);
            Assert.Equal(path, doc.DocumentFilePath);
            Assert.Same(doc, cache.GetDocument(path));
            // A bare file name finds the document already loaded from the full path.
            Assert.Same(doc, cache.GetDocument("c.nivsseq"));
            Assert.Same(doc, Caches.Instance.GetDocumentViewModel("c.nivsseq"));
            // A file that does not exist gives null instead of a document.
            Assert.Null(cache.GetDocument(Path.Combine(this.Dir, "missing.nivsseq")));
            // The ".txt" extension belongs to no cache, so the lookup gives null.
            Assert.Null(Caches.Instance.GetDocumentViewModel(Path.Combine(this.Dir, "c.txt")));

            // Four fetches: three releases leave it cached (the last release disposes it, which needs WPF).
            cache.ReleaseDocument(doc);
            cache.ReleaseDocument(doc);
            cache.ReleaseDocument(doc);
            // There were four fetches (three GetDocument calls and one GetDocumentViewModel) and
            // three releases. That leaves one hold, so the document stays loaded.
            Assert.True(cache.IsDocumentLoaded(doc));
            Assert.True(cache.IsDocumentLoaded(path));
        }

        [Fact]
        public void SelectedNodesAreGatheredOnceFromTheWholeTree()
        {
            this.ui.OpenCommandExecuted(this.WriteSequence("in.nivsseq"));
            var doc = Assert.IsType<StimulusDocumentViewModel>(Assert.Single(this.ui.Documents));
            // The selection is cleared first, so only the two nodes selected below can be
            // gathered.
            doc.DeselectAllNodes();
            var variables = doc.FindBaseNodeViewModelFromOwnedNodeDeep(((RealTimeSequence)doc.OwnedBaseNode).Variables);
            var count = Assert.Single(doc.VariablesAsList[2].Children);

            // A selected child of the document, and a selected node below the unselected locals.
            variables.IsSelectedCustomBaseNodeViewModel = true;
            count.IsSelectedCustomBaseNodeViewModel = true;
            // The parent comes before the descendant. Count is found even though the locals node
            // between them is not selected, and each node appears once.
            Assert.Equal(new[] { variables, count }, doc.GetSelectedBaseNodeViewModelsRecursively());
        }

        [Fact]
        public void ReferenceMovedToAOneDimensionalChannelBecomesAWaveform()
        {
            this.ui.OpenCommandExecuted(this.WriteSequence("in.nivsseq"));
            var doc = (StimulusDocumentViewModel)this.ui.Documents[0];
            // The reference starts as a scalar, before its channel is moved to a one-dimensional
            // one.
            var reference = new ChannelReferenceDeclaration("speed", new SystemDefinitionChannelResource("Targets/Controller/Speed"), ChannelSizeType.Scalar);
            ((RealTimeSequence)doc.OwnedBaseNode).Variables.ChannelReferences.AddChannelReference(reference);
            // Entry 3 of the variables list holds the channel references.
            Assert.IsType<ChannelReferenceDeclarationViewModel>(Assert.Single(doc.VariablesAsList[3].Children));

            // The shared option is saved here, so the finally block can put it back for the tests
            // that follow.
            string sdf = SPEOptions.Instance.MostRecentProjectOrSdfFile;
            // This points the option at the example system definition in the Examples folder under
            // the test's base directory.
            SPEOptions.Instance.MostRecentProjectOrSdfFile = Path.Combine(System.AppContext.BaseDirectory, "Examples", "Example.nivssdf");
            try
            {
                // The 1x64 channel, as a reference created from it would be.
                reference.Channel.Channel = "Targets/Controller/Spectrum";
                // Assigning the channel path makes the reference's type follow the new channel, a
                // 1x64 channel here, so it becomes a waveform.
                Assert.Equal(ChannelSizeType.Waveform, reference.ChannelType);
            }
            finally
            {
                SPEOptions.Instance.MostRecentProjectOrSdfFile = sdf;
            }
        }

        /// <summary>
        /// This view model has no owned node; only its display name is supplied.
        /// </summary>
        private class NodelessViewModel : ViewModelBase<INotifyPropertyChanged>
        {
            public override string DisplayName => string.Empty;
        }

        [Fact]
        public void ViewModelBuiltWithoutANodeDisposes()
        {
            // The test passes as long as disposing a view model that has no node does not throw.
            new NodelessViewModel().Dispose();
        }
    }
}
