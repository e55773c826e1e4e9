/*
 * Defines a contract exposing a Guid identifier plus name and description strings.
 */
using Ninject;
using Omu.ValueInjecter;

namespace BRADENO.BusinessObjects.Abstract
{
    public interface ILannelioObject
    {
        Guid GlobalId { get; set; }

        string Name { get; set; }

        string Description { get; set; }
    }
}
