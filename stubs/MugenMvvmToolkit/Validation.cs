// Stand-in for the MugenMvvmToolkit package: validators and their registry.
using System.Collections;
using MugenMvvmToolkit.Interfaces;
using MugenMvvmToolkit.Interfaces.Models;

namespace MugenMvvmToolkit.Infrastructure.Validation
{
    public abstract class ValidatorBase
    {
        public static readonly Task<IDictionary<string, IEnumerable>> EmptyResult =
            Task.FromResult<IDictionary<string, IEnumerable>>(new Dictionary<string, IEnumerable>());

        internal object instance;

        protected ValidatorContext Context { get; private set; }

        internal void Initialize(object validated, ValidatorContext context)
        {
            instance = validated;
            Context = context;
        }

        /// <summary>
        /// All properties when propertyName is null. The result maps property names to messages.
        /// </summary>
        internal Task<IDictionary<string, IEnumerable>> ValidateAsync(string propertyName, CancellationToken token)
        {
            return propertyName == null ? ValidateInternalAsync(token) : ValidateInternalAsync(propertyName, token);
        }

        protected abstract Task<IDictionary<string, IEnumerable>> ValidateInternalAsync(string propertyName, CancellationToken token);

        protected abstract Task<IDictionary<string, IEnumerable>> ValidateInternalAsync(CancellationToken token);

        protected static Task<IDictionary<string, IEnumerable>> FromResult(IDictionary<string, IEnumerable> result)
        {
            return Task.FromResult(result);
        }
    }

    public abstract class ValidatorBase<T> : ValidatorBase
    {
        protected T Instance => (T)instance;
    }

    public class ValidatorContext
    {
        public ValidatorContext(IDataContext validationMetadata)
        {
            ValidationMetadata = validationMetadata;
        }

        /// <summary>
        /// The validated view model's Settings.Metadata.
        /// </summary>
        public IDataContext ValidationMetadata { get; }
    }

    public class ValidatorProvider : IValidatorProvider
    {
        private readonly List<Type> validatorTypes = new List<Type>();
        private readonly IocContainer container;

        public ValidatorProvider(IocContainer container)
        {
            this.container = container;
        }

        public void Register<TValidator>() where TValidator : ValidatorBase
        {
            lock (validatorTypes)
                if (!validatorTypes.Contains(typeof(TValidator)))
                    validatorTypes.Add(typeof(TValidator));
        }

        public IList<ValidatorBase> GetValidators(object instance, ValidatorContext context)
        {
            Type[] types;
            lock (validatorTypes)
                types = validatorTypes.Where(type => ValidatedType(type).IsInstanceOfType(instance)).ToArray();
            var validators = new List<ValidatorBase>();
            foreach (var type in types)
            {
                var validator = (ValidatorBase)container.Get(type);
                validator.Initialize(instance, context);
                validators.Add(validator);
            }

            return validators;
        }

        private static Type ValidatedType(Type validatorType)
        {
            while (!validatorType.IsGenericType || validatorType.GetGenericTypeDefinition() != typeof(ValidatorBase<>))
                validatorType = validatorType.BaseType;
            return validatorType.GetGenericArguments()[0];
        }
    }
}
