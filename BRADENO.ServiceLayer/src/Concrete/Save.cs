/*
 * Parameterless void delegate, so handlers receive no data and report no outcome.
 */
namespace BRADENO.ServiceLayer.Concrete;

public delegate void Save();
