using Ninject;
using Ninject.Parameters;
using Omu.ValueInjecter;

namespace BRADENO.BusinessObjects.Abstract
{
    public interface ILannelioObject
    {
    }
}
