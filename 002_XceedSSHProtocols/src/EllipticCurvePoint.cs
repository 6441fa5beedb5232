using System.IO;
using Xceed.Utils.Numerics;

namespace Xceed.SSH.Protocols
{
    internal struct EllipticCurvePoint
    {
#region X

        public BigInteger X;
        #endregion

#region Y
        public BigInteger Y;

#endregion

#region Z
        public BigInteger Z;
#endregion

#region ctor
        public EllipticCurvePoint(BigInteger x, BigInteger y)
        {
            this.X = x;
            this.Y = y;
            this.Z = null;
        }

        public EllipticCurvePoint(BigInteger x, BigInteger y, BigInteger z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public EllipticCurvePoint(int[] x, int[] y)
        {
            X = new BigInteger(x);
            Y = new BigInteger(y);
            Z = null;
        }
#endregion

        public void Clear()
        {
            if ((object)X != null)
            {
                X.Clear();
                X = null;
            }

            if ((object)Y != null)
            {
                Y.Clear();
                Y = null;
            }

            if ((object)Z != null)
            {
                Z.Clear();
                Z = null;
            }
        }


        public static EllipticCurvePoint FromOctetString(byte[] octetString,
                                                         int[] coefficientA,
                                                         int[] coefficientB,
                                                         int[] groupOrder)
        {
            EllipticCurvePoint point = new EllipticCurvePoint((BigInteger)null, (BigInteger)null);

            if (octetString == null
                || octetString.Length == 0
                || (octetString.Length == 1
                    && octetString[0] == 0))
            {
                point.X = new BigInteger();
                point.Y = new BigInteger();
                return point;
            }

            int ffirstNibble = octetString[0] - 0x02;
            if (ffirstNibble == 2)
            {
                int feltlen = (octetString.Length - 1) / 2;
                BigInteger x = new BigInteger(octetString, 0x01, feltlen);
                BigInteger y = new BigInteger(octetString, 0x01 + feltlen, feltlen);
                point.X = x;
                point.Y = y;
            }
            else if ((ffirstNibble == 0x00) || (ffirstNibble == 0x01))
            {
                BigInteger x = new BigInteger(octetString, 0x01, octetString.Length - 0x01);
                BigInteger a = new BigInteger(coefficientA);
                BigInteger b = new BigInteger(coefficientB);
                BigInteger n = new BigInteger(groupOrder);
                BigInteger ysq = ((x ^ 3) + (a * x) + b) % n % n;
                BigInteger y = ysq.sqrt();
                BigInteger ysim;
                if (ffirstNibble == 0x00)
                    ysim = y;
                else
                    ysim = n - y;
                point.X = x;
                point.Y = ysim;
            }
            else
            {
                throw new InvalidDataException(string.Format(
                                                   "Elliptic curve point header byte is {0} when it should be 2, 3 or 4",
                                                   ffirstNibble + 2));
            }
            return point;
        }

        private static byte[] ToOctetStringCommon(EllipticCurvePoint point, WeierstrassEllipticCurve curve)
        {
            byte[] result = null;
            if (((object)point.X == null && (object)point.Y == null)
                || (point.X == 0 || point.Y == 0))
            {
                result = new byte[1] { 0 };
            }

            return result;
        }

        public static byte[] ToOctetStringUncompressed(EllipticCurvePoint point, WeierstrassEllipticCurve curve)
        {
            byte[] octetString = ToOctetStringCommon(point, curve);
            if (octetString != null)
            {
                return octetString;
            }

            BigInteger p = new BigInteger(curve.Prime);
            int feltlen = p.bitCount();
            int octetlen = feltlen >> 3;
            if ((feltlen & 7) != 0)
                ++octetlen;

            octetString = new byte[1 + (octetlen * 2)];
            octetString[0] = 0x04;
            point.X.getBytes(false, octetString, 1, octetlen);
            point.Y.getBytes(false, octetString, 1 + octetlen, octetlen);

            return octetString;
        }

        public static byte[] ToOctetStringCompressed(EllipticCurvePoint point, WeierstrassEllipticCurve curve)
        {
            byte[] octetString = ToOctetStringCommon(point, curve);
            if (octetString != null)
            {
                return octetString;
            }

            BigInteger p = new BigInteger(curve.Prime);
            int feltlen = p.bitCount();
            int octetlen = feltlen >> 3;
            if ((feltlen & 7) != 0)
                ++octetlen;

            octetString = new byte[1 + octetlen];
            if ((point.Y % 2) == 0)
                octetString[0] = 0x02;
            else
                octetString[0] = 0x03;

            point.X.getBytes(true, octetString, 1, octetlen);

            return octetString;
        }

        public static EllipticCurvePoint ScalarMultiplication(int[] x, int[] y, BigInteger multiplicator,
                                                              int[] prime, int[] coefficientA, bool aminus3)
        {
            BigInteger bix = new BigInteger(x);
            BigInteger biy = new BigInteger(y);
            BigInteger bip = new BigInteger(prime);
            BigInteger bia = new BigInteger(coefficientA);
            BigInteger lOne = new BigInteger(1L);
            BigInteger leight = new BigInteger(8L);

            return ScalarMultiplication(bix, biy, multiplicator,
                                        bip, bia,
                                        lOne, leight, aminus3);
        }

        public static EllipticCurvePoint ScalarMultiplication(BigInteger x, BigInteger y, BigInteger multiplicator,
                                                              BigInteger prime, BigInteger coefficientA,
                                                              BigInteger one, BigInteger eight, bool aminus3)
        {
            EllipticCurvePoint result = ScalarMultiplicationRaw(x, y, multiplicator, prime, coefficientA, one, eight, aminus3);
            if (!NormalizePoint(ref result, prime))
            {
                throw new SSHKeyExchangeException("Cannot normalize point after scalar multiplication", new object[0]);
            }
            return result;
        }

        public static EllipticCurvePoint ScalarMultiplicationRaw(BigInteger x, BigInteger y, BigInteger multiplicator,
                                                                 BigInteger prime, BigInteger coefficientA,
                                                                 BigInteger one, BigInteger eight, bool aminus3)
        {
            EllipticCurvePoint basePoint = new EllipticCurvePoint(new BigInteger(x), new BigInteger(y));
            EllipticCurvePoint point = new EllipticCurvePoint(new BigInteger(), new BigInteger());

            BigInteger curveP = prime;
            BigInteger curveA = coefficientA;
            BigInteger m = multiplicator;

            int chunks = m.bitCount();
            for (int i = 0; i < chunks; ++i)
            {
                if (m.getBit(i) == 1)
                {
                    point = AddPoint3(point, basePoint, curveP, curveA, one, eight, aminus3);
                }
                if (i + 1 != chunks)
                {
                    basePoint = DoublePoint3(basePoint, curveP, curveA, one, eight, aminus3);
                }
            }
            return point;
        }

        internal static bool NormalizePoint(ref EllipticCurvePoint a, BigInteger p)
        {
            if (a.Y == 0)
                return true;

            if ((object)a.X == null || (object)a.Y == null)
                return false;

            if ((object)a.Z == null)
                return true;

            BigInteger z2 = a.Z.modPow(2, p);
            BigInteger z2inv = z2.modInverse(p);
            if ((object)z2inv == null)
                return false;
            BigInteger x = a.X.modMul(z2inv, p);

            var z3inv = z2.modMul(a.Z, p).modInverse(p);
            if ((object)z3inv == null)
                return false;
            BigInteger y = a.Y.modMul(z3inv, p);


            a.X = x;
            a.Y = y;
            a.Z = null;
            return true;
        }

        public bool IsOnCurve(WeierstrassEllipticCurve curve)
        {
            return IsOnCurve(X, Y, curve);
        }

        public static bool IsOnCurve(int[] x, int[] y,
                                     WeierstrassEllipticCurve curve)
        {
            BigInteger bix = new BigInteger(x);
            BigInteger biy = new BigInteger(y);
            return IsOnCurve(bix, biy, curve);
        }

        internal static bool IsOnCurve(BigInteger x, BigInteger y,
                              WeierstrassEllipticCurve curve)
        {
            BigInteger a = new BigInteger(curve.CoefficientA);
            BigInteger b = new BigInteger(curve.CoefficientB);
            BigInteger p = new BigInteger(curve.Prime);
            return IsOnCurve(x, y, a, b, p);
        }

        internal static bool IsOnCurve(BigInteger x, BigInteger y,
                              BigInteger a, BigInteger b, BigInteger p)
        {

            if (x == 0 && y == 0)
                return true;

            var lhs = y.modPow(2, p);
            return lhs.modSub(x.modPow(3, p), p).modSub(a.modMul(x, p), p).modSub(b, p) == 0;
        }

        public static EllipticCurvePoint AddPoint3(EllipticCurvePoint a, EllipticCurvePoint b,
                                          BigInteger p, BigInteger curve_a,
                                          BigInteger one, BigInteger eight,
                                          bool aminus3)
        {
            if (a.X == 0)
                return b;
            if (b.X == 0)
                return a;

            BigInteger u1, u2, s1, s2, h, r;
            BigInteger u1L, u1H, s1L, s1H;
            BigInteger hS;
            BigInteger x3, y3, z3, zu;
            if ((object)b.Z != null)
            {
                u1L = b.Z.modPow(2, p);
                u1 = a.X.modMul(u1L, p);
                u1H = u1L.modMul(b.Z, p);
                s1 = a.Y.modMul(u1H, p);
            }
            else
            {
                u1 = new BigInteger(a.X);
                s1 = new BigInteger(a.Y);
            }
            if ((object)a.Z != null)
            {
                s1L = a.Z.modPow(2, p);
                u2 = b.X.modMul(s1L, p);
                s1H = s1L.modMul(a.Z, p);
                s2 = b.Y.modMul(s1H, p);
            }
            else
            {
                u2 = new BigInteger(b.X);
                s2 = new BigInteger(b.Y);
            }


            if (u1 == u2)
            {
                if (s1 == s2)
                    return DoublePoint3(a, p, curve_a, one, eight, aminus3);

                EllipticCurvePoint inf = new EllipticCurvePoint(new BigInteger(0L), new BigInteger(0L));
                return inf;
            }

            h = u2.modSub(u1, p);
            r = s2.modSub(s1, p);

            hS = h.modPow(2, p);
            zu = u1.modMul(hS, p);
            var hCube = hS.modMul(h, p);

            var rSq = r.modPow(2, p);
            var doubleZu = DoubleField(zu, p);
            x3 = rSq.modSub(hCube, p).modSub(doubleZu, p);

            var xDiff = zu.modSub(x3, p);
            var rxDiff = r.modMul(xDiff, p);
            var s1hCube = s1.modMul(hCube, p);
            y3 = rxDiff.modSub(s1hCube, p);

            if ((object)b.Z != null && (object)a.Z != null)
            {
                var a_b_z = a.Z.modMul(b.Z, p);
                z3 = h.modMul(a_b_z, p);
            }
            else if ((object)a.Z != null)
            {
                z3 = h.modMul(a.Z, p);
            }
            else if ((object)b.Z != null)
            {
                z3 = h.modMul(b.Z, p);
            }
            else
            {
                z3 = h;
            }
            EllipticCurvePoint res = new EllipticCurvePoint(x3, y3, z3);
            return res;
        }

        internal static EllipticCurvePoint DoublePoint3(EllipticCurvePoint a,
                                               BigInteger p, BigInteger curve_a,
                                               BigInteger one, BigInteger eight,
                                               bool aminus3)
        {
            if (a.Y == 0)
                return a;

            BigInteger temp;
            BigInteger x, y, z, s, m, m_sq;

            var ySq = a.Y.modPow(2, p);
            var xmodMul = a.X.modMul(ySq, p);
            s = DoubleField(DoubleField(xmodMul, p), p);


            if (aminus3)
            {
                BigInteger azs2;
                if ((object)a.Z == null)
                    azs2 = one;
                else
                    azs2 = a.Z.modPow(2, p);
                var xmAzs2 = a.X.modAdd(azs2, p);
                var xSmAzs2 = a.X.modSub(azs2, p);
                m = TripleField(xmAzs2.modMul(xSmAzs2, p), p);
            }
            else
            {
                BigInteger azs4;
                if ((object)a.Z == null)
                {
                    azs4 = new BigInteger(curve_a);
                }
                else
                {
                    temp = a.Z.modPow(2, p);
                    azs4 = curve_a.modMul(temp.modPow(2, p), p);
                }
                m = TripleField(a.X.modMul(a.X, p), p).modAdd(azs4, p);

            }

            m_sq = m.modPow(2, p);
            var doubleS = DoubleField(s, p);
            x = m_sq.modSub(doubleS, p);

            var diff = s.modSub(x, p);
            var inv = m.modMul(diff, p);


            var temp2 = a.Y.modPow(2, p).modPow(2, p);
            var eightYFourth = eight.modMul(temp2, p);

            y = inv.modSub(eightYFourth, p);

            BigInteger z2;
            if ((object)a.Z == null)
            {
                z2 = new BigInteger(a.Y);

            }
            else
            {
                z2 = a.Y.modMul(a.Z, p);
            }

            z = DoubleField(z2, p);

            return new EllipticCurvePoint(x, y, z);
        }

        internal static BigInteger TripleField(BigInteger a, BigInteger p)
        {
            BigInteger res = (a << 1) + a;
            while (res >= p)
                res -= p;
            return res;
        }

        internal static BigInteger DoubleField(BigInteger a, BigInteger p)
        {
            var res = a << 1;
            if (res >= p)
                return res - p;
            return res;
        }
    }
}
