/*
 * Implements ECDSA over a Weierstrass curve behind the SSH public-key algorithm interface. The
 * outer class is bound to one curve and builds key objects, hash algorithms, payloads and the
 * formatter and verifier wrappers from it. Keys are nested provider instances that hold the public
 * point, an optional private scalar and an optional fixed nonce. The formatter forwards signing to
 * CreateSignature and the deformatter forwards checking to VerifySignature, each taking a hash the
 * caller computed with the algorithm from CreateHashAlgorithm. Signing uses the key's own imported
 * curve, while verification reads the curve of the owning algorithm object.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;
using Xceed.SSH.Core;
using Xceed.Utils.Numerics;

namespace Xceed.SSH.Protocols
{
  public class SshEcDsaPublicKeyAlgorithm : ISSHPublicKeyAlgorithm
  {
    /// <summary>
    /// Key object holding one curve's public point Q, an optional private scalar X and an optional
    /// fixed nonce K; which of these are set depends on the ImportParameters call.
    /// </summary>
    public class XceedEcDsaCryptoServiceProvider : AsymmetricAlgorithm
    {
      // Fields
      private WeierstrassEllipticCurve m_curve;
      protected SshEcDsaPublicKeyAlgorithm SshEcDsaPublicKeyAlgorithmInternal;
      private static readonly KeySizes[] m_legalKeySizes = new KeySizes[] { new KeySizes( 256, 3072, 64 ) };
      private EllipticCurvePoint m_Q;
      protected RandomNumberGenerator RandomInternal;
      private Xceed.Utils.Numerics.BigInteger m_X;
      /// <summary>
      /// When set, CreateSignature uses this value as the nonce instead of drawing a random one.
      /// </summary>
      private Xceed.Utils.Numerics.BigInteger m_K;

      // Methods
      public XceedEcDsaCryptoServiceProvider(SshEcDsaPublicKeyAlgorithm sshEcDsaPublicKeyAlgorithm)
      {
        this.SshEcDsaPublicKeyAlgorithmInternal = sshEcDsaPublicKeyAlgorithm;
        this.LegalKeySizesValue = m_legalKeySizes;
      }

      public byte[] CreateSignature(byte[] hash)
      {
        // Signing needs the private scalar, which only the private-key creation paths import.
        if(this.m_X == null)
          throw new ArgumentNullException("Cannot create signature because the private key value has not been set.");

        Xceed.Utils.Numerics.BigInteger k;
        Xceed.Utils.Numerics.BigInteger orderN = new Xceed.Utils.Numerics.BigInteger(this.m_curve.OrderN);
        Xceed.Utils.Numerics.BigInteger r;
        Xceed.Utils.Numerics.BigInteger s;

        while(true)
        {
          if(this.m_K == null)
          {
            // Drawing bitCount(n) random bits and rejecting values outside 1..n-1 gives a nonce in
            // the valid range; e.g. with a 256-bit n, each draw is 256 bits and is retried if it
            // is zero or not below n.
            Int32 bitsOrderN = orderN.bitCount();
            k = new Xceed.Utils.Numerics.BigInteger();

            if(this.RandomInternal == null)
              this.RandomInternal = new RNGCryptoServiceProvider();

            do
            {
              k.genRandomBits(bitsOrderN, this.RandomInternal);
            } while(k <= 0 || k >= orderN);
          }
          else
          {
            k = this.m_K;
          }

          // r is the x coordinate of k·G reduced mod n; a zero r can't be used, so the loop goes
          // back for another nonce.
          r = EllipticCurvePoint.ScalarMultiplication(m_curve.BasePointGX, m_curve.BasePointGY, k, m_curve.Prime,
            m_curve.CoefficientA, m_curve.AMinus3).X % orderN;
          if(r == 0)
            continue;

          Xceed.Utils.Numerics.BigInteger z = new Xceed.Utils.Numerics.BigInteger(hash);
          // s = k^-1 · (z + X·r) mod n, where z is the hash read as an integer; a zero s also
          // forces a new nonce.
          s = k.modInverse(orderN) * (z + this.m_X * r);
          s %= orderN;

          if(s != 0)
            break;
        }

        byte[] rBytes = r.getBytes(true);
        byte[] sBytes = s.getBytes(true);

        byte[] signature;

        // Capacity reserves a 4-byte length prefix for each of r and s, which are written as SSH
        // mpints in that order.
        using(MemoryStream ms = new MemoryStream(rBytes.Length + sBytes.Length + 2 * 4))
        {
          SSHMPInt.Write(rBytes, ms);
          SSHMPInt.Write(sBytes, ms);
          signature = ms.GetBuffer();
        }
        return signature;
      }

      protected override void Dispose(Boolean disposing)
      {
        if(this.RandomInternal != null)
        {
          this.RandomInternal.Dispose();
          this.RandomInternal = null;
        }

        this.m_Q.Clear();

        if(this.m_X != null)
          this.m_X.Clear();

        if(this.m_K != null)
          this.m_K.Clear();

        base.Dispose(disposing);
      }

      [SuppressMessage( "Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "Xceed.SSH.Protocols.XceedEcDsaCryptoServiceProvider.ImportParameters(Xceed.Utils.Math.WeierstrassEllipticCurve,System.Byte[],System.Byte[],System.Byte[])" )]
      public void ImportParameters(WeierstrassEllipticCurve curve, Byte[] q, Byte[] privateKey, Byte[] k)
      {
        if(curve == null)
          throw new ArgumentNullException("curve");

        if(q == null)
          throw new ArgumentNullException("q");

        this.m_curve = curve;
        // The reported key size is the curve's hashing size.
        KeySizeValue = curve.HashingSize;
        // Q is decoded from its octet-string form using the curve's coefficients and prime.
        this.m_Q = EllipticCurvePoint.FromOctetString(q, curve.CoefficientA, curve.CoefficientB, curve.Prime);

        // privateKey and k are optional: a public key imports neither, a private key imports the
        // scalar, and k is given only when a fixed nonce is wanted.
        if(privateKey != null)
          this.m_X = new Xceed.Utils.Numerics.BigInteger(privateKey);

        if(k != null)
          this.m_K = new Xceed.Utils.Numerics.BigInteger(k);
      }

      public override String KeyExchangeAlgorithm
      {
        get
        {
          return null;
        }
      }

      public override String SignatureAlgorithm
      {
        get
        {
          String algorithmType;
          Int32 hashingSize = this.SshEcDsaPublicKeyAlgorithmInternal.m_ellipticCurve.HashingSize;

          // Maps the hashing size to the XML-signature identifier for ECDSA with SHA-256 (up to
          // 256), SHA-384 (257 to 384) or SHA-512 (above 384).
          if(hashingSize <= 256)
            algorithmType = "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256";
          else if((hashingSize > 256) && (hashingSize <= 384))
            algorithmType = "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha384";
          else
            algorithmType = "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha512";

          return algorithmType;
        }
      }

      public Boolean VerifySignature(Byte[] hash, Byte[] signatureBlob)
      {
        Byte[] rBytes;
        Byte[] sBytes;
        // The blob is split into r and s byte arrays by the signature payload's decoder before the
        // numeric check.
        SshEcDsaSignaturePayload.DecodeBlob(signatureBlob, out rBytes, out sBytes);

        return VerifySignature(hash, rBytes, sBytes);
      }

      public Boolean VerifySignature(Byte[] hash, Byte[] rBytes, Byte[] sBytes)
      {
        Xceed.Utils.Numerics.BigInteger r = new Xceed.Utils.Numerics.BigInteger(rBytes);
        Xceed.Utils.Numerics.BigInteger s = new Xceed.Utils.Numerics.BigInteger(sBytes);
        WeierstrassEllipticCurve ellipticCurve = this.SshEcDsaPublicKeyAlgorithmInternal.m_ellipticCurve;

        Xceed.Utils.Numerics.BigInteger p = new Xceed.Utils.Numerics.BigInteger(ellipticCurve.Prime);
        Xceed.Utils.Numerics.BigInteger a = new Xceed.Utils.Numerics.BigInteger(ellipticCurve.CoefficientA);
        Xceed.Utils.Numerics.BigInteger n = new Xceed.Utils.Numerics.BigInteger(ellipticCurve.OrderN);

        // Values outside 1..n-1 can't come from a valid signature, so they are rejected before any
        // curve arithmetic.
        if(r <= 0 || r >= n || s <= 0 || s >= n)
          return false;

        Xceed.Utils.Numerics.BigInteger one = new Xceed.Utils.Numerics.BigInteger(1L);
        Xceed.Utils.Numerics.BigInteger eight = new Xceed.Utils.Numerics.BigInteger(8L);
        Boolean aMinus3 = ellipticCurve.AMinus3;

        Xceed.Utils.Numerics.BigInteger z = new Xceed.Utils.Numerics.BigInteger(hash);
        Int32 orderNBits = n.bitCount();
        Int32 hashBits = z.bitCount();

        // Keeps only the leftmost bits of the hash that fit n; e.g. a 512-bit hash checked against
        // a 384-bit n is shifted right by 128.
        if(hashBits > orderNBits)
          z >>= (hashBits - orderNBits);

        z %= n;

        // u1 = z·s^-1 and u2 = r·s^-1 mod n are the scalars applied to the base point and to the
        // public point.
        Xceed.Utils.Numerics.BigInteger inverseOfS = s.modInverse(n);
        Xceed.Utils.Numerics.BigInteger u1 = z.modMul(inverseOfS, n);
        Xceed.Utils.Numerics.BigInteger u2 = r.modMul(inverseOfS, n);

        Xceed.Utils.Numerics.BigInteger basePointGX = new Xceed.Utils.Numerics.BigInteger(ellipticCurve.BasePointGX);
        Xceed.Utils.Numerics.BigInteger basePointGY = new Xceed.Utils.Numerics.BigInteger(ellipticCurve.BasePointGY);

        EllipticCurvePoint resultPoint1 = EllipticCurvePoint.ScalarMultiplicationRaw(basePointGX, basePointGY, u1,
          p, a, one, eight, aMinus3);

        EllipticCurvePoint resultPoint2 = EllipticCurvePoint.ScalarMultiplicationRaw(m_Q.X, m_Q.Y, u2,
          p, a, one, eight, aMinus3);

        // The two products are summed to u1·G + u2·Q, which is then normalized to get a usable x
        // coordinate.
        EllipticCurvePoint point = EllipticCurvePoint.AddPoint3(resultPoint1, resultPoint2, p, a, one, eight, aMinus3);

        // A point that can't be normalized ends verification with an exception rather than a false
        // result.
        if(!EllipticCurvePoint.NormalizePoint(ref point, p))
          throw new SSHKeyExchangeException("Cannot normalize point after scalar multiplication");

        // The signature holds when that x coordinate reduced mod n equals r.
        return ( point.X % n == r );
      }

      public override void FromXmlString(String xmlString)
      {
        // XML import and export are not supported; keys come only through ImportParameters.
        throw new NotSupportedException();
      }

      public override String ToXmlString(Boolean includePrivateParameters)
      {
        throw new NotSupportedException();
      }
    }

    protected class XceedEcDsaSignatureDeformatter : AsymmetricSignatureDeformatter
    {
      private SshEcDsaPublicKeyAlgorithm.XceedEcDsaCryptoServiceProvider m_key;

      // Methods
      public XceedEcDsaSignatureDeformatter(AsymmetricAlgorithm key)
      {
        this.SetKey(key);
      }

      public override void SetKey(AsymmetricAlgorithm key)
      {
        // The cast throws InvalidCastException for any key that is not this algorithm's provider
        // type.
        this.m_key = (SshEcDsaPublicKeyAlgorithm.XceedEcDsaCryptoServiceProvider)key;
      }

      /// <summary>
      /// The hash name is ignored; the hash is chosen by CreateHashAlgorithm from the curve.
      /// </summary>
      public override void SetHashAlgorithm(String strName)
      {
      }

      public override Boolean VerifySignature(Byte[] rgbHash, Byte[] rgbSignature)
      {
        return this.m_key.VerifySignature(rgbHash, rgbSignature);
      }
    }

    protected class XceedEcDsaSignatureFormatter : AsymmetricSignatureFormatter
    {
      private XceedEcDsaCryptoServiceProvider m_key;

      // Methods
      public XceedEcDsaSignatureFormatter(AsymmetricAlgorithm key)
      {
        this.SetKey(key);
      }

      public override Byte[] CreateSignature(Byte[] rgbHash)
      {
        return this.m_key.CreateSignature(rgbHash);
      }

      public override void SetKey(AsymmetricAlgorithm key)
      {
        this.m_key = (XceedEcDsaCryptoServiceProvider)key;
      }

      public override void SetHashAlgorithm(String strName)
      {
      }
    }

    private WeierstrassEllipticCurve m_ellipticCurve;

    /// <summary>
    /// Each instance is bound to one curve, which drives the hash choice, the payload types and the
    /// algorithm name.
    /// </summary>
    public SshEcDsaPublicKeyAlgorithm(WeierstrassEllipticCurve ellipticCurve)
    {
      if(ellipticCurve == null)
        throw new ArgumentNullException("ellipticCurve");

      this.m_ellipticCurve = ellipticCurve;
    }

    public WeierstrassEllipticCurve EllipticCurve
    {
      get { return m_ellipticCurve; }
    }

    public HashAlgorithm CreateHashAlgorithm()
    {
      HashAlgorithm algorithm = null;
      Int32 hashingSize = this.m_ellipticCurve.HashingSize;

      // Example: a curve with hashing size 384 gets SHA-384, and one with 521 gets SHA-512.
      if(hashingSize <= 256)
        algorithm = new SHA256CryptoServiceProvider();
      else if((hashingSize > 256) && (hashingSize <= 384))
        algorithm = new SHA384CryptoServiceProvider();
      else if(hashingSize > 384)
        algorithm = new SHA512CryptoServiceProvider();

      return algorithm;
    }

    public AsymmetricAlgorithm CreatePublicKey(SshPublicKeyPayload publicKeyPayload)
    {
      // The payload must be the ECDSA kind, or the cast throws; Q is its encoded public point.
      Byte[] q = ( (SshEcDsaPublicKeyPayload)publicKeyPayload ).Q;
      return CreatePublicKey(q);
    }
    
    public AsymmetricAlgorithm CreatePublicKey(Byte[] q)
    {
      XceedEcDsaCryptoServiceProvider key = new XceedEcDsaCryptoServiceProvider(this);
      key.ImportParameters(m_ellipticCurve, q, null, null);

      return key;
    }

    public AsymmetricAlgorithm CreatePrivateKey(SshPublicKeyPayload publicKeyPayload,
      SshPrivateKeyPayload privateKeyPayload)
    {
      SshEcDsaPublicKeyPayload ecdsaPublicKeyPayload = (SshEcDsaPublicKeyPayload)publicKeyPayload;
      SshEcDsaPrivateKeyPayload ecdsaPrivateKeyPayload = (SshEcDsaPrivateKeyPayload)privateKeyPayload;

      Byte[] q = ecdsaPublicKeyPayload.Q;
      Byte[] privateKey = ecdsaPrivateKeyPayload.EcDsaPrivateKey;

      // No fixed nonce is passed, so signing with this key draws a random k each time.
      return CreatePrivateKey(q, privateKey, null);
    }

    public AsymmetricAlgorithm CreatePrivateKey(Byte[] q, Byte[] privateKey, Byte[] k)
    {
      XceedEcDsaCryptoServiceProvider key = new XceedEcDsaCryptoServiceProvider(this);
      key.ImportParameters(m_ellipticCurve, q, privateKey, k);

      return key;
    }

    public AsymmetricSignatureFormatter CreateSignatureFormatter(AsymmetricAlgorithm key)
    {
      XceedEcDsaSignatureFormatter formatter = new XceedEcDsaSignatureFormatter(key);
      // The name passed here is ignored by the formatter, which signs whatever hash it is given.
      formatter.SetHashAlgorithm("SHA2");

      return formatter;
    }

    public AsymmetricSignatureDeformatter CreateSignatureVerifier(AsymmetricAlgorithm key)
    {
      XceedEcDsaSignatureDeformatter deformatter = new XceedEcDsaSignatureDeformatter(key);
      deformatter.SetHashAlgorithm("SHA2");

      return deformatter;
    }

    public SshPublicKeyPayload CreatePublicKeyPayload()
    {
      return new SshEcDsaPublicKeyPayload(m_ellipticCurve);
    }

    public SshPrivateKeyPayload CreatePrivateKeyPayload()
    {
      return new SshEcDsaPrivateKeyPayload(m_ellipticCurve);
    }

    public SshSignaturePayload CreateSignaturePayload()
    {
      return new SshEcDsaSignaturePayload(m_ellipticCurve);
    }
    
    public override String ToString()
    {
      return "ecdsa-sha2-" + m_ellipticCurve.Name;
    }
  }
}
