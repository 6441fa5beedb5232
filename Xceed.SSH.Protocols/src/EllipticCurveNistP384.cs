/*
 * Describes one fixed short-Weierstrass curve as read-only data: the prime, coefficients a and b,
 * base point coordinates, group order and cofactor, each held as a static array of 32-bit words
 * and handed out through a property. No arithmetic happens here; the class only answers these
 * properties, and its name doubles as its ToString text. A single shared instance is built lazily
 * through Default. Every instance returns the same static arrays, so callers share them and must
 * not write into them.
 */
using Xceed.Utils.Numerics;

namespace Xceed.SSH.Protocols
{
    public class EllipticCurveNistP384 : WeierstrassEllipticCurve, EllipticCurve
    {


        /// <summary>
        /// Twelve 32-bit words. Hex literals above int.MaxValue only compile as int because of the
        /// unchecked cast, which wraps them to negative values with the same bit pattern.
        /// </summary>
        private static readonly int[] p = unchecked(new int[] {
(int)0xffffffff,(int)0xffffffff,(int)0xffffffff,(int)0xffffffff,
(int)0xffffffff,(int)0xffffffff,(int)0xffffffff,(int)0xfffffffe,
(int)0xffffffff,(int)0x00000000,(int)0x00000000,(int)0xffffffff });
        /// <summary>
        /// Identifier string, also returned by ToString.
        /// </summary>
        public string Name { get { return "nistp384"; } }
        public int HashingSize { get { return 384; } }
        /// <summary>
        /// Returns the shared static array itself rather than a copy; the same holds for every
        /// array property below.
        /// </summary>
        public int[] Prime { get { return p; } }

        private static readonly int[] a = unchecked(new int[] {
(int)0xffffffff,(int)0xffffffff,(int)0xffffffff,(int)0xffffffff,
(int)0xffffffff,(int)0xffffffff,(int)0xffffffff,(int)0xfffffffe,
(int)0xffffffff,(int)0x00000000,(int)0x00000000,(int)0xfffffffc });
        public int[] CoefficientA
        {
            get { return a; }
        }

        private static readonly int[] b = unchecked(new int[] {
(int)0xb3312fa7,(int)0xe23ee7e4,(int)0x988e056b,(int)0xe3f82d19,
(int)0x181d9c6e,(int)0xfe814112,(int)0x0314088f,(int)0x5013875a,
(int)0xc656398d,(int)0x8a2ed19d,(int)0x2a85c8ed,(int)0xd3ec2aef });
        public int[] CoefficientB
        {
            get { return b; }
        }


        private static readonly int[] GX = unchecked(new int[] {
(int)0xaa87ca22,(int)0xbe8b0537,(int)0x8eb1c71e,(int)0xf320ad74,
(int)0x6e1d3b62,(int)0x8ba79b98,(int)0x59f741e0,(int)0x82542a38,
(int)0x5502f25d,(int)0xbf55296c,(int)0x3a545e38,(int)0x72760ab7 });
        public int[] BasePointGX
        {
            get { return GX; }
        }

        private static readonly int[] GY = unchecked(new int[] {
(int)0x3617de4a,(int)0x96262c6f,(int)0x5d9e98bf,(int)0x9292dc29,
(int)0xf8f41dbd,(int)0x289a147c,(int)0xe9da3113,(int)0xb5f0b8c0,
(int)0x0a60b1ce,(int)0x1d7e819d,(int)0x7a431d7c,(int)0x90ea0e5f });
        public int[] BasePointGY
        {
            get { return GY; }
        }

        private static readonly int[] n = unchecked(new int[] {
(int)0xffffffff,(int)0xffffffff,(int)0xffffffff,(int)0xffffffff,
(int)0xffffffff,(int)0xffffffff,(int)0xc7634d81,(int)0xf4372ddf,
(int)0x581a0db2,(int)0x48b0a77a,(int)0xecec196a,(int)0xccc52973 });
        public int[] OrderN
        {
            get { return n; }
        }

        private static readonly int[] h = new int[] { 1 };
        public int[] CofactorH
        {
            get { return h; }
        }

        /// <summary>
        /// Fixed at true rather than worked out from the a array, so it has to be kept in step with
        /// that array by hand.
        /// </summary>
        public bool AMinus3
        {
            get { return true; }
        }

        private static WeierstrassEllipticCurve mg_default = null;
        public static WeierstrassEllipticCurve Default
        {
            get
            {
                // The field starts null, so the first read constructs the instance and every later
                // read returns that same object.
                if (mg_default == null)
                    mg_default = new EllipticCurveNistP384();
                return mg_default;
            }
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
