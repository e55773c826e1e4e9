/*
 * Mutable struct pairing a checked flag with level and project names.
 */
namespace BRADENO.ServiceLayer.Abstract;

public struct MessprojektExt
{
    public bool Checked;
    public string MLevelName;
    public string MProjectName;
}
