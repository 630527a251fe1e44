// Stand-in for the MugenMvvmToolkit package: the view model base classes.
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MugenMvvmToolkit.Collections;
using MugenMvvmToolkit.DataConstants;
using MugenMvvmToolkit.Infrastructure.Validation;
using MugenMvvmToolkit.Interfaces;
using MugenMvvmToolkit.Interfaces.Callbacks;
using MugenMvvmToolkit.Interfaces.Models;
using MugenMvvmToolkit.Interfaces.ViewModels;
using MugenMvvmToolkit.Models;

namespace MugenMvvmToolkit.ViewModels
{
    public abstract class ViewModelBase : IViewModel
    {
        private readonly CancellationTokenSource disposeCancellation = new CancellationTokenSource();
        private int busyCount;
        private int initialized;

        public event PropertyChangedEventHandler PropertyChanged;

        public ViewModelSettings Settings { get; } = new ViewModelSettings();

        public bool IsBusy => Volatile.Read(ref busyCount) > 0;

        /// <summary>
        /// Cancelled by Dispose.
        /// </summary>
        protected CancellationToken DisposeCancellationToken => disposeCancellation.Token;

        public void InitializeViewModel(IDataContext context)
        {
            if (Interlocked.Exchange(ref initialized, 1) == 1)
                return;
            if (context.TryGetData(ViewModelConstants.ParentViewModel, out var parent))
                Settings.Metadata.AddOrUpdate(ViewModelConstants.ParentViewModel, parent);
            OnInitializing(context);
            OnInitialized();
        }

        protected virtual void OnInitializing(IDataContext context)
        {
        }

        protected virtual void OnInitialized()
        {
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// IsBusy stays true until every token that BeginBusy returned is disposed.
        /// </summary>
        protected IDisposable BeginBusy()
        {
            if (Interlocked.Increment(ref busyCount) == 1)
                OnPropertyChanged(nameof(IsBusy));
            return new BusyToken(this);
        }

        /// <summary>
        /// Creates a child view model through the view model provider; the child knows this one as
        /// its parent.
        /// </summary>
        protected T GetViewModel<T>(params DataConstantValue[] parameters) where T : IViewModel
        {
            return GetViewModel<T>(null, parameters);
        }

        protected T GetViewModel<T>(ObservationMode? observationMode, params DataConstantValue[] parameters) where T : IViewModel
        {
            var context = new DataContext(parameters);
            context.AddOrUpdate(ViewModelConstants.ParentViewModel, this);
            return (T)ToolkitServiceProvider.Get<IViewModelProvider>().GetViewModel(typeof(T), context);
        }

        public void Dispose()
        {
            disposeCancellation.Cancel();
        }

        private sealed class BusyToken : IDisposable
        {
            private ViewModelBase owner;

            public BusyToken(ViewModelBase owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                var viewModel = Interlocked.Exchange(ref owner, null);
                if (viewModel != null && Interlocked.Decrement(ref viewModel.busyCount) == 0)
                    viewModel.OnPropertyChanged(nameof(IsBusy));
            }
        }
    }

    public abstract class CloseableViewModel : ViewModelBase
    {
        /// <summary>
        /// Closes whatever shows this view model, which completes the operation that showed it.
        /// </summary>
        public Task CloseAsync()
        {
            return ToolkitExtensions.CloseAsync(this);
        }
    }

    public class MultiViewModel<T> : ViewModelBase, IMultiViewModel where T : class, IViewModel
    {
        private T selectedItem;

        public MultiViewModel()
        {
            // A removed selection moves to the last item left.
            ItemsSource.CollectionChanged += (sender, args) =>
            {
                if (SelectedItem != null && !ItemsSource.Contains(SelectedItem))
                    SelectedItem = ItemsSource.LastOrDefault();
            };
        }

        public SynchronizedNotifiableCollection<T> ItemsSource { get; } = new SynchronizedNotifiableCollection<T>();

        public T SelectedItem
        {
            get => selectedItem;
            set
            {
                if (Equals(value, selectedItem))
                    return;
                selectedItem = value;
                OnPropertyChanged();
            }
        }

        IAsyncOperation IMultiViewModel.TryShow(IViewModel viewModel)
        {
            if (!(viewModel is T item))
                return null;
            // Closing the item removes it; leaving the items, by close or removal, completes the operation.
            var operation = new ShowOperation(item, () => ItemsSource.Remove(item));
            ItemsSource.CollectionChanged += OnChanged;
            if (!ItemsSource.Contains(item))
                ItemsSource.Add(item);
            SelectedItem = item;
            return operation;

            void OnChanged(object sender, EventArgs args)
            {
                if (ItemsSource.Contains(item))
                    return;
                ItemsSource.CollectionChanged -= OnChanged;
                operation.SetClosed();
            }
        }
    }

    /// <summary>
    /// Runs the validators registered for its type on ValidateAsync (all properties) and after each
    /// property change (that property), and reports their messages through INotifyDataErrorInfo.
    /// </summary>
    public abstract class ValidatableViewModel : CloseableViewModel, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, object[]> errors = new Dictionary<string, object[]>();
        private IList<ValidatorBase> validators;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool IsValid => !HasErrors;

        public bool HasErrors
        {
            get
            {
                lock (errors)
                    return errors.Count > 0;
            }
        }

        private IList<ValidatorBase> Validators => LazyInitializer.EnsureInitialized(ref validators,
            () => ToolkitServiceProvider.Get<IValidatorProvider>().GetValidators(this, new ValidatorContext(Settings.Metadata)));

        public IEnumerable GetErrors(string propertyName)
        {
            lock (errors)
            {
                if (string.IsNullOrEmpty(propertyName))
                    return errors.Values.SelectMany(messages => messages).ToArray();
                return errors.TryGetValue(propertyName, out var messages) ? messages : new object[0];
            }
        }

        public Task ValidateAsync()
        {
            return ValidateAsync(null);
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);
            if (!string.IsNullOrEmpty(propertyName) && propertyName != nameof(IsValid) && propertyName != nameof(HasErrors))
                ValidateAsync(propertyName);
        }

        private async Task ValidateAsync(string propertyName)
        {
            foreach (var validator in Validators)
                SetErrors(propertyName, await validator.ValidateAsync(propertyName, DisposeCancellationToken));
        }

        /// <summary>
        /// The validated property (all of them when null) loses its old messages, then each result
        /// entry sets its property's messages: a string is one message, null clears them.
        /// </summary>
        private void SetErrors(string propertyName, IDictionary<string, IEnumerable> result)
        {
            var wasValid = IsValid;
            var changed = new HashSet<string>();
            lock (errors)
            {
                if (propertyName == null)
                {
                    changed.UnionWith(errors.Keys);
                    errors.Clear();
                }
                else if (errors.Remove(propertyName))
                    changed.Add(propertyName);

                foreach (var pair in result)
                {
                    var messages = pair.Value is string message ? new object[] { message } : pair.Value?.Cast<object>().ToArray();
                    if (messages != null && messages.Length > 0)
                    {
                        errors[pair.Key] = messages;
                        changed.Add(pair.Key);
                    }
                    else if (errors.Remove(pair.Key))
                        changed.Add(pair.Key);
                }
            }

            foreach (var name in changed)
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(name));
            if (wasValid != IsValid)
            {
                OnPropertyChanged(nameof(IsValid));
                OnPropertyChanged(nameof(HasErrors));
            }
        }
    }
}
