namespace BRADENO.BusinessObjects
{
    /// <summary>
    /// The sensor types of a series. The value is the index into Sensor.Sensorclasses and the column
    /// of MValueRow, so the members follow the order of that table (logger categories ascending).
    /// </summary>
    public enum Sensortyp
    {
        A, B, BII, H, HII, T, X, Y, D, I, E, L, S, V,
        T1, T2, T3, T4,
        K1, K2, K3, K4, K5, K6, K7, K8,
        KI, KII, EI, EII,
        Q, U, Az, El, Ro, aX, aY, aZ, mX, mY, mZ
    }
}
