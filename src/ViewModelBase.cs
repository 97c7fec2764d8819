using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Reflection;

using NationalInstruments.VeriStand.CommonUI;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Base class for all view models.
    /// </summary>
    /// <typeparam name="T">The owned node that this view model represents.</typeparam>
    public abstract class ViewModelBase<T> : INotifyPropertyChanged, IDisposable
        where T : INotifyPropertyChanged
    {
        #region Static Fields

        /// <summary>
        ///  Name of the property "OwnedNode".
        /// </summary>
        private const string KOwnedNode = "OwnedNode";

        /// <summary>
        /// Dictionary containing dependent properties, keyed off of Type of the view model.
        /// </summary>
        private static Dictionary<Type, Dictionary<string, List<string>>> propertyUsageDictionary =
            new Dictionary<Type, Dictionary<string,List<string>>>();

        #endregion

        #region Members

        T ownedNode;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor for ViewModelBase
        /// </summary>
        public ViewModelBase()
            : base()
        {
        }

        /// <summary>
        /// Constructor for a ViewModelBase with a specified node
        /// </summary>
        /// <param name="node">The owned node that this view model represents.</param>
        public ViewModelBase(T node)
        {
            // A null node is rejected here. The parameterless constructor leaves OwnedNode unset
            // instead.
            if (node == null)
                throw new System.ArgumentNullException("node");

            this.OwnedNode = node;
        }

        #endregion

        #region Events

        /// <summary>
        /// Event notification for when the value of any property of this object changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the owned node.
        /// </summary>
        /// <remarks>
        /// This method will automaically add and remove an event listener for PropertyChanged if needed.
        /// </remarks>
        protected T OwnedNode
        {
            get { return this.ownedNode; }
            set
            {
                // The values are compared as object references because T is not constrained to a
                // class, so == cannot be used on T. Assigning the same node again leaves the
                // subscription untouched.
                if ((object)this.ownedNode != (object)value)
                {
                    // The old node's handler is removed before the new one is attached, so a view
                    // model listens to at most one node.
                    if (this.ownedNode != null)
                    {
                        this.ownedNode.PropertyChanged -= ContainedItemPropertyChanged;
                    }
                    this.ownedNode = value;
                    if (this.ownedNode != null)
                    {
                        this.ownedNode.PropertyChanged += ContainedItemPropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Gets display name for the current node
        /// </summary>
        public abstract string DisplayName { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Disposes the view model.
        /// </summary>
        public virtual void Dispose()
        {
            // The handler is removed here and again by the setter below. Removing a handler that
            // is no longer attached has no effect. A view model built without a node has none to
            // release.
            T node = this.OwnedNode;
            if (node != null)
            {
                node.PropertyChanged -= this.ContainedItemPropertyChanged;
            }
            node = default(T);
            this.OwnedNode = node;
        }

        /// <summary>
        /// Raises any associated derived property changes.
        /// </summary>
        /// <param name="propertyName">Name of the property that has changes</param>
        internal void RaiseDerivedPropertyChanges(string propertyName)
        {
            // Without subscribers nothing is raised and the per-type map is not built.
            if (this.PropertyChanged != null)
            {
                Dictionary<string, List<string>> dictionary;
                Type viewModelType = this.GetType();

                // Try to find the dictionary in the property usage dictionary
                if(!propertyUsageDictionary.TryGetValue(viewModelType, out dictionary))
                {
                    // dictionary not found, build it.
                    dictionary = CreatesPropertyUsageDictionary(viewModelType);

                    // make it cached
                    propertyUsageDictionary.Add(viewModelType, dictionary);
                }

                List<string> propertiesThatUseThisProperty;

                // We found propertyName as a value and return derived properties
                if(dictionary.TryGetValue(propertyName, out propertiesThatUseThisProperty))
                {
                    // for each property that uses this property, notify of change then
                    // recurse.
                    foreach (string pkey in propertiesThatUseThisProperty)
                    {
                        this.NotifyPropertyChanged(pkey);
                        this.RaiseDerivedPropertyChanges(pkey);
                    }
                }
            }
        }

        /// <summary>
        /// Raises the PropertyChanged event, and also raises any associated derived property changes.
        /// </summary>
        /// <param name="propertyName">Name of the changed property</param>
        /// <remarks>
        /// For instance, if I have the following properties:
        /// <list type="table">
        /// <listheader>
        /// <term>Property Name</term>
        /// <term>Description</term>
        /// </listheader>
        /// <item>
        /// <term>Degrees</term>
        /// <term>Base property, the user types in a number in degrees</term>
        /// </item>
        /// <item>
        /// <term>Radians</term>
        /// <term>Derived property, updates when Degrees changes</term>
        /// </item>
        /// </list>
        /// In this scenario, when you change the Degrees value, the Radians value will also need to update, but you
        /// won't necessarily remember to notify the UI that Radians has changed. That's where this function comes in.  What
        /// will happen is:
        /// 1.	A user of this class will call: this.NotifyPropertyChanged("Degrees") in the setter
        /// 2.	This class will update the Radians property to a new value
        /// 3.	This function will notifiy the UI that the Degrees property has changed, which will cause the UI binding to go fetch the
        /// new value.  Because you also called RaiseDerivedPropertyChanges, it will also notify the UI that the Radians property is changed,
        /// which will also cause that text box to redraw with the new value.
        /// </remarks>
        protected void NotifyPropertyChanged(string propertyName)
        {
            // The property itself is raised before anything that depends on it.
            this.NotifyPropertyChangedPrivate(propertyName);
            this.RaiseDerivedPropertyChanges(propertyName);
        }

        /// <summary>
        /// Creates a dictionary of property dependencies.
        /// </summary>
        /// <param name="viewModelType">The type of the view model.</param>
        /// <returns>A new property dependency dictionary</returns>
        protected Dictionary<string, List<string>> CreatesPropertyUsageDictionary(Type viewModelType)
        {
            // Inverts the attributes: each property tagged with a PropertyUsageAttribute naming X
            // is listed under X. For example, Radians tagged with PropertyName "Degrees" yields
            // "Degrees" -> ["Radians"]. Inherited attributes count too.
            Dictionary<string,List<string>> returnDictionary = new Dictionary<string,List<string>>();

            // Loop through all properties on the view model
            PropertyInfo[] properties = viewModelType.GetProperties();
            foreach(PropertyInfo info in properties)
            {
                // Find all PropertyUsageAttributes
                PropertyUsageAttribute[] attributes = (PropertyUsageAttribute[])System.Attribute.GetCustomAttributes(info, typeof(PropertyUsageAttribute), true);
                foreach(PropertyUsageAttribute atrib in attributes)
                {
                    string propertyUsed = atrib.PropertyName;

                    // See if this base property has already been added.
                    List<string> propertiesThatArePropertyUsedByCurrentProperty;
                    if(!returnDictionary.TryGetValue(propertyUsed, out propertiesThatArePropertyUsedByCurrentProperty))
                    {
                        // It has not, so, make a new entry in the dictionary
                        propertiesThatArePropertyUsedByCurrentProperty = new List<string>();
                        returnDictionary.Add(propertyUsed, propertiesThatArePropertyUsedByCurrentProperty);
                    }

                    // Add the derived property.
                    propertiesThatArePropertyUsedByCurrentProperty.Add(info.Name);
                }
            }
            return returnDictionary;
        }

        private void NotifyPropertyChangedPrivate(string info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private void ContainedItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change on the owned node notifies the properties that depend on "OwnedNode" as a
            // whole, then those tied to the changed member. For example, a node change of "Source"
            // looks up "OwnedNode.Source".
            this.RaiseDerivedPropertyChanges(KOwnedNode);
            this.RaiseDerivedPropertyChanges("OwnedNode." + e.PropertyName);
        }

        #endregion
    }
}
