/*
 * Serves as the common base for the library's errors and adds static text helpers. Constructors
 * either keep a message as given or build it with string.Format, with an optional inner exception.
 * ToString joins any sequence into a comma-separated line, and BuildExceptionInformationString
 * renders one exception's type, message, source, data entries and stack trace for logs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;
using System.Text;

namespace Xceed.SSH.Core
{
  [Serializable]
  public class SSHException : Exception
  {
    public SSHException()
    {
    }

    public SSHException( string message )
      : base( message )
    {
    }

    public SSHException( string message, Exception innerException ) : base( message, innerException )
    {

    }

    /// <summary>
    /// With args supplied the text is formatted, e.g. ("Port {0}", 22) gives "Port 22"; a lone
    /// string binds to the message constructor instead.
    /// </summary>
    public SSHException( string format, params object[] args )
      : base( string.Format( format, args ) )
    {
    }

    public SSHException( Exception innerException, string format, params object[] args )
      : base( string.Format( format, args ), innerException )
    {
    }

    /// <summary>
    /// Used during deserialization to rebuild message and inner exception from the stored info.
    /// </summary>
    protected SSHException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
      : base( info, context )
    {
    }


    public override void GetObjectData( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
    {
      // Rejected here so the argument name reported is "info".
      if( info == null )
      {
        throw new System.ArgumentNullException( "info" );
      }
      base.GetObjectData( info, context );
    }

    static public string ToString<T>( IEnumerable<T> list )
    {
      return SSHException.ToString<T>( list, null );
    }

    public delegate string ToStringFormatter<T>( T obj );

    /// <summary>
    /// Example: {1, 2, 3} with no formatter gives "1, 2, 3"; an empty sequence gives an empty
    /// string.
    /// </summary>
    static public string ToString<T>( IEnumerable<T> list, ToStringFormatter<T> formatter )
    {
      if( list == null )
        return string.Empty;

      StringBuilder sz = new StringBuilder();

      foreach( T l in list )
      {
        // The separator goes before every item except the first, so no trailing comma is left.
        if( sz.Length > 0 )
          sz.Append( ", " );

        string s;
        if( formatter != null )
          s = formatter( l );
        else
          s = l.ToString();

        sz.Append( s );
      }

      return sz.ToString();
    }

    static public string BuildExceptionInformationString( Exception exception )
    {
      return SSHException.BuildExceptionInformationString( null, exception );
    }

    static public string BuildExceptionInformationString( string header, Exception exception )
    {
      // Returned unchanged when exception is null, so callers get an empty string rather than an
      // error.
      string result = string.Empty;
      string exceptionDataString = string.Empty;
      string postMessageString = string.Empty;

      if( exception != null )
      {
        if( header == null )
          header = "-->";

        if( !string.IsNullOrEmpty( exception.Source ) )
          postMessageString = string.Format( "\r\n   Source: '{0}'", exception.Source );

        var exceptionData = exception.Data;
        if( exceptionData != null && exceptionData.Count > 0 )
        {
          StringBuilder builder = new StringBuilder();
          builder.AppendLine();
          builder.AppendFormat( "   Exception data ({0}):", exceptionData.Count );
          builder.AppendLine();
          foreach( DictionaryEntry entry in exceptionData )
          {
            // Keys are left-aligned in a 30-character field so values line up in a column.
            builder.AppendFormat( "   Key: '{0,-30}' Value: '{1}'", entry.Key, entry.Value );
            builder.AppendLine();
          }

          exceptionDataString = builder.ToString();
        }

        // Placeholders are used out of order: type and message first, then source and data, then a
        // line break and the stack trace. Example: null header, message "x", no source or data
        // gives "-->InvalidOperationException: x" followed by the line break and the trace.
        result = string.Format( "{0}{1}: {2}{4}{5}\r\n{3}", header, exception.GetType().Name, exception.Message, exception.StackTrace, postMessageString, exceptionDataString );
      }

      return result;
    }
  }
}
