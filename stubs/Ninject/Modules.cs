// Stand-in for the Ninject package: the module base class that IocModule derives from.
namespace Ninject.Modules;

public abstract class NinjectModule
{
    public IKernel Kernel { get; internal set; }

    public abstract void Load();

    protected BindingSyntax<T> Bind<T>() => Kernel.Bind<T>();
}
