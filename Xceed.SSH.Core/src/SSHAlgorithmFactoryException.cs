/*
 * Exception raised when an algorithm factory type cannot create an object for a named algorithm.
 * The two shorter constructors chain into the full one, passing DefaultMessage with the factory
 * and name as its format arguments. The full constructor formats the message through SSHException
 * and stores both values for the properties.
 */
using System;

namespace Xceed.SSH.Core
{
  public class SSHAlgorithmFactoryException : SSHException
  {
    #region Public Constants

    /// <summary>
    /// {0} receives the factory Type, which string.Format renders through Type.ToString.
    /// </summary>
    public const string DefaultMessage = "The algorithm factory '{0}' could not create an object for '{1}'";

    #endregion

    #region Public Variables

    protected Type AlgorithmFactoryInternal;
    protected string AlgorithmNameInternal;

    #endregion

    #region Public Constructors

    public SSHAlgorithmFactoryException(Type factory, string algorithmName)
        : this(factory, algorithmName, null, DefaultMessage, factory, algorithmName)
    {
    }

    public SSHAlgorithmFactoryException(Type factory, string algorithmName, Exception innerException)
        : this(factory, algorithmName, innerException, DefaultMessage, factory, algorithmName)
    {
    }

    /// <summary>
    /// format and args are independent of factory and algorithmName, so a custom message need not
    /// mention them. The properties still return the values passed here.
    /// </summary>
    public SSHAlgorithmFactoryException(Type factory, string algorithmName, Exception innerException, string format, params object[] args)
        : base(innerException, format, args)
    {
      AlgorithmFactoryInternal = factory;
      AlgorithmNameInternal = algorithmName;
    }

    #endregion

    #region Public Properties

    public Type AlgorithmFactory
    {
      get
      {
        return AlgorithmFactoryInternal;
      }
    }

    public string AlgorithmName
    {
      get
      {
        return AlgorithmNameInternal;
      }
    }

    #endregion
  }
}
