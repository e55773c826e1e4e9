namespace TORSATRA
{
    /// <summary>
    /// Host programs that DLLInit1 accepts; the numbers are the program IDs 0, 1 and 3 that every
    /// driver accepts.
    /// </summary>
    public enum DLL_ProgramID
    {
        Messprogramm = 0,
        BetaVersionMessprogramm = 1,
        Simulation = 3
    }
}
