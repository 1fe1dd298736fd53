/*
 * Adapts a parameterless action and an optional predicate to ICommand, and the command parameter
 * is ignored by both. Availability changes are not raised by this class. They come from WPF's
 * CommandManager requery.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using DTXEditor.Source.MIDI_Import;
using Ookii.Dialogs.Wpf;


namespace DTXEditor.Source
{
    public class RelayCommand(Action execute, Func<bool> canExecute = null) : ICommand
    {
        /// <summary>
        /// A null action throws ArgumentNullException at construction rather than when the command
        /// is executed.
        /// </summary>
        private readonly Action _execute = execute ?? throw new ArgumentNullException(ResourceStrings.Lookup.DecryptString(unchecked(-(-266056911)) ^ 266055585));
        private readonly Func<bool> _canExecute = canExecute;

        public event EventHandler CanExecuteChanged
        {
            // Handlers are attached to CommandManager.RequerySuggested, so WPF re-asks CanExecute
            // on its own triggers.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate, the command can always run.
            return _canExecute?.Invoke() ?? true;
        }

        public void Execute(object parameter)
        {
            _execute.Invoke();
        }
    }
}
