using NationalInstruments.VeriStand.SystemDefinitionAPI;
using System.Collections.Generic;
using System.ComponentModel;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Represents a document that exposes a title.
    /// </summary>
    public interface IDocumentTitle : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the title of the document.
        /// </summary>
        string Title { get; }
    }

    /// <summary>
    /// Receives notifications when the value of a property item changes.
    /// </summary>
    internal interface IObjectPropertyItemsAppearance
    {
        /// <summary>
        /// The property value in a property item changed.
        /// </summary>
        /// <param name="items">Collection of <see cref="ObjectPropertyItem"/>.</param>
        /// <param name="itemChanged">Reference of <see cref="ObjectPropertyItem"/> that has changed.</param>
        void PropertyItemValueChanged(IEnumerable<ObjectPropertyItem> items, ObjectPropertyItem itemChanged);
    }
}
