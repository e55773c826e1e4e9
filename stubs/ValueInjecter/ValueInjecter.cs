// Stand-in for the Omu.ValueInjecter package, which no registry here serves: copies every public
// readable property of the source to the writable public property of the same name and type on the
// target, leaving out the names a LoopInjection is told to ignore.
using Omu.ValueInjecter.Injections;

namespace Omu.ValueInjecter
{
    public static class StaticValueInjecter
    {
        public static object InjectFrom(object target, LoopInjection injection, object source)
        {
            injection.Inject(source, target);
            return target;
        }
    }

    public static class ValueInjecterExtensions
    {
        public static object InjectFrom(this object target, object source) => StaticValueInjecter.InjectFrom(target, new LoopInjection(), source);

        public static object InjectFrom(this object target, LoopInjection injection, object source) => StaticValueInjecter.InjectFrom(target, injection, source);
    }
}

namespace Omu.ValueInjecter.Injections
{
    public class LoopInjection(string[] ignoredProps)
    {
        public LoopInjection() : this([])
        {
        }

        public void Inject(object source, object target)
        {
            foreach (var sourceProperty in source.GetType().GetProperties())
            {
                if (!sourceProperty.CanRead || sourceProperty.GetIndexParameters().Length > 0 || ignoredProps.Contains(sourceProperty.Name))
                {
                    continue;
                }
                var targetProperty = target.GetType().GetProperty(sourceProperty.Name);
                if (targetProperty != null && targetProperty.CanWrite && targetProperty.SetMethod.IsPublic && targetProperty.PropertyType == sourceProperty.PropertyType)
                {
                    targetProperty.SetValue(target, sourceProperty.GetValue(source));
                }
            }
        }
    }
}
