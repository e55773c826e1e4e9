/*
 * Void callback given the current depth.
 */
namespace BRADENO.ServiceLayer.Concrete;

public delegate void GotoCurrent(double currentDepth);
