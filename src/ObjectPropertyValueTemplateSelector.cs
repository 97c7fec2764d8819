/*
 * Picks the WPF DataTemplate that shows one ObjectPropertyItem in the property list.
 * SelectTemplate tests the item's declared type and flags in a fixed order and returns the first
 * match. It uses a Control_ template when the item is writable and the matching Indicator_
 * template when it is read-only. The templates are supplied from outside through the settable
 * properties, and a case whose slot is left unset returns null. Anything that is not an
 * ObjectPropertyItem gets EmptyDataTemplate, and an exception during selection yields null.
 */
using NationalInstruments.VeriStand.Data;
using NationalInstruments.VeriStand.StimulusProfileDefinitionApi;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    public class ObjectPropertyValueTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Returned for any item that is not an ObjectPropertyItem, including null.
        /// </summary>
        public DataTemplate EmptyDataTemplate { get; set; }

        /// <summary>
        /// Editable templates, used when IsWritable is true. Expression and command items always
        /// use their Control_ template. Read-only directory and path items fall back to
        /// Indicator_SingleLineStringDataTemplate.
        /// </summary>
        public DataTemplate Control_DefaultDataTemplate { get; set; }

        public DataTemplate Control_SingleLineStringDataTemplate { get; set; }

        public DataTemplate Control_SingleLineStringComboDataTemplate { get; set; }

        /// <summary>
        /// Chosen for writable path strings, unless IsSaveDialogRequested is set; in that case the
        /// save-dialog template below is used instead.
        /// </summary>
        public DataTemplate Control_OpenFileDialog { get; set; }

        public DataTemplate Control_SaveFileDialog { get; set; }

        public DataTemplate Control_MultiLineStringDataTemplate { get; set; }

        public DataTemplate Control_BooleanDataTemplate { get; set; }

        public DataTemplate Control_UInt64DataTemplate { get; set; }

        public DataTemplate Control_Int64DataTemplate { get; set; }

        public DataTemplate Control_UInt32DataTemplate { get; set; }

        public DataTemplate Control_Int32DataTemplate { get; set; }

        public DataTemplate Control_UInt16DataTemplate { get; set; }

        public DataTemplate Control_Int16DataTemplate { get; set; }

        public DataTemplate Control_DoubleDataTemplate { get; set; }

        public DataTemplate Control_EnumDataTemplate { get; set; }

        public DataTemplate Control_DataResourceDataTemplate { get; set; }

        public DataTemplate Control_SingleChanneleDataTemplate { get; set; }

        public DataTemplate Control_MultiChanneleDataTemplate { get; set; }

        public DataTemplate Control_EvaluationDataTemplate { get; set; }

        public DataTemplate Control_CommandDataTemplate { get; set; }

        public DataTemplate Control_Expression { get; set; }

        public DataTemplate Control_DirectoryTemplate { get; set; }

        public DataTemplate Control_ArrayDataTemplate { get; set; }


        /// <summary>
        /// Read-only templates, used when IsWritable is false. Indicator_DefaultDataTemplate also
        /// covers read-only arrays and any type that no earlier test matches.
        /// </summary>
        public DataTemplate Indicator_DefaultDataTemplate { get; set; }

        public DataTemplate Indicator_SingleLineStringDataTemplate { get; set; }

        public DataTemplate Indicator_MultiLineStringDataTemplate { get; set; }

        public DataTemplate Indicator_BooleanDataTemplate { get; set; }

        public DataTemplate Indicator_UInt64DataTemplate { get; set; }

        public DataTemplate Indicator_Int64DataTemplate { get; set; }

        public DataTemplate Indicator_UInt32DataTemplate { get; set; }

        public DataTemplate Indicator_Int32DataTemplate { get; set; }

        public DataTemplate Indicator_UInt16DataTemplate { get; set; }

        public DataTemplate Indicator_Int16DataTemplate { get; set; }

        public DataTemplate Indicator_DoubleDataTemplate { get; set; }

        public DataTemplate Indicator_EnumDataTemplate { get; set; }

        public DataTemplate Indicator_DataResourceDataTemplate { get; set; }

        public DataTemplate Indicator_SingleChanneleDataTemplate { get; set; }

        public DataTemplate Indicator_MultiChanneleDataTemplate { get; set; }

        public DataTemplate Indicator_EvaluationDataTemplate { get; set; }

        /// <summary>
        /// Used for every FileChannelValueSettings item, whatever its IsWritable flag.
        /// </summary>
        public DataTemplate Indicator_ImportedChannelDataTemplate { get; set; }

        /// <summary>
        /// Every branch returns, so each call chooses one template, and a later test is only
        /// reached when all earlier ones fail.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var itemAsProperty = item as ObjectPropertyItem;
            if (itemAsProperty == null)
            {
                return this.EmptyDataTemplate;
            }

            try
            {
                // IsAssignableFrom asks whether a string could be stored in the declared type. It
                // therefore matches string itself and also any base type or interface of string,
                // and such items take the string branch before any later test.
                if (itemAsProperty.Type.IsAssignableFrom(typeof(string)))
                {
                    // Expressions are tested first and always get the editable expression
                    // template, even when the item is read-only.
                    if (itemAsProperty.IsExpression)
                    {
                        return this.Control_Expression;
                    }
                    // A directory item never reaches the path or multiline tests below.
                    if (itemAsProperty.IsDirectory)
                    {
                        if (itemAsProperty.IsWritable)
                        {
                            return this.Control_DirectoryTemplate;
                        }
                        else
                        {
                            return this.Indicator_SingleLineStringDataTemplate;
                        }
                    }
                    else
                    {
                        // Path strings are tested before multiline, so an item that is both a path
                        // and multiline gets a file dialog template, not the multiline one.
                        if (itemAsProperty.IsPathString)
                        {
                            if (itemAsProperty.IsWritable)
                            {
                                // Only writable paths look at IsSaveDialogRequested. For example,
                                // a writable path with it set gets Control_SaveFileDialog, while a
                                // read-only path gets the plain single-line indicator.
                                if (itemAsProperty.IsSaveDialogRequested)
                                {
                                    return this.Control_SaveFileDialog;
                                }
                                else
                                {
                                    return this.Control_OpenFileDialog;
                                }
                            }
                            else
                            {
                                return this.Indicator_SingleLineStringDataTemplate;
                            }
                        }
                        if (itemAsProperty.IsMultilineString)
                        {
                            if (itemAsProperty.IsWritable)
                            {
                                return this.Control_MultiLineStringDataTemplate;
                            }
                            else
                            {
                                return this.Indicator_MultiLineStringDataTemplate;
                            }
                        }
                        // Plain strings that are neither expression, directory, path nor multiline
                        // end here.
                        if (itemAsProperty.IsWritable)
                        {
                            return this.Control_SingleLineStringDataTemplate;
                        }
                        else
                        {
                            return this.Indicator_SingleLineStringDataTemplate;
                        }
                    }
                }

                // Each integer type gets the templates of its own size and sign.
                if (itemAsProperty.Type.IsAssignableFrom(typeof(short)))
                {
                    if (itemAsProperty.IsWritable)
                    {
                        return this.Control_Int16DataTemplate;
                    }
                    else
                    {
                        return this.Indicator_Int16DataTemplate;
                    }
                }

                // IsAssignableFrom does not count numeric widening. A short property was already
                // taken above, and a long property does not match this int test.
                if (itemAsProperty.Type.IsAssignableFrom(typeof(int)))
                {
                    if (itemAsProperty.IsWritable)
                    {
                        return this.Control_Int32DataTemplate;
                    }
                    else
                    {
                        return this.Indicator_Int32DataTemplate;
                    }
                }

                if (itemAsProperty.Type.IsAssignableFrom(typeof(long)))
                {
                    if (itemAsProperty.IsWritable)
                    {
                        return this.Control_Int64DataTemplate;
                    }
                    else
                    {
                        return this.Indicator_Int64DataTemplate;
                    }
                }

                if (itemAsProperty.Type.IsAssignableFrom(typeof(ulong)))
                {
                    if (itemAsProperty.IsWritable)
                    {
                        return this.Control_UInt64DataTemplate;
                    }
                    else
                    {
                        return this.Indicator_UInt64DataTemplate;
                    }
                }

                if (itemAsProperty.Type.IsAssignableFrom(typeof(uint)))
                {
                    if (itemAsProperty.IsWritable)
                    {
                        return this.Control_UInt32DataTemplate;
                    }
                    else
                    {
                        return this.Indicator_UInt32DataTemplate;
                    }
                }

                if (itemAsProperty.Type.IsAssignableFrom(typeof(ushort)))
                {
                    if (itemAsProperty.IsWritable)
                    {
                        return this.Control_UInt16DataTemplate;
                    }
                    else
                    {
                        return this.Indicator_UInt16DataTemplate;
                    }
                }

                if (itemAsProperty.Type.IsAssignableFrom(typeof(double)))
                {
                    if (itemAsProperty.IsWritable)
                    {
                        return this.Control_DoubleDataTemplate;
                    }
                    else
                    {
                        return this.Indicator_DoubleDataTemplate;
                    }
                }

                // Imported channel settings always use the indicator template, whatever IsWritable
                // says.
                if (itemAsProperty.Type.IsAssignableFrom(typeof(FileChannelValueSettings)))
                {
                    return this.Indicator_ImportedChannelDataTemplate;
                }

                // The array flag is tested after the numeric types but before bool, enums and the
                // resource types. So an item flagged IsArray takes the array templates even when
                // its type is SystemDefinitionChannelResource[]. A read-only array falls to the
                // generic indicator.
                if (itemAsProperty.IsArray)
                {
                    if (itemAsProperty.IsWritable)
                    {
                        return this.Control_ArrayDataTemplate;
                    }
                    else
                    {
                        return this.Indicator_DefaultDataTemplate;
                    }
                }

                if (itemAsProperty.Type.IsAssignableFrom(typeof(bool)))
                {
                    if (itemAsProperty.IsWritable)
                    {
                        return this.Control_BooleanDataTemplate;
                    }
                    else
                    {
                        return this.Indicator_BooleanDataTemplate;
                    }
                }

                // Any enum type is caught here through IsEnum rather than IsAssignableFrom.
                if (itemAsProperty.Type.IsEnum)
                {
                    if (itemAsProperty.IsWritable)
                    {
                        return this.Control_EnumDataTemplate;
                    }
                    else
                    {
                        return this.Indicator_EnumDataTemplate;
                    }
                }

                if (itemAsProperty.Type.IsAssignableFrom(typeof(DataResource)))
                {
                    if (itemAsProperty.IsWritable)
                    {
                        return this.Control_DataResourceDataTemplate;
                    }
                    else
                    {
                        return this.Indicator_DataResourceDataTemplate;
                    }
                }

                if (itemAsProperty.Type.IsAssignableFrom(typeof(SystemDefinitionChannelResource)))
                {
                    if (itemAsProperty.IsWritable)
                    {
                        return this.Control_SingleChanneleDataTemplate;
                    }
                    else
                    {
                        return this.Indicator_SingleChanneleDataTemplate;
                    }
                }

                // An array of channel resources gets the multi-channel templates; a single
                // resource was already matched by the test above.
                if (itemAsProperty.Type.IsAssignableFrom(typeof(SystemDefinitionChannelResource[])))
                {
                    if (itemAsProperty.IsWritable)
                    {
                        return this.Control_MultiChanneleDataTemplate;
                    }
                    else
                    {
                        return this.Indicator_MultiChanneleDataTemplate;
                    }
                }

                if (itemAsProperty.Type.IsAssignableFrom(typeof(Evaluation)))
                {
                    if (itemAsProperty.IsWritable)
                    {
                        return this.Control_EvaluationDataTemplate;
                    }
                    else
                    {
                        return this.Indicator_EvaluationDataTemplate;
                    }
                }

                // Command items always get the command template, regardless of IsWritable.
                if (itemAsProperty.Type.IsAssignableFrom(typeof(ICommand)))
                {
                    return this.Control_CommandDataTemplate;
                }

                // if not handled, use the default datatemplate
                if (itemAsProperty.IsWritable)
                {
                    return this.Control_DefaultDataTemplate;
                }
                else
                {
                    return this.Indicator_DefaultDataTemplate;
                }
            }
            catch
            {
                // Any exception while reading the item's properties, such as a null Type, returns
                // null instead of throwing out of template selection.
                return null;
            }
        }
    }
}
