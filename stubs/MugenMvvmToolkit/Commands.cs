// Stand-in for the MugenMvvmToolkit package: the relay commands.
using System.ComponentModel;
using System.Windows.Input;

namespace MugenMvvmToolkit.Models
{
    /// <summary>
    /// Without allowMultipleExecution the command cannot run again while it runs. Each notifier's
    /// PropertyChanged raises CanExecuteChanged, on the thread that created the command.
    /// </summary>
    public abstract class RelayCommandBase : ICommand
    {
        private readonly Func<object, Task> execute;
        private readonly Func<object, bool> canExecute;
        private readonly bool allowMultipleExecution;
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private int running;

        protected RelayCommandBase(Func<object, Task> execute, Func<object, bool> canExecute, bool allowMultipleExecution, object[] notifiers)
        {
            this.execute = execute;
            this.canExecute = canExecute;
            this.allowMultipleExecution = allowMultipleExecution;
            foreach (var notifier in notifiers.OfType<INotifyPropertyChanged>())
                notifier.PropertyChanged += (sender, args) => RaiseCanExecuteChanged();
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return (allowMultipleExecution || Volatile.Read(ref running) == 0) && (canExecute == null || canExecute(parameter));
        }

        public async void Execute(object parameter)
        {
            await ExecuteAsync(parameter);
        }

        /// <summary>
        /// Runs the command when it can execute; completes when the execution does.
        /// </summary>
        public async Task ExecuteAsync(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            Interlocked.Increment(ref running);
            RaiseCanExecuteChanged();
            try
            {
                await execute(parameter);
            }
            finally
            {
                Interlocked.Decrement(ref running);
                RaiseCanExecuteChanged();
            }
        }

        private void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null)
                return;
            if (context == null || context == SynchronizationContext.Current)
                handler(this, EventArgs.Empty);
            else
                context.Post(state => handler(this, EventArgs.Empty), null);
        }

        protected static T Cast<T>(object parameter) => parameter is T value ? value : default;
    }

    public class RelayCommand : RelayCommandBase
    {
        public RelayCommand(Action execute)
            : base(p =>
            {
                execute();
                return Task.CompletedTask;
            }, null, true, new object[0])
        {
        }
    }

    public class RelayCommand<T> : RelayCommandBase
    {
        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
            : base(p =>
            {
                execute(Cast<T>(p));
                return Task.CompletedTask;
            }, canExecute == null ? null : p => canExecute(Cast<T>(p)), true, new object[0])
        {
        }
    }

    public class AsyncRelayCommand : RelayCommandBase
    {
        public AsyncRelayCommand(Func<Task> execute, bool allowMultipleExecution = false)
            : this(execute, null, allowMultipleExecution)
        {
        }

        public AsyncRelayCommand(Func<Task> execute, Func<bool> canExecute, params object[] notifiers)
            : this(execute, canExecute, false, notifiers)
        {
        }

        public AsyncRelayCommand(Func<Task> execute, Func<bool> canExecute, bool allowMultipleExecution, params object[] notifiers)
            : base(p => execute(), canExecute == null ? null : p => canExecute(), allowMultipleExecution, notifiers)
        {
        }
    }

    public class AsyncRelayCommand<T> : RelayCommandBase
    {
        public AsyncRelayCommand(Func<T, Task> execute)
            : base(p => execute(Cast<T>(p)), null, false, new object[0])
        {
        }
    }
}
