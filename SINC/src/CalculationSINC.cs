/*
 * Converts raw accelerometer and magnetometer readings into orientation angles. Raw readings are
 * flipped into a common frame and normalised. Half-angle quaternions about Y and X then level the
 * gravity vector, and the magnetic vector is rotated by them. Its horizontal part is compared with
 * the stored 2D set point to build a Z rotation, and the product gives elevation, roll, azimuth
 * and a declination angle. The inclino helpers use only acceleration and keep no state.
 */
using System;
using Abacus.DoublePrecision;

namespace SINC
{
    public class CalculationSINC
    {
        public CalculationSINC()
        {
            // Gives the set point a default value so calculations work without a prior call.
            SetMagnetValuesInLocation(20.6541, 1.1555, -44.0811);
        }

        private Vector3 _mSetPoint;
        private Vector2 _mSetPoint2D;

        /// <summary>
        /// The horizontal part is normalised on its own, so (3, 4, 12) stores (3/13, 4/13, 12/13)
        /// and (0.6, 0.8).
        /// </summary>
        public void SetMagnetValuesInLocation(double mx, double my, double mz)
        {
            _mSetPoint = new Vector3(mx, my, mz);
            _mSetPoint.Normalise();

            _mSetPoint2D = new Vector2(mx, my);
            _mSetPoint2D.Normalise();
        }

        /// <summary>
        /// Wandel die Rohwerte in einen gemeinsamen Koordinatemsystem um.
        /// </summary>
        public Vector3 ARawValuesToVector(double axRaw, double ayRaw, double azRaw)
        {
            // All three acceleration axes are negated.
            return new Vector3(-(axRaw), -(ayRaw), -(azRaw));
        }

        /// <summary>
        /// Wandel die Rohwerte in einen gemeinsamen Koordinatemsystem um.
        /// </summary>
        public Vector3 MRawValuesToVector(double mxRaw, double myRaw, double mzRaw)
        {
            // Only X is negated, so (1, 2, 3) becomes (-1, 2, 3).
            return new Vector3(-(mxRaw), myRaw, mzRaw);
        }

        /// <summary>
        /// Rotate a vector by the rotation defined by another quaternion.
        /// </summary>
        private Vector3 Rotate(Quaternion q, Vector3 v)
        {
            // Turn the vector into a quaternion.
            var qv = new Quaternion(v.X, v.Y, v.Z, 0.0);

            // Apply the rotation.
            var rotated = q * qv * q.Inverse();

            // The real part is dropped, since rotating a pure quaternion by a unit quaternion
            // leaves it near zero.
            return new Vector3(rotated.I, rotated.J, rotated.K);
        }

        private Vector3 RotateInverse(Quaternion q, Vector3 v)
        {
            // For a unit quaternion the conjugate is the inverse, so this undoes Rotate.
            return Rotate(q.Conjugate(), v);
        }

        /// <summary>
        /// Berechne aus den Rohwerten die Eulerwinkel.
        /// </summary>
        public bool RawValuesToEulerAngles(double axRaw, double ayRaw, double azRaw, double mxRaw, double myRaw, double mzRaw, out double elevationResult, out double rollResult, out double azimuthResult, out double azimuthQuality, out double declinationAngle, out double inclinationAngle)
        {
            // Any exception zeroes every output and returns false.
            try
            {
                Vector3 a = ARawValuesToVector(axRaw, ayRaw, azRaw);
                Vector3 m = MRawValuesToVector(mxRaw, myRaw, mzRaw);

                a.Normalise();
                m.Normalise();


                double r = a.X;
                // For a unit vector this is the length of the (y, z) part, e.g. ax = 0.6 gives
                // 0.8.
                double cosGamma = Math.Sqrt(1.0 - r * r);


                Quaternion alpha;
                alpha = new Quaternion();

                // When |ax| exceeds about 0.995, the divisions by cosGamma become unstable. Both
                // vectors are then turned 20 degrees about Y first, and alpha is multiplied back
                // onto the result further down.
                bool rotated = Math.Abs(cosGamma) < 0.1;
                if (rotated)
                {
                    // korrigiere elevation Überlauf
                    double winkel = Math.PI * 20 / 180;// 20 Grad drehen.
                    double y = Math.Sin(winkel / 2);
                    var w = Math.Cos(winkel / 2);
                    alpha = new Quaternion(0.0, y, 0.0, w);

                    Vector3 ai = alpha.Transform(a);
                    Vector3 mi = alpha.Transform(m);
                    a = ai;
                    m = mi;
                    r = a.X;
                    cosGamma = Math.Sqrt(1.0 - r * r);
                }

                double sign = Math.Sign(a.X);
                // The half-angle identities sin(γ/2) = √((1−cosγ)/2) and cos(γ/2) = √((1+cosγ)/2)
                // apply here. For cosGamma 0.8 they give ±0.316 and 0.949, and the sign of a.X
                // picks the direction.
                double a1 = (sign * Math.Sqrt((1.0 - cosGamma) / 2.0));
                double a0 = Math.Sqrt((1 + cosGamma) / 2.0);
                Quaternion yrot = new Quaternion(0.0, a1, 0.0, a0);

                // Dividing by the (y, z) length puts (sinE, cosE) on the unit circle.
                var sinE = -a.Y / cosGamma;
                double cosE = -a.Z / cosGamma;


                sign = Math.Sign(sinE);
                // Without this, sinE = 0 with cosE = −1 would zero q2 instead of giving a half
                // turn.
                if (sign == 0) sign = 1;

                double q2 = (sign * Math.Sqrt((1 - cosE) / 2.0));
                double q3 = Math.Sqrt((1 + cosE) / 2.0);
                Quaternion xrot = new Quaternion(q2, 0.0, 0.0, q3);

                Quaternion zrot = yrot * xrot;

                // apply to North Vector
                Vector3 ni = zrot.Transform(m);
                // Only the levelled horizontal component is kept, renormalised to unit length.
                Vector2 n = new Vector2(ni.X, ni.Y);

                n.Normalise();

                // x is the cosine and y1 the cross product between heading and set point. For n =
                // (1, 0) and set point (0.6, 0.8), this gives c = 0.447 and d = 0.894.
                double x = (n.X * _mSetPoint2D.X + n.Y * _mSetPoint2D.Y);
                double y1 = (-n.Y * _mSetPoint2D.X + n.X * _mSetPoint2D.Y);

                sign = Math.Sign(y1);
                double c = Math.Sqrt((1 - x) / 2.0);

                c = sign * c;

                double d = Math.Sqrt((1 + x) / 2.0);
                Quaternion irot = new Quaternion(0.0, 0.0, c, d);

                // Quality is 100 when the levelled Z matches the set point and drops 100 per unit
                // of difference, e.g. 0.9 against 0.95 gives 95.
                azimuthQuality = (100.0 - Math.Abs(ni.Z - _mSetPoint.Z) * 100.0);

                // Summe
                Quaternion alpha_s1_s2_i;
                alpha_s1_s2_i = irot * yrot * xrot;
                if (rotated)
                    alpha_s1_s2_i *= alpha;

                Vector3 yawPitchRoll = alpha_s1_s2_i.ToYawPitchRoll();
                elevationResult = yawPitchRoll.X;
                rollResult = yawPitchRoll.Y;
                azimuthResult = yawPitchRoll.Z;

                Vector3 SINC_z, sphereVector1, sphereVector1b;

                // The raw, unnormalised X decides which body axis is rotated for declination.
                // Inclination stays 0 in both branches.
                if (Math.Abs(axRaw) > 707.1)// x is up y or z perpendicular to x == 1g
                {
                    SINC_z = new Vector3(0, 0, -1);
                    sphereVector1 = Rotate(alpha_s1_s2_i, SINC_z);
                    declinationAngle = Math.Atan2(sphereVector1.Y, sphereVector1.X);
                    inclinationAngle = 0;
                }
                else
                {
                    SINC_z = new Vector3(-1, 0, 0);
                    sphereVector1b = Rotate(alpha_s1_s2_i, SINC_z);
                    declinationAngle = Math.Atan2(sphereVector1b.Y, sphereVector1b.X);
                    inclinationAngle = 0;
                }

                return true;
            }
            catch
            {
                elevationResult = 0.0;
                rollResult = 0.0;
                azimuthResult = 0.0;
                azimuthQuality = 0.0;
                declinationAngle = 0.0;
                inclinationAngle = 0.0;

                return false;
            }
        }



        public bool CalcVerticalInclino(double axRaw, double ayRaw, double azRaw, double azimuth, double phi, out double aDirection, out double bDirection)
        {
            Vector3 a = ARawValuesToVector(axRaw, ayRaw, azRaw);

            // The acceleration (Z, Y) pair is turned by phi − azimuth. With delta 0, aDirection is
            // azRaw and bDirection is −ayRaw.
            double delta = -azimuth + phi;

            aDirection = -(a.Z * Math.Cos(delta) + a.Y * Math.Sin(delta));
            bDirection = (-a.Z * Math.Sin(delta) + a.Y * Math.Cos(delta));


            return true;
        }


        public bool CalcHorizontalInclino(double axRaw, double ayRaw, double azRaw, out double hDirection)
        {
            Vector3 a = ARawValuesToVector(axRaw, ayRaw, azRaw);

            // This yields −axRaw.
            hDirection = a.X;


            return true;
        }

    }
}
