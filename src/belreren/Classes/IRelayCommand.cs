using System.Windows.Input;

namespace belreren.Classes
{
    /// <summary>
    /// A command that can be told to raise CanExecuteChanged.
    /// </summary>
    public interface IRelayCommand : ICommand
    {
        void NotifyCanExecuteChanged();
    }

    /// <summary>
    /// A command with a typed parameter.
    /// </summary>
    public interface IRelayCommand<in T> : IRelayCommand
    {
        bool CanExecute(T parameter);

        void Execute(T parameter);
    }
}
