using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace belreren.Classes
{
    /// <summary>
    /// A command whose sole purpose is to relay its functionality to other objects by invoking delegates.
    /// The default return value for the CanExecute method is 'true'.
    /// </summary>
    public sealed class RelayCommand : IRelayCommand
    {
        /// <summary>
        /// Creates a new command that can always execute.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public RelayCommand(Action execute)
            : this(execute, DefaultCanExecute)
        {
        }

        /// <summary>
        /// Creates a new command with conditional execution.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            // Execute is mandatory; canExecute may be null, in which case CanExecute always
            // reports false.
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Handlers go both to CommandManager, so WPF requery re-evaluates the command, and to
            // the private event, so NotifyCanExecuteChanged can trigger it directly.
            add
            {
                CommandManager.RequerySuggested += value;

                CanExecuteChangedInternal += value;
            }

            // Removal mirrors add; RequerySuggested keeps weak references, while the private event
            // holds strong ones until removed.
            remove
            {
                CommandManager.RequerySuggested -= value;

                CanExecuteChangedInternal -= value;
            }
        }

        /// <summary>
        /// Notifies all instances that the <see cref="CanExecuteChanged"/> event has been raised
        /// </summary>
        public void NotifyCanExecuteChanged()
        {
            // Only handlers attached through CanExecuteChanged are raised; it runs on the calling
            // thread, so call it from the UI thread.
            CanExecuteChangedInternal?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to null.</param>
        public void Execute(object parameter)
        {
            // The parameter is ignored for this non-generic command.
            _execute();
        }

        /// <summary>
        /// The default return value for the CanExecute method is 'true'.
        /// </summary>
        /// <returns>Returns always true.</returns>
        private static bool DefaultCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to null.</param>
        /// <returns>Returns <see langword="true"/> if the command can execute. otherwise returns <see langword="false"/>.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool CanExecute(object parameter)
        {
            // A null predicate disables the command, unlike the one-argument constructor, which
            // supplies an always-true predicate.
            return _canExecute != null && _canExecute();
        }

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        private event EventHandler CanExecuteChangedInternal;

        /// <summary>
        /// The execution logic.
        /// </summary>
        private readonly Action _execute;

        /// <summary>
        /// The execution status logic.
        /// </summary>
        private readonly Func<bool> _canExecute;
    }

    /// <summary>
    /// A generic command whose sole purpose is to relay its functionality to other objects by invoking delegates. The default return value for the CanExecute method is 'true'.
    /// </summary>
    /// <typeparam name="T">The type of the command parameter</typeparam>
    public sealed class RelayCommand<T> : IRelayCommand<T>
    {
        /// <summary>
        /// Creates a new command that can always execute.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public RelayCommand(Action<T> execute)
            : this(execute, DefaultCanExecute)
        {
        }

        /// <summary>
        /// Creates a new command with conditional execution.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            // As in the non-generic command, a null canExecute means the command can never
            // execute.
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;

                CanExecuteChangedInternal += value;
            }

            remove
            {
                CommandManager.RequerySuggested -= value;

                CanExecuteChangedInternal -= value;
            }
        }

        /// <summary>
        /// Notifies all instances that the <see cref="CanExecuteChanged"/> event has been raised
        /// </summary>
        public void NotifyCanExecuteChanged()
        {
            CanExecuteChangedInternal?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The default return value for the CanExecute method is 'true'.
        /// </summary>
        /// <param name="parameter">The parameter to check.</param>
        /// <returns>Returns always true.</returns>
        private static bool DefaultCanExecute(T parameter)
        {
            return true;
        }

        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this value can be 'null'.</param>
        public void Execute(T parameter)
        {
            _execute(parameter);
        }

        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this value can be 'null'.</param>
        public void Execute(object parameter)
        {
            // The cast throws InvalidCastException for a mismatched type, and
            // NullReferenceException when T is a value type and the parameter is null.
            _execute((T)parameter);
        }

        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this value can be 'null'.</param>
        /// <returns>Returns <see langword="true"/> if the command can execute. otherwise returns <see langword="false"/>.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool CanExecute(T parameter)
        {
            // Null predicate yields false, so the command stays disabled.
            return _canExecute != null && _canExecute(parameter);
        }

        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this value can be 'null'.</param>
        /// <returns>Returns <see langword="true"/> if the command can execute. otherwise returns <see langword="false"/>.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool CanExecute(object parameter)
        {
            // Same cast rules as Execute(object): a null parameter with a value-type T throws
            // before the predicate runs.
            return _canExecute != null && _canExecute((T)parameter);
        }

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        private event EventHandler CanExecuteChangedInternal;

        /// <summary>
        /// The execution logic.
        /// </summary>
        private readonly Action<T> _execute;

        /// <summary>
        /// The execution status logic.
        /// </summary>
        private readonly Predicate<T> _canExecute;
    }
}
