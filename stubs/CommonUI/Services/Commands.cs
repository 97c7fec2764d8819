// Stand-in for the host platform's command and view-model helpers: delegate command, shared routed commands, property-usage attribute.
using System;
using System.Windows.Input;

namespace NationalInstruments.VeriStand.CommonUI
{
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }

    public static class GenericRoutedCommands
    {
        public static RoutedUICommand SaveAll { get; } = new RoutedUICommand("Save All", "SaveAll", typeof(GenericRoutedCommands));
        public static RoutedUICommand ExpandAll { get; } = new RoutedUICommand("Expand All", "ExpandAll", typeof(GenericRoutedCommands));
        public static RoutedUICommand CollapseAll { get; } = new RoutedUICommand("Collapse All", "CollapseAll", typeof(GenericRoutedCommands));
    }

    /// <summary>Marks a view-model property as depending on the named (dotted) property.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public class PropertyUsageAttribute : Attribute
    {
        public PropertyUsageAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }
}
