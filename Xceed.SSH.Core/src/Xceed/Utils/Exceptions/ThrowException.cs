/*
 * Static helpers that each throw one framework exception built from the given arguments, with a
 * private constructor that prevents instances. Each method returns void yet always throws, so the
 * compiler does not treat code after a call as unreachable.
 */
namespace Xceed.Utils.Exceptions
{
  internal class ThrowException
  {
    #region Constructors

    private ThrowException()
    {
    }

    #endregion

    public static void ThrowArgumentException(string message, string paramName, System.Exception innerExcept)
    {
      throw new System.ArgumentException(message, paramName, innerExcept);
    }

    public static void ThrowArgumentOutOfRangeException(string paramName, object value, string message)
    {
      throw new System.ArgumentOutOfRangeException(paramName, value, message);
    }

    public static void ThrowLicenseException(System.Type type, object instance, string message)
    {
      throw new System.ComponentModel.LicenseException(type, instance, message);
    }
  }
}
