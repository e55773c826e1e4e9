// Stand-in for the Abacus package, which no registry here serves: double-precision vectors and
// quaternions with the members that SINC's CalculationSINC calls, doing the real math.
namespace Abacus.DoublePrecision;

public struct Vector2
{
    public double X;
    public double Y;

    public Vector2(double x, double y)
    {
        X = x;
        Y = y;
    }

    /// <summary>Scales the vector to length 1 (a zero vector gives NaN components).</summary>
    public void Normalise()
    {
        double length = Math.Sqrt(X * X + Y * Y);
        X /= length;
        Y /= length;
    }
}

public struct Vector3
{
    public double X;
    public double Y;
    public double Z;

    public Vector3(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    /// <summary>Scales the vector to length 1 (a zero vector gives NaN components).</summary>
    public void Normalise()
    {
        double length = Math.Sqrt(X * X + Y * Y + Z * Z);
        X /= length;
        Y /= length;
        Z /= length;
    }
}

/// <summary>Quaternion I·i + J·j + K·k + U; U is the scalar part.</summary>
public struct Quaternion
{
    public double I;
    public double J;
    public double K;
    public double U;

    public Quaternion(double i, double j, double k, double u)
    {
        I = i;
        J = j;
        K = k;
        U = u;
    }

    /// <summary>Hamilton product: applying the result rotates by b first, then by a.</summary>
    public static Quaternion operator *(Quaternion a, Quaternion b)
    {
        return new Quaternion(
            a.U * b.I + a.I * b.U + a.J * b.K - a.K * b.J,
            a.U * b.J - a.I * b.K + a.J * b.U + a.K * b.I,
            a.U * b.K + a.I * b.J - a.J * b.I + a.K * b.U,
            a.U * b.U - a.I * b.I - a.J * b.J - a.K * b.K);
    }

    public Quaternion Conjugate()
    {
        return new Quaternion(-I, -J, -K, U);
    }

    public Quaternion Inverse()
    {
        double n = I * I + J * J + K * K + U * U;
        return new Quaternion(-I / n, -J / n, -K / n, U / n);
    }

    /// <summary>Rotates v by this (unit) quaternion: q·v·q⁻¹.</summary>
    public Vector3 Transform(Vector3 v)
    {
        Quaternion r = this * new Quaternion(v.X, v.Y, v.Z, 0.0) * Inverse();
        return new Vector3(r.I, r.J, r.K);
    }

    /// <summary>
    /// Euler angles of this unit quaternion in radians as (yaw, pitch, roll): the rotation is yaw
    /// about Y after pitch about X after roll about Z.
    /// </summary>
    public Vector3 ToYawPitchRoll()
    {
        double sinPitch = 2.0 * (U * I - J * K);
        double pitch = Math.Abs(sinPitch) >= 1.0 ? Math.CopySign(Math.PI / 2, sinPitch) : Math.Asin(sinPitch);
        double yaw = Math.Atan2(2.0 * (U * J + I * K), 1.0 - 2.0 * (I * I + J * J));
        double roll = Math.Atan2(2.0 * (U * K + I * J), 1.0 - 2.0 * (I * I + K * K));
        return new Vector3(yaw, pitch, roll);
    }
}
