/*
 * Publishes the stimulus editor's WPF commands as static RoutedUICommand properties that XAML and
 * code-behind can bind to. Each getter creates its command the first time it is read and stores it
 * in a private static field. Every later read returns that same object, which matters because
 * command routing matches a CommandBinding to its handler by command instance. Every command is
 * built with identical text and name strings and with this class as owner type. In two cases that
 * string differs from the property name.
 */
using System.Windows.Input;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// This class actually declares the Command instances themselves.
    /// </summary>
    public static class StimulusRoutedCommands
    {
        /// <summary>
        /// Represents the local variable content round trip importer / exporter.
        /// </summary>
        public static RoutedUICommand ImportLocalVariableDataFromFile
        {
            get
            {
                // A null field means the command has not been read yet. This is the only
                // assignment, so from the first read on, the same instance is returned for the
                // rest of the process.
                if (importLocalVariableContentFromFileParametersCommand == null)
                {
                    // The first argument is the display text, which a MenuItem uses when it has no
                    // Header of its own. The second is the command's Name, and the owner type ties
                    // the command to this class. Here the property name, the string and the
                    // backing field name are not all alike.
                    importLocalVariableContentFromFileParametersCommand = new RoutedUICommand(
                        "ImportLocalVariableDataFromFile",
                        "ImportLocalVariableDataFromFile",
                        typeof(StimulusRoutedCommands));
                }

                // Returns the cached instance, so a binding set up early and a button that raises
                // the command later refer to one object.
                return importLocalVariableContentFromFileParametersCommand;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand importLocalVariableContentFromFileParametersCommand;

        /// <summary>
        /// Represents the refresh command.
        /// </summary>
        public static RoutedUICommand RefreshSequenceCallParameters
        {
            get
            {
                // The refresh command is created on first access like the rest and reused
                // afterwards.
                if (refreshSequenceCallParametersCommand == null)
                {
                    // Text and Name are "RefreshOBjectPropertyViewer" rather than the property
                    // name, so anything that looks this command up by Name must use that exact
                    // spelling.
                    refreshSequenceCallParametersCommand = new RoutedUICommand(
                        "RefreshOBjectPropertyViewer",
                        "RefreshOBjectPropertyViewer",
                        typeof(StimulusRoutedCommands));
                }

                return refreshSequenceCallParametersCommand;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand refreshSequenceCallParametersCommand;

        /// <summary>
        /// Represents the rename command.
        /// </summary>
        public static RoutedUICommand RenameIdentifier
        {
            get
            {
                // Created once and cached in renameIdentifierCommand.
                if (renameIdentifierCommand == null)
                {
                    // Its text and Name are "RenameReference", not "RenameIdentifier". A menu
                    // entry without its own header would therefore show "RenameReference".
                    renameIdentifierCommand = new RoutedUICommand(
                        "RenameReference",
                        "RenameReference",
                        typeof(StimulusRoutedCommands));
                }

                return renameIdentifierCommand;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand renameIdentifierCommand;

        /// <summary>
        /// Represents the add reference command.
        /// </summary>
        public static RoutedUICommand AddReference
        {
            get
            {
                // A handler bound to AddReference fires only when this exact instance is raised. A
                // second RoutedUICommand built with the same name would be a different command and
                // would not reach it.
                if (addReferenceCommand == null)
                {
                    addReferenceCommand = new RoutedUICommand(
                        "AddReference",
                        "AddReference",
                        typeof(StimulusRoutedCommands));
                }

                return addReferenceCommand;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand addReferenceCommand;

        /// <summary>
        /// Represents the compile command.
        /// </summary>
        public static RoutedUICommand Compile
        {
            get
            {
                // Compile is created on first read. Its text, which is also its Name, is
                // "Compile".
                if (compileCommand == null)
                {
                    compileCommand = new RoutedUICommand(
                        "Compile",
                        "Compile",
                        typeof(StimulusRoutedCommands));
                }

                return compileCommand;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand compileCommand;

        /// <summary>
        /// Represents the Abort command.
        /// </summary>
        public static RoutedUICommand Abort
        {
            get
            {
                // Abort is a separate object from Stop and Pause. A CommandBinding for one of them
                // does not handle the others, even though all three live in this class.
                if (abortCommand == null)
                {
                    abortCommand = new RoutedUICommand(
                        "Abort",
                        "Abort",
                        typeof(StimulusRoutedCommands));
                }

                return abortCommand;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand abortCommand;

        /// <summary>
        /// Represents the new Sequence command.
        /// </summary>
        public static RoutedUICommand NewSequence
        {
            get
            {
                // NewSequence is created lazily. It is a different command from
                // NewSequenceFromTemplate, so each needs its own binding.
                if (newSequenceCommand == null)
                {
                    newSequenceCommand = new RoutedUICommand(
                        "NewSequence",
                        "NewSequence",
                        typeof(StimulusRoutedCommands));
                }

                return newSequenceCommand;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand newSequenceCommand;

        /// <summary>
        /// Represents the new Stimulus Profile command.
        /// </summary>
        public static RoutedUICommand NewStimulusProfile
        {
            get
            {
                // The plain new-profile command is stored in newStimulusProfileCommand and is not
                // shared with the template variant below.
                if (newStimulusProfileCommand == null)
                {
                    newStimulusProfileCommand = new RoutedUICommand(
                        "NewStimulusProfile",
                        "NewStimulusProfile",
                        typeof(StimulusRoutedCommands));
                }

                return newStimulusProfileCommand;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand newStimulusProfileCommand;

        /// <summary>
        /// Represents the new StimulusProfile from template command.
        /// </summary>
        public static RoutedUICommand NewStimulusProfileFromTemplate
        {
            get
            {
                // Backed by newStimulusProfileTemplateCommand. The property name ends in
                // FromTemplate, but the field name does not.
                if (newStimulusProfileTemplateCommand == null)
                {
                    newStimulusProfileTemplateCommand = new RoutedUICommand(
                        "NewStimulusProfileFromTemplate",
                        "NewStimulusProfileFromTemplate",
                        typeof(StimulusRoutedCommands));
                }

                return newStimulusProfileTemplateCommand;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand newStimulusProfileTemplateCommand;

        /// <summary>
        /// Represents the new Squence from template command.
        /// </summary>
        public static RoutedUICommand NewSequenceFromTemplate
        {
            get
            {
                // Backed by newSequenceTemplateCommand. Its text and Name are the full
                // "NewSequenceFromTemplate".
                if (newSequenceTemplateCommand == null)
                {
                    newSequenceTemplateCommand = new RoutedUICommand(
                        "NewSequenceFromTemplate",
                        "NewSequenceFromTemplate",
                        typeof(StimulusRoutedCommands));
                }

                return newSequenceTemplateCommand;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand newSequenceTemplateCommand;

        /// <summary>
        /// Represents the Run command.
        /// </summary>
        public static RoutedUICommand Run
        {
            get
            {
                // Run is created on first read and returned unchanged on every later read.
                if (runCommand == null)
                {
                    runCommand = new RoutedUICommand(
                        "Run",
                        "Run",
                        typeof(StimulusRoutedCommands));
                }

                return runCommand;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand runCommand;

        /// <summary>
        /// Represents the run single step command.
        /// </summary>
        public static RoutedUICommand RunSingleStep
        {
            get
            {
                // RunSingleStep is its own instance. Raising it does not invoke handlers bound to
                // Run.
                if (runSingleStepCommand == null)
                {
                    runSingleStepCommand = new RoutedUICommand(
                        "RunSingleStep",
                        "RunSingleStep",
                        typeof(StimulusRoutedCommands));
                }

                return runSingleStepCommand;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand runSingleStepCommand;

        /// <summary>
        /// Represents the Pause command.
        /// </summary>
        public static RoutedUICommand Pause
        {
            get
            {
                // Pause follows the same lazy creation. Its text and Name are both "Pause".
                if (pauseCommand == null)
                {
                    pauseCommand = new RoutedUICommand(
                        "Pause",
                        "Pause",
                        typeof(StimulusRoutedCommands));
                }

                return pauseCommand;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand pauseCommand;

        /// <summary>
        /// Represents the Stop command.
        /// </summary>
        public static RoutedUICommand Stop
        {
            get
            {
                // Stop is cached in stopCommand. Binding code compares against this instance, not
                // against the string "Stop".
                if (stopCommand == null)
                {
                    stopCommand = new RoutedUICommand(
                        "Stop",
                        "Stop",
                        typeof(StimulusRoutedCommands));
                }

                return stopCommand;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand stopCommand;

        /// <summary>
        /// Represents the Item Palette Insert Item Invoked command.
        /// </summary>
        public static RoutedUICommand ItemPaletteInsertItemInvoked
        {
            get
            {
                // The backing field is named itemPaletteInsertItemInvokedinsertItem. Its text and
                // Name are "ItemPaletteInsertItemInvoked".
                if (itemPaletteInsertItemInvokedinsertItem == null)
                {
                    itemPaletteInsertItemInvokedinsertItem = new RoutedUICommand(
                        "ItemPaletteInsertItemInvoked",
                        "ItemPaletteInsertItemInvoked",
                        typeof(StimulusRoutedCommands));
                }

                return itemPaletteInsertItemInvokedinsertItem;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand itemPaletteInsertItemInvokedinsertItem;

        /// <summary>
        /// Represents the Item Palette Replace Item command.
        /// </summary>
        public static RoutedUICommand ReplaceItem
        {
            get
            {
                // The field for ReplaceItem is simply replaceItem, without the Command suffix used
                // by most of the other fields.
                if (replaceItem == null)
                {
                    replaceItem = new RoutedUICommand(
                        "ReplaceItem",
                        "ReplaceItem",
                        typeof(StimulusRoutedCommands));
                }

                return replaceItem;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand replaceItem;

        /// <summary>
        /// Represents the Insert Channel command.
        /// </summary>
        public static RoutedUICommand InsertChannel
        {
            get
            {
                // InsertChannel is stored in insertChannel and created only when first read.
                if (insertChannel == null)
                {
                    insertChannel = new RoutedUICommand(
                        "InsertChannel",
                        "InsertChannel",
                        typeof(StimulusRoutedCommands));
                }

                return insertChannel;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand insertChannel;

        /// <summary>
        /// Represents the open containing folder command.
        /// </summary>
        public static RoutedUICommand OpenContainingFolder
        {
            get
            {
                // OpenContainingFolder is built on first access. The text shown by default is
                // "OpenContainingFolder", since no separate display string is given.
                if (openContainingFolderCommand == null)
                {
                    openContainingFolderCommand = new RoutedUICommand(
                        "OpenContainingFolder",
                        "OpenContainingFolder",
                        typeof(StimulusRoutedCommands));
                }

                return openContainingFolderCommand;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand openContainingFolderCommand;

        /// <summary>
        /// Represents the close all but this document command.
        /// </summary>
        public static RoutedUICommand CloseAllButThisDocument
        {
            get
            {
                // CloseAllButThisDocument is a distinct command from CloseAllDocuments, so
                // handlers must be bound to each one separately.
                if (closeAllButThisDocumentCommand == null)
                {
                    closeAllButThisDocumentCommand = new RoutedUICommand(
                        "CloseAllButThisDocument",
                        "CloseAllButThisDocument",
                        typeof(StimulusRoutedCommands));
                }

                return closeAllButThisDocumentCommand;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand closeAllButThisDocumentCommand;

        /// <summary>
        /// Represents the copy full path command.
        /// </summary>
        public static RoutedUICommand CopyFullPath
        {
            get
            {
                // CopyFullPath is created lazily and cached in copyFullPathCommand.
                if (copyFullPathCommand == null)
                {
                    copyFullPathCommand = new RoutedUICommand(
                        "CopyFullPath",
                        "CopyFullPath",
                        typeof(StimulusRoutedCommands));
                }

                return copyFullPathCommand;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand copyFullPathCommand;

        /// <summary>
        /// Represents the close application command.
        /// </summary>
        public static RoutedUICommand CloseApp
        {
            get
            {
                // CloseApp uses the same string, "CloseApp", for its text and Name.
                if (closeAppCommand == null)
                {
                    closeAppCommand = new RoutedUICommand(
                        "CloseApp",
                        "CloseApp",
                        typeof(StimulusRoutedCommands));
                }

                return closeAppCommand;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand closeAppCommand;

        /// <summary>
        /// Represents the save all command.
        /// </summary>
        public static RoutedUICommand SaveAll
        {
            get
            {
                // SaveAll is stored in saveAllCommand after the first read. Later reads skip
                // construction.
                if (saveAllCommand == null)
                {
                    saveAllCommand = new RoutedUICommand(
                        "SaveAll",
                        "SaveAll",
                        typeof(StimulusRoutedCommands));
                }

                return saveAllCommand;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand saveAllCommand;

        /// <summary>
        /// Represents the close all documents command.
        /// </summary>
        public static RoutedUICommand CloseAllDocuments
        {
            get
            {
                // CloseAllDocuments is created on first read, with "CloseAllDocuments" as both
                // text and Name.
                if (closeAllDocumentsCommand == null)
                {
                    closeAllDocumentsCommand = new RoutedUICommand(
                        "CloseAllDocuments",
                        "CloseAllDocuments",
                        typeof(StimulusRoutedCommands));
                }

                return closeAllDocumentsCommand;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand closeAllDocumentsCommand;

        /// <summary>
        /// Represents the launch options command.
        /// </summary>
        public static RoutedUICommand LaunchOptions
        {
            get
            {
                // LaunchOptions is built once and reused for every later read.
                if (launchOptionsCommand == null)
                {
                    launchOptionsCommand = new RoutedUICommand(
                        "LaunchOptions",
                        "LaunchOptions",
                        typeof(StimulusRoutedCommands));
                }

                return launchOptionsCommand;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand launchOptionsCommand;

        /// <summary>
        /// Represents the about command.
        /// </summary>
        public static RoutedUICommand About
        {
            get
            {
                // About is the last lazily created command. Like the others, its field stays null
                // until something reads the property.
                if (aboutCommand == null)
                {
                    aboutCommand = new RoutedUICommand(
                        "About",
                        "About",
                        typeof(StimulusRoutedCommands));
                }

                // Later reads of About return this same stored object.
                return aboutCommand;
            }
        }

        /// <summary>
        /// The <see cref="RoutedUICommand"/>
        /// </summary>
        private static RoutedUICommand aboutCommand;
    }
}
