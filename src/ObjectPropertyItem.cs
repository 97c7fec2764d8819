using System;
using System.ComponentModel;
using System.Reflection;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using Expression = NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi.Expression;
using NationalInstruments.VeriStand.Data;
using System.Collections.ObjectModel;
using NationalInstruments.VeriStand.CommonUI;
using System.Windows;


namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Item for wrapping object properties. Supports ContextHelp.
    /// </summary>
    public class ObjectPropertyItem : INotifyPropertyChanged, IDisposable, IContextHelpData
    {
        private const string KValuePropertyName = "Value";
        private PropertyInfo propertyInfo;
        internal object owningObject;

        private ObservableCollection<object> valueOptions = null;
        private ReadOnlyObservableCollection<object> readonlyValueOptions = null;
        private PropertyDescription propertyDescription;
        private Visibility visbility; 
        private bool isEnabled;
        private int mode;
        #region CONSTRUCTORS

        /// <summary>
        /// Constructs a new ObjectPropertyItem.
        /// </summary>
        /// <param name="propertyInfo">The reflected property information.</param>
        /// <param name="ownerObject">The object that owns the property.</param>
        public ObjectPropertyItem(PropertyInfo propertyInfo, object ownerObject, PropertyDescription propertyDescription)
            : base()
        {
            this.propertyDescription = propertyDescription;
            this.propertyInfo = propertyInfo;
            owningObject = ownerObject;
            IsEnabled = true;
            Visible = Visibility.Visible;

            if (this.propertyInfo != null)
            {
                // Booleans and enums get a fixed list of options for a drop-down. Every other type
                // leaves valueOptions null, so ValueOptions returns null unless SetValueOptions
                // supplies a list later.
                Type type = propertyInfo.PropertyType;
                if (type == typeof(bool))
                {
                    valueOptions = new ObservableCollection<object>();
                    valueOptions.Add(true);
                    valueOptions.Add(false);
                }
                else if (type.IsSubclassOf(typeof(Enum)))
                {
                    valueOptions = new ObservableCollection<object>();

                    foreach (object value in Enum.GetValues(type))
                    {
                        valueOptions.Add(value);
                    }
                }
                // Only ImportedDoubleValueArray owners get a hook on their inner Value object, so
                // changes made inside it are raised as DefaultValue changes. Dispose removes this
                // same handler, so the owner's Value must stay the same object for the item's
                // lifetime.
                if(owningObject is VeriStand.Data.ImportedDoubleValueArray)
                {
                    (owningObject as VeriStand.Data.ImportedDoubleValueArray).Value.PropertyChanged += new PropertyChangedEventHandler(Value_PropertyChanged);
                }
            }
        }
        #endregion

        #region EVENTS
        /// <summary>
        /// Notifies clients that a property value has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public int Mode
        {
	        get 
	        { 
		        return mode;
	        }
	        set 
	        { 
		        mode = value;
                NotifyPropertyChanged("Mode");
	        }
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Gets a list of valid values for this property.
        /// </summary>
        /// <value>A list of valid values for this property.</value>
        public ReadOnlyObservableCollection<object> ValueOptions
        {
            get
            {
                // The read-only wrapper is built on first use and then reused. It shows the live
                // valueOptions collection rather than a copy of it.
                if (readonlyValueOptions == null && valueOptions != null)
                {
                    readonlyValueOptions = new ReadOnlyObservableCollection<object>(valueOptions);
                }
                return readonlyValueOptions;
            }
        }

        public string Group
        {
            get
            {
                if (propertyDescription != null)
                {
                    return propertyDescription.Group;
                }
                // Without a description, the item falls back to defaults: the "Miscellaneous"
                // group, the lowest priority (int.MaxValue), the reflected property name and an
                // empty help text.
                return "Miscellaneous";
            }
        }
        
        public int Priority
        {
            get
            {
                if (propertyDescription != null)
                {
                    return propertyDescription.Priority;
                }
                return int.MaxValue;
            }
        }
        public string Name
        {
            get
            {
                if (propertyDescription != null)
                {
                    return propertyDescription.Name;
                }

                return propertyInfo.Name;
            }
        }

        public string PropertyName
        {
            get
            {
                return propertyInfo.Name;
            }
        }

        public string Description
        {
            get
            {
                if(propertyDescription != null)
                {
                    return propertyDescription.Description;
                }
                return String.Empty;
            }
        }

        public string Uid
        {
            get
            {
                if (propertyDescription != null)
                {
                    return propertyDescription.Uid;
                }
                return String.Empty;
            }
        }


        public string ToolTip
        {
            get
            {
                if (propertyDescription != null)
                {
                    return propertyDescription.ToolTip;
                }
                return Name;
            }
        }

        public object Value
        {
            get
            {
                // When the property is marked as the description and the node has a ResX key, the
                // text shown comes from the resource lookup and not from the property. IsWritable
                // returns false in that case, so the resource text can't be written back through
                // this property.
                if (CheckResXKeyDependency())
                {
                    return SPEResXUtilities.GetDescription((BaseNode)owningObject);
                }
                else
                {
                    return GetPropertyValue(owningObject, propertyInfo);
                }
            }
            set
            {
                // This compares object references, so boxed value types are nearly always counted
                // as different. For example, two boxed copies of 5 do not match, so the value is
                // written again and Value is raised again.
                if (value != GetPropertyValue(owningObject, propertyInfo))
                {
                    AssignPropertyValue(owningObject, propertyInfo, value);
                    NotifyPropertyChanged(KValuePropertyName);
                }
            }
        }

        public Type Type
        {
            get
            {
                return propertyInfo.PropertyType;
            }
        }

        public bool IsMultilineString
        {
            get
            {
                return Type == typeof(string) && propertyInfo.IsDefined(typeof(MultilineStringAttribute), true);
            }
        }

        public bool IsPathString
        {
            get
            {
                return Type == typeof(string) && propertyInfo.IsDefined(typeof(PathStringAttribute), true);
            }
        }

        public bool IsSaveDialogRequested
        {
            get
            {
                if (IsPathString)
                {
                    var attributes = propertyInfo.GetCustomAttributes(true);
                    foreach (var att in attributes)
                    {
                        if (att is PathStringAttribute)
                        {
                            return ((PathStringAttribute)att).IsSaveDialogRequested;
                        }
                    }
                }
                return false;
            }
        }

        public bool IsDirectory
        {
            get
            {
                return Type == typeof(string) && propertyInfo.IsDefined(typeof(DirectoryPathAttribute), true);
            }
        }

        public string DotFileExtension
        {
            get
            {
                if (Type == typeof(string))
                {
                    object[] customAttributes = propertyInfo.GetCustomAttributes(typeof(PathStringAttribute), true);
                    if (customAttributes != null && customAttributes.Length != 0)
                    {
                        return ((PathStringAttribute)customAttributes[0]).DotFileExtension;
                    }
                }
                return null;
            }
        }

        public string FileTypename
        {
            get
            {
                if (Type == typeof(string))
                {
                    object[] customAttributes = propertyInfo.GetCustomAttributes(typeof(PathStringAttribute), true);
                    if (customAttributes != null && customAttributes.Length != 0)
                    {
                        return ((PathStringAttribute)customAttributes[0]).FileTypeName;
                    }
                }
                return null;
            }
        }

        public bool HasOPVValueChangeFlag
        {
            get
            {
                // This is true only when exactly one OPVValueChange attribute is found, counting
                // inherited ones; zero or two both give false.
                return propertyInfo.GetCustomAttributes(typeof(OPVValueChange), true).Length == 1;
            }
        }

        public bool IsWritable
        {
            get
            {
                if (CheckResXKeyDependency())
                {
                    return false;
                }
                return propertyInfo.CanWrite && propertyInfo.GetCustomAttributes(typeof(System.ComponentModel.ReadOnlyAttribute), true).Length == 0;
            }
        }

        public bool IsExpression
        {
            get
            {
                // This tests the type that declares the property, not the property's type, so it
                // is true for any property defined on Expression.
                return propertyInfo.DeclaringType == typeof(Expression);
            }
        }

        public bool IsArray
        {
            get
            {
                if(propertyInfo.PropertyType == typeof(I64Value[]) ||
                    propertyInfo.PropertyType == typeof(U64Value[]) ||
                    propertyInfo.PropertyType == typeof(I32Value[]) ||
                    propertyInfo.PropertyType == typeof(U32Value[]) ||
                    propertyInfo.PropertyType == typeof(DoubleValue[]) ||
                    propertyInfo.PropertyType == typeof(BooleanValue[]))
                {
                    return true;
                }
                return false;
            }
        }

        public object DefaultValue
        {
            get
            {
                return GetPropertyValue(owningObject, propertyInfo);

            }
            set
            {
                if (value != GetPropertyValue(owningObject, propertyInfo))
                {
                    AssignPropertyValue(owningObject, propertyInfo, value);
                    NotifyPropertyChanged("DefaultValue");
                }
            }

        }

        
        public PropertyInfo PropertyInfo
        {
            get { return propertyInfo; }
        }
        public Visibility Visible
        {
	        get 
	        { 
		        return visbility;
	        }
	        set 
	        {
                visbility = value;
                NotifyPropertyChanged("Visible");
                    
	        }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                NotifyPropertyChanged("IsEnabled");
            }
        }
        #endregion

        #region METHODS

        public void Dispose()
        {
            // Release the value options.
            valueOptions = null;
            readonlyValueOptions = null;

            // Unhook from the owning object
            INotifyPropertyChanged containedItem = owningObject as INotifyPropertyChanged;
            if (containedItem != null)
            {
                containedItem.PropertyChanged -= ContainedObject_PropertyChanged;
            }
            VeriStand.Data.ImportedDoubleValueArray containedAnalogArrayItem = owningObject as VeriStand.Data.ImportedDoubleValueArray;
            if (containedAnalogArrayItem != null)
            {
                containedAnalogArrayItem.Value.PropertyChanged -= Value_PropertyChanged;
            }
        }

        /// <summary>
        /// Supplied options replace the built-in bool or enum list. Dropping valueOptions means
        /// Dispose and later reads only see the new list.
        /// </summary>
        internal void SetValueOptions(ReadOnlyObservableCollection<object> newValueOptions)
        {
            if (valueOptions != null)
            {
                valueOptions = null;
            }
            readonlyValueOptions = newValueOptions;
            NotifyPropertyChanged("ValueOptions");
        }

        /// <summary>
        /// Returns the value of the property.
        /// </summary>
        /// <returns>The value of the property.</returns>
        private object GetPropertyValue(object owningObject, PropertyInfo propInfo)
        {
            object value = null;
            try
            {
                // Array owners are shown as their text form (ValueAsString), not as the raw array.
                // An array type that none of the branches match falls through and returns null.
                if (propInfo != null && owningObject != null)
                {
                    if (owningObject is DataValueArray)
                    {
                        if (owningObject is I32ValueArray)
                        {
                            return ((DataValueArray<I32Value>)owningObject).ValueAsString;                           
                        }
                        else if (owningObject is U32ValueArray)
                        {
                            return ((DataValueArray<U32Value>)owningObject).ValueAsString;
                        }
                        else if (owningObject is U64ValueArray)
                        {
                            return ((DataValueArray<U64Value>)owningObject).ValueAsString;
                        }
                        else if (owningObject is I64ValueArray)
                        {
                            return ((DataValueArray<I64Value>)owningObject).ValueAsString;
                        }
                        else if (owningObject is DoubleValueArray)
                        {
                            return ((DataValueArray<DoubleValue>)owningObject).ValueAsString;
                        }
                        else if (owningObject is BooleanValueArray)
                        {
                            return ((DataValueArray<BooleanValue>)owningObject).ValueAsString;
                        }
                        else if (owningObject is ImportedDoubleValueArray)
                        {
                            return propertyInfo.GetValue(this.owningObject, null);
                        }
                    }
                    else
                    {
                        return propertyInfo.GetValue(this.owningObject, null);
                    }
                }
            }
            catch
            {
                // When the typed read fails, the plain reflected value is used instead. If that
                // read also throws, the exception is not caught here and reaches the caller.
                return propertyInfo.GetValue(this.owningObject, null);
            }
            return value;
        }

        /// <summary>
        /// Assigns the provided value to the provided property.
        /// </summary>
        /// <param name="owningObject">The object bearing the property.</param>
        /// <param name="propInfo">The info about the property.</param>
        /// <param name="value">The value to assign.</param>
        /// <remarks>The value will be converted to the appropriate type</remarks>
        private void AssignPropertyValue(object owningObject, PropertyInfo propInfo, object value)
        {
            try
            {
                if (propInfo != null)
                {
                    Type propertyType = propInfo.PropertyType;

                    // Null is passed straight through for reference types, and any value the
                    // property type can accept is set as it is. For a value type given null,
                    // value.GetType() throws NullReferenceException, because only
                    // TargetInvocationException is caught below.
                    if (value == null && !propertyType.IsValueType || propertyType.IsAssignableFrom(value.GetType()))
                    {
                        propInfo.SetValue(owningObject, value, null);
                    }
                    else
                    {
                        // Only strings are converted, using the current culture's number format.
                        // For example, "12" becomes an Int32 12, and "abc" raises a
                        // FormatException with a note that a number was expected.
                        string valueAsString = value as string;
                        if (valueAsString != null)
                        {
                            try
                            {
                                if (propertyType == typeof(Int64))
                                {
                                    propInfo.SetValue(owningObject, Int64.Parse(valueAsString), null);
                                }
                                else if (propertyType == typeof(UInt64))
                                {
                                    propInfo.SetValue(owningObject, UInt64.Parse(valueAsString), null);
                                }
                                else if (propertyType == typeof(Int32))
                                {
                                    propInfo.SetValue(owningObject, Int32.Parse(valueAsString), null);
                                }
                                else if (propertyType == typeof(UInt32))
                                {
                                    propInfo.SetValue(owningObject, UInt32.Parse(valueAsString), null);
                                }
                                else if (propertyType == typeof(Int16))
                                {
                                    propInfo.SetValue(owningObject, Int16.Parse(valueAsString), null);
                                }
                                else if (propertyType == typeof(UInt16))
                                {
                                    propInfo.SetValue(owningObject, UInt16.Parse(valueAsString), null);
                                }
                                else if (propertyType == typeof(double))
                                {
                                    propInfo.SetValue(owningObject, Double.Parse(valueAsString), null);
                                }
                                else if (propertyType == typeof(I32Value[]))
                                {
                                    (owningObject as DataValueArray<I32Value>).ValueAsString = valueAsString;
                                }
                                else if (propertyType == typeof(U32Value[]))
                                {
                                    (owningObject as DataValueArray<U32Value>).ValueAsString = valueAsString;
                                }
                                else if (propertyType == typeof(I64Value[]))
                                {
                                    (owningObject as DataValueArray<I64Value>).ValueAsString = valueAsString;
                                }
                                else if (propertyType == typeof(U64Value[]))
                                {
                                    (owningObject as DataValueArray<U64Value>).ValueAsString = valueAsString;
                                }
                                else if (propertyType == typeof(DoubleValue[]))
                                {
                                    (owningObject as DataValueArray<DoubleValue>).ValueAsString = valueAsString;
                                }
                                else if (propertyType == typeof(BooleanValue[]))
                                {
                                    (owningObject as DataValueArray<BooleanValue>).ValueAsString = valueAsString;
                                }
                                else if (propertyType == typeof(Expression))
                                {
                                    propInfo.SetValue(owningObject, new Expression(valueAsString), null);
                                }
                                else
                                {
                                    // A string given for a property type with no conversion rule
                                    // fails here rather than being ignored.
                                    throw new NotImplementedException("Conversion in ObjectPropertyItem not implemented for this data type");
                                }
                            }
                            catch (FormatException exception)
                            {
                                throw new FormatException(exception.Message + "\nA numeric value was expected.", exception);
                            }
                        }
                        else
                        {
                            throw new NotImplementedException("Conversion in ObjectPropertyItem not implemented for this data type");
                        }
                    }
                }
            }
            catch (TargetInvocationException e)
            {
                // The setter's own exception is thrown again in place of the reflection wrapper,
                // so callers see the real error. Its original stack trace is lost.
                throw e.InnerException;
            }
        }
        private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            System.Type t = (owningObject as VeriStand.Data.ImportedDoubleValueArray).Value.GetType();
            // Change notices are forwarded only for names that are real properties of the inner
            // value, and all of them are raised as DefaultValue.
            PropertyInfo prop = t.GetProperty(e.PropertyName);
            if(prop !=null)
            {
                NotifyPropertyChanged("DefaultValue");
            }
        }

        // Receives a notification that a property of the contained item has changed, and
        // that it needs to resynchronize.
        void ContainedObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to the wrapped property causes a refresh of Value.
            if (e.PropertyName == propertyInfo.Name)
            {
                NotifyPropertyChanged(KValuePropertyName);
            }
        }

        private bool CheckResXKeyDependency()
        {
            try
            {
                object[] customAttributes = propertyInfo.GetCustomAttributes(typeof(PropertyUIDisplayAttribute), true);
                // Any failure, such as an owner that is not a BaseNode, counts as "no dependency".
                // This lets non-node owners still use plain reflection.
                return customAttributes != null && customAttributes.Length != 0 && ((PropertyUIDisplayAttribute)customAttributes[0]).Identifier.ToLower() == "description" && !string.IsNullOrEmpty((((BaseNode)owningObject).ResXKey));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Fires the PropertyChanged event.
        /// </summary>
        /// <param name="info">Specifies the changed property.</param>
        private void NotifyPropertyChanged(string info)
        {
            // The handler is read twice, so removing it from another thread between the check and
            // the call could cause a null call.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
