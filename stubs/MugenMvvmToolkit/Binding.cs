// Stand-in for the MugenMvvmToolkit package: the binding resources that LocalizationManager registers.
using MugenMvvmToolkit.Binding.Models;
using MugenMvvmToolkit.Interfaces.Models;

namespace MugenMvvmToolkit.Binding
{
    public static class BindingServiceProvider
    {
        public static BindingResourceResolver ResourceResolver { get; } = new BindingResourceResolver();
    }

    /// <summary>
    /// Keeps resource objects and methods by name.
    /// </summary>
    public class BindingResourceResolver
    {
        private readonly Dictionary<string, BindingResourceObject> objects = new Dictionary<string, BindingResourceObject>();
        private readonly Dictionary<string, BindingResourceMethod> methods = new Dictionary<string, BindingResourceMethod>();

        public void AddObject(string name, BindingResourceObject obj, bool rewrite) => Add(objects, name, obj, rewrite);

        public void AddMethod(string name, BindingResourceMethod method, bool rewrite) => Add(methods, name, method, rewrite);

        public BindingResourceMethod ResolveMethod(string name) => Resolve(methods, name);

        private static void Add<T>(Dictionary<string, T> items, string name, T item, bool rewrite)
        {
            lock (items)
            {
                if (!rewrite && items.ContainsKey(name))
                    throw new ArgumentException($"'{name}' is already added.", nameof(name));
                items[name] = item;
            }
        }

        private static T Resolve<T>(Dictionary<string, T> items, string name) where T : class
        {
            lock (items)
                return items.TryGetValue(name, out var item) ? item : null;
        }
    }
}

namespace MugenMvvmToolkit.Binding.Models
{
    public class BindingResourceObject
    {
        private readonly object value;

        /// <summary>
        /// A weak resource does not keep its value alive.
        /// </summary>
        public BindingResourceObject(object value, bool isWeak)
        {
            this.value = isWeak ? new WeakReference(value) : value;
        }

        public object Value => value is WeakReference reference ? reference.Target : value;
    }

    public class BindingResourceMethod
    {
        private readonly Func<IList<Type>, object[], IDataContext, object> method;

        public BindingResourceMethod(Func<IList<Type>, object[], IDataContext, object> method, Type returnType)
        {
            this.method = method;
        }

        public object Invoke(IList<Type> typeArgs, object[] args, IDataContext context) => method(typeArgs, args, context);
    }
}

namespace MugenMvvmToolkit.Binding.Interfaces.Models
{
    /// <summary>
    /// An object whose members a binding reaches by name.
    /// </summary>
    public interface IDynamicObject
    {
        IDisposable TryObserve(string member, IEventListener listener);
        object GetMember(string member, IList<object> args);
        void SetMember(string member, IList<object> args);
        object GetIndex(IList<object> indexes, IDataContext context);
        void SetIndex(IList<object> indexes, IDataContext context);
        object InvokeMember(string member, IList<object> args, IList<Type> typeArgs, IDataContext context);
    }

    public interface IEventListener
    {
    }
}
