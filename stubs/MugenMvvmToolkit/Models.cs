// Stand-in for the MugenMvvmToolkit package: data constants, data contexts and the enums.
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using MugenMvvmToolkit.DataConstants;
using MugenMvvmToolkit.Interfaces.Callbacks;
using MugenMvvmToolkit.Interfaces.Models;
using MugenMvvmToolkit.Interfaces.ViewModels;

namespace MugenMvvmToolkit.Models
{
    /// <summary>
    /// A typed key of a data context; keys are told apart by reference.
    /// </summary>
    public class DataConstant
    {
        internal DataConstant(string id, bool notNull)
        {
            Id = id;
            NotNull = notNull;
        }

        public string Id { get; }

        internal bool NotNull { get; }

        public static DataConstant<T> Create<T>(Type type, string name, bool notNull = false)
        {
            return new DataConstant<T>(type.FullName + "." + name, notNull);
        }

        /// <summary>
        /// Named after the static member that the expression reads, e.g. () => IsNeedToValidate.
        /// </summary>
        public static DataConstant<T> Create<T>(Expression<Func<DataConstant<T>>> getConstant, bool notNull = false)
        {
            var member = ((MemberExpression)getConstant.Body).Member;
            return Create<T>(member.DeclaringType, member.Name, notNull);
        }

        public override string ToString() => Id;
    }

    public sealed class DataConstant<T> : DataConstant
    {
        internal DataConstant(string id, bool notNull)
            : base(id, notNull)
        {
        }

        public DataConstantValue ToValue(T value)
        {
            Check(value);
            return new DataConstantValue(this, value);
        }

        internal void Check(T value)
        {
            if (NotNull && value == null)
                throw new ArgumentNullException(Id);
        }
    }

    public readonly struct DataConstantValue
    {
        internal DataConstantValue(DataConstant dataConstant, object value)
        {
            DataConstant = dataConstant;
            Value = value;
        }

        internal DataConstant DataConstant { get; }

        internal object Value { get; }
    }

    public class DataContext : IDataContext
    {
        private readonly Dictionary<DataConstant, object> values = new Dictionary<DataConstant, object>();

        public DataContext(params DataConstantValue[] values)
        {
            foreach (var value in values)
                this.values[value.DataConstant] = value.Value;
        }

        /// <summary>
        /// A copy of the given context's entries.
        /// </summary>
        public DataContext(IDataContext context)
        {
            if (context is DataContext other)
                lock (other.values)
                    foreach (var pair in other.values)
                        values[pair.Key] = pair.Value;
        }

        public bool TryGetData<T>(DataConstant<T> dataConstant, out T data)
        {
            lock (values)
            {
                var found = values.TryGetValue(dataConstant, out var value);
                data = found ? (T)value : default;
                return found;
            }
        }

        public void AddOrUpdate<T>(DataConstant<T> dataConstant, T value)
        {
            dataConstant.Check(value);
            lock (values)
                values[dataConstant] = value;
        }

        public bool Remove(DataConstant dataConstant)
        {
            lock (values)
                return values.Remove(dataConstant);
        }

        public bool Contains(DataConstant dataConstant)
        {
            lock (values)
                return values.ContainsKey(dataConstant);
        }
    }

    public class ViewModelSettings
    {
        public IDataContext Metadata { get; } = new DataContext();
    }

    public enum DependencyLifecycle
    {
        SingleInstance,
        TransientInstance
    }

    /// <summary>
    /// How a parent follows a child's messages; view models here send none, so None is the only mode.
    /// </summary>
    public enum ObservationMode
    {
        None
    }

    public enum MessageButton
    {
        Ok,
        YesNo
    }

    public enum MessageImage
    {
        None,
        Error,
        Question
    }

    public enum MessageResult
    {
        None,
        Ok,
        Yes,
        No
    }

    public class AsyncOperation<T> : IAsyncOperation<T>, IOperationResult
    {
        public AsyncOperation(Task<T> task)
        {
            Task = task;
        }

        public Task<T> Task { get; }

        Task IAsyncOperation.Task => Task;

        object IOperationResult.Result => Task.Result;

        public TaskAwaiter<T> GetAwaiter() => Task.GetAwaiter();

        TaskAwaiter IAsyncOperation.GetAwaiter() => ((Task)Task).GetAwaiter();
    }

    /// <summary>
    /// What a dynamic presenter returns for a view model it shows: the view model's CloseAsync runs
    /// close (SetClosed when none is given), and the operation completes on SetClosed.
    /// </summary>
    public sealed class ShowOperation : AsyncOperation<object>
    {
        private readonly TaskCompletionSource<object> closed;
        private readonly IViewModel viewModel;
        private readonly Action close;

        public ShowOperation(IViewModel viewModel, Action close = null)
            : this(viewModel, close, new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously))
        {
        }

        private ShowOperation(IViewModel viewModel, Action close, TaskCompletionSource<object> closed)
            : base(closed.Task)
        {
            this.viewModel = viewModel;
            this.closed = closed;
            this.close = close ?? SetClosed;
            viewModel.Settings.Metadata.AddOrUpdate(ViewModelConstants.CloseHandler, this.close);
        }

        public void SetClosed()
        {
            if (viewModel.Settings.Metadata.TryGetData(ViewModelConstants.CloseHandler, out var handler) && handler == close)
                viewModel.Settings.Metadata.Remove(ViewModelConstants.CloseHandler);
            closed.TrySetResult(null);
        }
    }
}
