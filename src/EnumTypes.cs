using System;
using System.ComponentModel;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Indicates a target for global commands.
    /// </summary>
    public enum Target
    {
        /// <summary>
        /// Ribbon commands.
        /// </summary>
        Ribbon, 
        /// <summary>
        /// Stimulus profile editor commands.
        /// </summary>
        StimulusProfileEditorUI
    }

    /// <summary>
    /// Indicates a global command.
    /// </summary>
    public enum GlobalCommands
    {
        /// <summary>
        /// A default command.
        /// </summary>
        Default, 
        /// <summary>
        /// A custom command.
        /// </summary>
        Custom, 
        /// <summary>
        /// Open command.
        /// </summary>
        Open, 
        /// <summary>
        /// Close command.
        /// </summary>
        Close, 
        /// <summary>
        /// Save command.
        /// </summary>
        Save, 
        /// <summary>
        /// Save as command.
        /// </summary>
        SaveAs, 
        /// <summary>
        /// New sequence command.
        /// </summary>
        NewSequence, 
        /// <summary>
        /// New stimulus profile command.
        /// </summary>
        NewStimulusProfile, 
        /// <summary>
        /// New sequence from template command.
        /// </summary>
        NewSequenceFromTemplate,
        /// <summary>
        /// New stimulus profile from template command.
        /// </summary>
        NewStimulusProfileFromTemplate, 
        /// <summary>
        /// Cut command.
        /// </summary>
        Cut, 
        /// <summary>
        /// Copy command.
        /// </summary>
        Copy, 
        /// <summary>
        /// Paste command.
        /// </summary>
        Paste, 
        /// <summary>
        /// Context help palette command.
        /// </summary>
        Palette_ContextHelp, 
        /// <summary>
        /// Functions command.
        /// </summary>
        Palette_Primitives, 
        /// <summary>
        /// Sequences command.
        /// </summary>
        Palette_Sequences,
        /// <summary>
        /// Properties command.
        /// </summary>
        Palette_Properties,
        /// <summary>
        /// Warnings and error command.
        /// </summary>
        Palette_WarningError, 
        /// <summary>
        /// Show all palettes command.
        /// </summary>
        PaletteALL,  
        /// <summary>
        /// Run command.
        /// </summary>
        Run,
        /// <summary>
        /// Run once command.
        /// </summary>
        RunOnce, 
        /// <summary>
        /// Pause command.
        /// </summary>
        Pause, 
        /// <summary>
        /// Stop command.
        /// </summary>
        Stop, 
        /// <summary>
        /// Save workspace command.
        /// </summary>
        SaveWorkspace, 
        /// <summary>
        /// Set active workspace command.
        /// </summary>
        SetActiveWorkspace, 
        /// <summary>
        /// Populate workspace command.
        /// </summary>
        PopulateWorkspaces, 
        /// <summary>
        /// GSW command.
        /// </summary>
        Document_GSW
    }

    /// <summary>
    /// Indicates copy, cut and paste actions.
    /// </summary>
    internal enum SPEClipboardAction
    {
        /// <summary>
        /// Indicates cut.
        /// </summary>
        Cut,
        /// <summary>
        /// Indicates copy.
        /// </summary>
        Copy,
        /// <summary>
        /// Indicates paste.
        /// </summary>
        Paste
    }

    /// <summary>
    /// Update Action.
    /// </summary>
    internal enum UpdateAction
    {
        /// <summary>
        /// Remove.
        /// </summary>
        Remove,
        /// <summary>
        /// Update name.
        /// </summary>
        UpdateName
    }

    /// <summary>
    /// Property Sorting.
    /// </summary>
    internal enum PropertySorting
    {
        /// <summary>
        /// Name.
        /// </summary>
        [Description("Name")]
        Name,
        /// <summary>
        /// Group.
        /// </summary>
        [Description("Group")]
        Group,
        /// <summary>
        /// Priority.
        /// </summary>
        [Description("Priority")]
        Priority
    }

    /// <summary>
    /// Property List Filter Options.
    /// </summary>
    [Flags]
    internal enum PropertyListFilterOptions
    {
        /// <summary>
        /// Read-only flag.
        /// </summary>
        ReadOnly = 0x1,
        /// <summary>
        /// Writable flag.
        /// </summary>
        Writable = 0x2,
        /// <summary>
        /// Has property attribute flag.
        /// </summary>
        HasPropertyAttribute = 0x4,
        /// <summary>
        /// Has no property attribute flag.
        /// </summary>
        HasNoPropertyAttribute = 0x8,
        /// <summary>
        /// Internal.
        /// </summary>
        Internal = 0x10,
        /// <summary>
        /// All.
        /// </summary>
        All = ReadOnly | Writable | HasPropertyAttribute | HasNoPropertyAttribute | Internal
    }
}
