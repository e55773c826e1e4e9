// Stand-in for the Ninject package, which no registry here serves: a small working container with
// the members the project calls. Bound services resolve through their binding; an unbound concrete
// class is built with the constructor that has the most parameters this kernel can resolve.
using System.Reflection;
using Ninject.Modules;

namespace Ninject;

public interface IContext
{
    IKernel Kernel { get; }
}

public interface IKernel
{
    BindingSyntax<T> Bind<T>();

    void Load(params NinjectModule[] modules);

    object Get(Type service);

    T Get<T>();
}

public class ActivationException(string message) : Exception(message);

public sealed class Binding
{
    internal Func<IContext, object> Provider;
    internal bool Singleton;
    internal object Instance;
    internal bool Created;
}

public sealed class BindingSyntax<T>(Binding binding)
{
    public BindingSyntax<T> To<TImplementation>() where TImplementation : T => ToType(typeof(TImplementation));

    public BindingSyntax<T> ToSelf() => ToType(typeof(T));

    public BindingSyntax<T> ToConstant(T value)
    {
        binding.Provider = _ => value;
        return this;
    }

    public BindingSyntax<T> ToMethod(Func<IContext, T> method)
    {
        binding.Provider = context => method(context);
        return this;
    }

    public BindingSyntax<T> InSingletonScope()
    {
        binding.Singleton = true;
        return this;
    }

    private BindingSyntax<T> ToType(Type implementation)
    {
        binding.Provider = context => ((StandardKernel)context.Kernel).Create(implementation);
        return this;
    }
}

public class StandardKernel : IKernel, IContext
{
    private readonly Dictionary<Type, Binding> _bindings = new();
    private readonly object _lock = new();

    IKernel IContext.Kernel => this;

    public BindingSyntax<T> Bind<T>()
    {
        var binding = new Binding();
        binding.Provider = _ => Create(typeof(T));
        lock (_lock)
        {
            // Binding a type again replaces its earlier binding in this stub, whereas Ninject adds
            // a second binding and Get then throws because more than one binding matches.
            _bindings[typeof(T)] = binding;
        }
        return new BindingSyntax<T>(binding);
    }

    /// <summary>
    /// A module is loaded again each time it is passed here, whereas Ninject throws when a module
    /// with the same name is already loaded.
    /// </summary>
    public void Load(params NinjectModule[] modules)
    {
        foreach (var module in modules)
        {
            module.Kernel = this;
            module.Load();
        }
    }

    public T Get<T>() => (T)Get(typeof(T));

    public object Get(Type service)
    {
        Binding binding;
        lock (_lock)
        {
            _bindings.TryGetValue(service, out binding);
        }
        if (binding == null)
        {
            return Create(service);
        }
        if (!binding.Singleton)
        {
            return binding.Provider(this);
        }
        lock (binding)
        {
            if (!binding.Created)
            {
                binding.Instance = binding.Provider(this);
                binding.Created = true;
            }
            return binding.Instance;
        }
    }

    internal object Create(Type type)
    {
        if (!CanCreate(type, []))
        {
            throw new ActivationException($"Error activating {type.FullName}: no binding and no constructor whose parameters can be resolved.");
        }
        var constructor = type.GetConstructors()
            .Where(c => c.GetParameters().All(p => CanResolve(p.ParameterType, [type])))
            .OrderByDescending(c => c.GetParameters().Length)
            .First();
        var arguments = constructor.GetParameters().Select(p => Get(p.ParameterType)).ToArray();
        try
        {
            return constructor.Invoke(arguments);
        }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }
    }

    private bool CanResolve(Type type, Type[] path)
    {
        lock (_lock)
        {
            if (_bindings.ContainsKey(type))
            {
                return true;
            }
        }
        return CanCreate(type, path);
    }

    private bool CanCreate(Type type, Type[] path)
    {
        if (!type.IsClass || type.IsAbstract || type == typeof(string) || path.Contains(type))
        {
            return false;
        }
        Type[] next = [.. path, type];
        return type.GetConstructors().Any(c => c.GetParameters().All(p => CanResolve(p.ParameterType, next)));
    }
}
