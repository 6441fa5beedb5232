/*
 * Tracing writer with a configurable timestamp format, format provider and UTC choice. Write and
 * WriteLine take format arguments, optionally with an SSHTraceLevel.
 */
using System;
using System.IO;

namespace Xceed.SSH.Core
{
  public interface ISSHTraceWriter
  {
    string TimestampFormat { get; set; }
    IFormatProvider TimestampFormatProvider { get; set; }
    bool TimestampUTC { get; set; }

    /// <summary>
    /// Formats the given time with the current timestamp settings and returns any failure through
    /// the out exception instead.
    /// </summary>
    string TestTimestamp( DateTime datetime, out Exception exception );

    void Write( string format, params object[] args );
    void Write( SSHTraceLevel level, string format, params object[] args );
    void WriteLine( string format, params object[] args );
    void WriteLine( SSHTraceLevel level, string format, params object[] args );
    void Assert( bool expression, string topic );

    /// <summary>
    /// An internal TextWriter sits beside a settable external one.
    /// </summary>
    TextWriter TextWriter { get; }
    TextWriter ExternalTextWriter { get; set; }
  }
}
