/*
 * Declares an internal five-value enumeration, visible only inside this assembly.
 */
namespace BRADENO.ServiceLayer.DataService.Concrete
{
    internal enum XmlResult
    {
        /// <summary>
        /// As the first member it has value 0, the default of an unset XmlResult.
        /// </summary>
        ReImport,
        ReKeinImport,
        ReVersionUnpassend,
        ReFehler,
        ReBenutzerabbruch
    }
}
