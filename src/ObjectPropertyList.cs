/*
 * Builds a bindable list of ObjectPropertyItem wrappers for one owner object by reflecting over
 * its public properties and keeping those that pass a PropertyListFilterOptions filter. Setting
 * OwningObject or Filter to a new value rebuilds the list through PopulatePropertyList, and every
 * rebuild disposes the previous items. Each added item is watched for Value or DefaultValue
 * changes. Such a change marks the owner's saved sequence or stimulus profile document as having
 * unsaved changes. For items carrying the OPV value-change attribute, it is also passed to the FTP
 * upload or download appearance handlers. Only the constructor that takes a filter tracks those
 * attribute-bearing items.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Reflection;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using System.Collections.Generic;
using System.Collections.Specialized;
using NationalInstruments.VeriStand.StimulusProfileDefinitionApi;
using System.Linq;
using System.IO;


namespace NationalInstruments.VeriStand.StimulusEditor
{
    class ObjectPropertyList : ObservableCollection<ObjectPropertyItem>, IDisposable
    {
        private object owningObject;
        /// <summary>
        /// This default applies when the list is built through the parameterless or owner-only
        /// constructor.
        /// </summary>
        PropertyListFilterOptions filter = PropertyListFilterOptions.All;
        /// <summary>
        /// Items whose property carries the OPV value-change attribute. The list stays null unless
        /// the filter constructor ran, which turns the appearance handling off for lists built by
        /// the other constructors.
        /// </summary>
        private List<ObjectPropertyItem> opvValueChangeList;

        public ObjectPropertyList()
        {
        }

        public ObjectPropertyList(object ownedObject)
        {
            // Goes through the OwningObject setter, so a non-null owner populates the list at
            // once.
            OwningObject = ownedObject;
        }

        public ObjectPropertyList(object ownedObject, PropertyListFilterOptions filter)
        {
            // The field is set directly rather than through OwningObject, so the list is built
            // only once, after opvValueChangeList exists and can collect items during the fill.
            owningObject = ownedObject;
            this.filter = filter;
            opvValueChangeList = new List<ObjectPropertyItem>();
            PopulatePropertyList();

            // Once the list is filled, each item is passed to the appearance handling so the
            // initial state is applied; items not tracked as OPV items are ignored there.
            if (opvValueChangeList.Count > 0)
            {
                foreach (ObjectPropertyItem item in this)
                {
                    CallObjectPropertyItemAppearanceViewModel(item);
                }
            }
                
        }

        public object OwningObject
        {
            get
            {
                return owningObject;
            }
            set
            {
                // Reference comparison: assigning the same object again does not rebuild the list.
                if (owningObject != value)
                {
                    owningObject = value;
                    PopulatePropertyList();
                }
            }
        }

        internal PropertyListFilterOptions Filter
        {
            get
            {
                return filter;
            }
            set
            {
                if (filter != value)
                {
                    filter = value;
                    PopulatePropertyList();
                }
            }
        }

        public void Dispose()
        {
            // Clear runs ClearItems, which disposes every item and so detaches each from its
            // owner's events.
            this.Clear();
        }

        public void PopulatePropertyList()
        {
            ClearItems();

            if (OwningObject != null)
            {
                foreach (PropertyInfo prop in owningObject.GetType().GetProperties())
                {
                    // A property is considered only if its writability matches an enabled flag;
                    // with both ReadOnly and Writable set, every property passes this check.
                    if ((PropertyListFilterOptionsHelper.HasFlags(filter, PropertyListFilterOptions.ReadOnly) && !prop.CanWrite) || (PropertyListFilterOptionsHelper.HasFlags(filter, PropertyListFilterOptions.Writable) && prop.CanWrite))
                    {
                        PropertyUIDisplayAttribute[] customAttributes = (PropertyUIDisplayAttribute[])prop.GetCustomAttributes(typeof(PropertyUIDisplayAttribute), true);
                        IsInternal[] internalAttributes = (IsInternal[])prop.GetCustomAttributes(typeof(IsInternal), true);

                        bool addProperty = true;
                        // With the Internal flag set, internal properties are kept too. Without
                        // it, only the first IsInternal attribute decides, and a true value hides
                        // the property.
                        if (PropertyListFilterOptionsHelper.HasFlags(filter, PropertyListFilterOptions.Internal))
                        {
                            if (internalAttributes != null && internalAttributes.Length > 0)
                            {
                                addProperty = true;
                            }
                        }
                        else if (internalAttributes != null && internalAttributes.Length > 0)
                        {
                            // there may be more than one custom attribute but just check the 1st one.
                            addProperty = !internalAttributes[0].Value;
                        }

                        if (addProperty)
                        {
                            // Attributed properties yield one item per PropertyUIDisplayAttribute,
                            // so a property with two attributes appears twice. An attributed
                            // property is skipped when only HasNoPropertyAttribute is set, and an
                            // unattributed one is skipped when only HasPropertyAttribute is set.
                            if (PropertyListFilterOptionsHelper.HasFlags(filter, PropertyListFilterOptions.HasPropertyAttribute) && customAttributes.Length > 0)
                            {
                                foreach (PropertyUIDisplayAttribute propAttribute in customAttributes)
                                {
                                    PropertyInfo propInf = prop;
                                    object propOwningObject;
                                    // A DottedProperty names a property on the value of this
                                    // property. The item then wraps that nested property, public
                                    // or not, with the nested object as its owner.
                                    if (string.IsNullOrEmpty(propAttribute.DottedProperty))
                                    {
                                        propOwningObject = OwningObject;
                                    }
                                    else
                                    {
                                        propOwningObject = prop.GetValue(owningObject, null);
                                        propInf = propOwningObject.GetType().GetProperty(propAttribute.DottedProperty, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                                    }
                                    // Owners that are VoidValue get no item.
                                    if (!(propOwningObject is Data.VoidValue))
                                    {
                                        PropertyDescription propertyDescriptor;
                                        // The shape of the ImportedDoubleValueArray display in the input FIT is not matching with that of ImportedDigitalValueArray.
                                        // Hence, describing Default Value as Imported Value applies only for ImportedDoubleArray but not ImportedDigitalArray
                                        if (propOwningObject.GetType() == typeof(Data.ImportedDoubleValueArray))
                                        {
                                            // Identifiers map to cached descriptions; for an
                                            // imported double array, the "Default Value" entry is
                                            // shown with the "Imported Value" description instead.
                                            if (propAttribute.Identifier.Equals("Default Value"))
                                            {
                                                propertyDescriptor = PropertyDescriptionCache.Singleton.GetPropertyDescription("Imported Value");
                                            }
                                            else
                                            {
                                                propertyDescriptor = PropertyDescriptionCache.Singleton.GetPropertyDescription(propAttribute.Identifier);
                                            }
                                        }
                                        else
                                        {
                                            propertyDescriptor = PropertyDescriptionCache.Singleton.GetPropertyDescription(propAttribute.Identifier);
                                        }

                                        ObjectPropertyItem item = new ObjectPropertyItem(propInf, propOwningObject, propertyDescriptor);
                                        Add(item);
                                    }
                                }
                            }
                            else if (PropertyListFilterOptionsHelper.HasFlags(filter, PropertyListFilterOptions.HasNoPropertyAttribute) && customAttributes.Length == 0)
                            {
                                // Unattributed properties get no description, so the item falls
                                // back to the reflected name, the "Miscellaneous" group and
                                // int.MaxValue priority.
                                ObjectPropertyItem item = new ObjectPropertyItem(prop, OwningObject,null);
                                Add(item);
                            }
                        }
                    }
                }
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (ObjectPropertyItem newItem in e.NewItems)
                    {
                        // Each new item is watched for value changes; the handler is removed again
                        // when the item is removed individually.
                        newItem.PropertyChanged += new PropertyChangedEventHandler(PropItem_PropertyChanged);
                        // OPV items are tracked only while the list exists; ClearItems empties it
                        // along with the items, so only the current fill is tracked.
                        if (opvValueChangeList != null && newItem.HasOPVValueChangeFlag)
                        {
                            opvValueChangeList.Add(newItem);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object oldItem in e.OldItems)
                    {
                        ((ObjectPropertyItem)oldItem).PropertyChanged -= PropItem_PropertyChanged;
                    }
                    break;
            }
            base.OnCollectionChanged(e);
        }

        protected override void ClearItems()
        {
            ObjectPropertyItem[] itemArray = this.ToArray();
            // Items are copied first because the base call empties the collection. They are
            // disposed afterwards so each one detaches from its owner's events.
            base.ClearItems();
            if (opvValueChangeList != null)
            {
                opvValueChangeList.Clear();
            }
            foreach (var item in itemArray)
            {
                item.Dispose();
            }
        }

        private void CallObjectPropertyItemAppearanceViewModel(ObjectPropertyItem item)
        {
            if (item != null)
            {
                // Acts only on tracked OPV items, and only when the owner is an FTPDownload or
                // FTPUpload; anything else is ignored.
                if (this.opvValueChangeList != null && this.opvValueChangeList.Contains(item))
                {
                    if (OwningObject is FTPDownload)
                    {
                        FTPDownloadItemsAppearance.PropertyItemValueChanged(this, item);       
                    }
                    else if (OwningObject is FTPUpload)
                    {
                        FTPUploadItemsAppearance.PropertyItemValueChanged(this, item);
                    }
                }
            }
        }

        private void PropItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Value and DefaultValue changes matter, matched case-insensitively; Visible,
            // IsEnabled, Mode and ValueOptions notifications are ignored.
            if (e.PropertyName.ToLower() == "value" || e.PropertyName.ToLower() == "defaultvalue")
            {
                // The owner is treated as a BaseNode, and its root supplies the path of the
                // document being edited.
                RootNode parentDocument = (owningObject as BaseNode).Root;
                if (parentDocument != null)
                {
                    // A document with no path, or no file on disk, is not flagged. The extension
                    // picks the sequence cache for .nivsseq and the stimulus profile cache for
                    // .nivsstimprof; any other extension flags nothing.
                    if (!string.IsNullOrEmpty(parentDocument.FilePath) && File.Exists(parentDocument.FilePath))
                    {
                        if (Path.GetExtension(parentDocument.FilePath) == ".nivsseq")
                        {
                            Caches.Instance.Stimulus.GetDocument(parentDocument.FilePath).SetUnsavedChanges();
                        }
                        else if (Path.GetExtension(parentDocument.FilePath) == ".nivsstimprof")
                        {
                            Caches.Instance.StimulusProfile.GetDocument(parentDocument.FilePath).SetUnsavedChanges();
                        }
                    }
                }
                // The changed item is then passed to the appearance handling, which only acts on
                // tracked OPV items.
                if (sender is ObjectPropertyItem)
                {
                    CallObjectPropertyItemAppearanceViewModel((ObjectPropertyItem)sender);
                }
            }
        }
    }
}
