/*
 * Base exception for the library, with constructors that either take a message directly or build
 * it with string.Format. It also has a serialization constructor and a GetObjectData that rejects
 * a null info. Two static helpers live here too. ToString joins any sequence into a
 * comma-separated string, optionally through a formatter delegate. BuildExceptionInformationString
 * renders one exception's type, message, source, Data entries and stack trace as multi-line text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Xceed.SSH.Core
{
  [Serializable]
  public class SSHException : Exception
  {
    #region Public Constructors

    public SSHException()
        : base()
    {
    }

    public SSHException(string message)
        : base(message)
    {
    }

    public SSHException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public SSHException(string format, params object[] args)
        : base(string.Format(format, args))
    {
    }

    public SSHException(Exception innerException, string format, params object[] args)
        : base(string.Format(format, args), innerException)
    {
    }

    protected SSHException(SerializationInfo info, StreamingContext context) :
      base(info, context)
    {
    }
    #endregion

    #region Public Methods

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      if (info == null)
      {
        throw new ArgumentNullException("info");
      }

      base.GetObjectData(info, context);
    }

    public delegate string ToStringFormatter<T>(T obj);

    public static string ToString<T>(IEnumerable<T> list)
    {
      return SSHException.ToString<T>(list, null);
    }

    public static string ToString<T>(IEnumerable<T> list, ToStringFormatter<T> formatter)
    {
      // A null sequence yields an empty string, the same result as an empty one.
      if (list == null)
      {
        return string.Empty;
      }

      StringBuilder builder = new StringBuilder();

      foreach (T obj in list)
      {
        // The separator depends on the builder's length, so empty texts at the start add no comma.
        // For example, "", "b" gives "b", while "a", "", "b" gives "a, , b".
        if (builder.Length > 0)
        {
          builder.Append(", ");
        }

        string res;
        if (formatter != null)
        {
          res = formatter(obj);
        }
        else
        {
          // Without a formatter, each element's own ToString is called, so a null element throws
          // NullReferenceException.
          res = obj.ToString();
        }

        builder.Append(res);
      }

      return builder.ToString();
    }
    #endregion

    public static string BuildExceptionInformationString(Exception exception)
    {
      return SSHException.BuildExceptionInformationString(null, exception);
    }

    public static string BuildExceptionInformationString(string header, Exception exception)
    {
      string result = string.Empty;

      string exceptionData = string.Empty;
      string exceptionSource = string.Empty;
      if (exception != null)
      {
        // The "-->" default applies only when an exception is given. A null exception returns an
        // empty string whatever the header is.
        if (header == null)
        {
          header = "-->";
        }

        // 
        // Exception Data
        // 
        if (!string.IsNullOrEmpty(exception.Source))
        {
          exceptionSource = string.Format("\r\n   Source: '{0}'", exception.Source);
        }

        IDictionary exceptionExceptionData = exception.Data;
        if ((exceptionExceptionData != null) && (exceptionExceptionData.Count > 0))
        {
          StringBuilder exceptionDataBuilder = new StringBuilder();

          exceptionDataBuilder.AppendLine();
          exceptionDataBuilder.AppendFormat("   Exception data ({0}):", exceptionExceptionData.Count);
          exceptionDataBuilder.AppendLine();

          foreach (DictionaryEntry entry in exceptionExceptionData)
          {
            // {0,-30} left-aligns each key in a 30-character field so that the values line up.
            exceptionDataBuilder.AppendFormat("   Key: '{0,-30}' Value: '{1}'", entry.Key, entry.Value);
            exceptionDataBuilder.AppendLine();
          }

          exceptionData = exceptionDataBuilder.ToString();
        }

        // The placeholders are used out of order: header, type name, ": ", message, then the
        // source and data lines, then a line break with the stack trace last. For example, "-->"
        // with an InvalidOperationException "x" that has no source or data gives
        // "-->InvalidOperationException: x", then "\r\n" and the trace.
        result = string.Format(
            "{0}{1}: {2}{4}{5}\r\n{3}",
            header,
            exception.GetType().Name,
            exception.Message,
            exception.StackTrace,
            exceptionSource,
            exceptionData);
      }

      return result;
    }
  }
}
