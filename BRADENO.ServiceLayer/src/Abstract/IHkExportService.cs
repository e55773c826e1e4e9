/*
 * Exports a VertTunnel together with HkExportData through OPC UA and returns a bool; HkExportData
 * carries fixed-size float arrays for depth, coordinates and angle.
 */
namespace BRADENO.ServiceLayer.Abstract;

using BRADENO.BusinessObjects;

public interface IHkExportService
{
    bool ExportToOPCUA(VertTunnel vertTunnel, HkExportData exportData);
}

public struct HkExportData
{
    public int ArrayLength;
    public short MeasIdx;
    public short State;
    public float[] Depth;
    public float[] XCoord;
    public float[] YCoord;
    public float[] ZCoord;
    public float[] AlphaAng;

    /// <summary>
    /// Every array gets ArrayLength, 150, elements; changing ArrayLength afterwards does not resize
    /// them.
    /// </summary>
    public HkExportData()
    {
        ArrayLength = 150;
        MeasIdx = 0;
        State = 0;
        Depth = new float[ArrayLength];
        XCoord = new float[ArrayLength];
        YCoord = new float[ArrayLength];
        ZCoord = new float[ArrayLength];
        AlphaAng = new float[ArrayLength];
    }
}
