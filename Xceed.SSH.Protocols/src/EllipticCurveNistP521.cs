/*
 * Supplies the constants of a second fixed Weierstrass curve in the same form: prime,
 * coefficients, base point, order and cofactor, each a static int array returned by a property,
 * plus a name, a hashing size and a lazily built shared Default instance. Here the multi-word
 * values use seventeen 32-bit words, and the first word is much smaller than the rest. Some arrays
 * are written as unchecked hex and others as signed decimal literals; both forms store 32-bit
 * patterns in int.
 */
using Xceed.Utils.Numerics;

namespace Xceed.SSH.Protocols
{
    public class EllipticCurveNistP521 : WeierstrassEllipticCurve, EllipticCurve
    {


        /// <summary>
        /// Seventeen words. As in the other curve class, unchecked lets hex literals above
        /// int.MaxValue wrap into negative ints.
        /// </summary>
        private static readonly int[] p = unchecked(new int[] { 511,
(int)0xffffffff,(int)0xffffffff,(int)0xffffffff,(int)0xffffffff,
(int)0xffffffff,(int)0xffffffff,(int)0xffffffff,(int)0xffffffff,
(int)0xffffffff,(int)0xffffffff,(int)0xffffffff,(int)0xffffffff,
(int)0xffffffff,(int)0xffffffff,(int)0xffffffff,(int)0xffffffff });
        public string Name { get { return "nistp521"; } }
        /// <summary>
        /// Reports 512, which differs from the 521 in the name; callers receive this constant
        /// unchanged.
        /// </summary>
        public int HashingSize { get { return 512; } }
        public int[] Prime { get { return p; } }

        private static readonly int[] a = unchecked(new int[] { 511,
(int)0xffffffff,(int)0xffffffff,(int)0xffffffff,(int)0xffffffff,
(int)0xffffffff,(int)0xffffffff,(int)0xffffffff,(int)0xffffffff,
(int)0xffffffff,(int)0xffffffff,(int)0xffffffff,(int)0xffffffff,
(int)0xffffffff,(int)0xffffffff,(int)0xffffffff,(int)0xfffffffc });
        public int[] CoefficientA
        {
            get { return a; }
        }

        /// <summary>
        /// Written as signed decimals, so no unchecked cast is needed; negative entries are words
        /// whose top bit is set.
        /// </summary>
        private static readonly int[] b = new int[] { 81,
-1791051423, -1910728161, -1835392608, -1232781074,
-1562742181, -1716316685, -1196127855, -1896805919,
1444493649, -327249029, 374522045, 1001504519,
896786312, 1026307313, -280682540, 1800421120 };
        public int[] CoefficientB
        {
            get { return b; }
        }


        private static readonly int[] GX = new int[] { 198,
-2054289737, 67430861, -1640051866, 597013570,
-1671134919, 88061217, -131551392, 1800224186,
-1588896137, -270051032, -31604441, -1560303394,
860402625, -2056633701, -109150671, -1025131162 };
        public int[] BasePointGX
        {
            get { return GX; }
        }


        private static readonly int[] GY = new int[] { 280,
959015544, -1707360252, 1552572340, 746396633,
-1728756663, 1469793384, 397393175, 658400812,
-1745980775, 1593058880, -984565503, 1068304225,
893153414, -1569537472, -2000776074, -1613666736 };
        public int[] BasePointGY
        {
            get { return GY; }
        }

        /// <summary>
        /// Each -1 entry is a word with all 32 bits set, the same pattern that 0xffffffff gives in
        /// the hex arrays.
        /// </summary>
        private static readonly int[] n = new int[] { 511,
-1, -1, -1, -1,
-1, -1, -1, -6,
1367771011, -1087400341, 2144076104, -150362672,
1001769400, -1986246738, -1150306530, -1858575351 };
        public int[] OrderN
        {
            get { return n; }
        }

        private static readonly int[] h = new int[] { 1 };
        public int[] CofactorH
        {
            get { return h; }
        }

        public bool AMinus3
        {
            // Hard-coded true and never checked against the a array.
            get { return true; }
        }

        private static WeierstrassEllipticCurve mg_default = null;
        public static WeierstrassEllipticCurve Default
        {
            get
            {
                // The first read builds the instance; later reads reuse it.
                if (mg_default == null)
                    mg_default = new EllipticCurveNistP521();
                return mg_default;
            }
        }
        public override string ToString()
        {
            return this.Name;
        }

    }

}
