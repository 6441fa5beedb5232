/*
 * Filters trace messages by level and passes them to an outer TextWriter, optionally prefixed with
 * a timestamp. It is itself a TextWriter, so plain Write and WriteLine calls are traced at the
 * Normal level. Each write formats the timestamp first, then checks the level and that an outer
 * writer is set. It then writes the timestamp, the text and a flush under one lock, so concurrent
 * messages do not interleave. Failures of the outer writer are swallowed. A timestamp is produced
 * only when a format string is set, from the local or the UTC clock as chosen.
 */
using System;
using System.IO;
using System.Text;

namespace Xceed.SSH.Core
{
   public class DefaultSSHTraceWriter : TextWriter, ISSHTraceWriter
   {
      public const SSHTraceLevel DefaultLevel = SSHTraceLevel.Normal;

      public DefaultSSHTraceWriter ( TextWriter outerTextWriter )
      {
         // Each instance locks on its own private object, so two writers sharing one outer
         // TextWriter are not serialized against each other.
         m_lock = new Object();
         this.TraceLevelInternal = SSHTraceLevel.Normal;

         this.OuterTextWriterInternal = outerTextWriter;
      }

      private Object m_lock;

      #region ISSHTraceWriter Members

      /// <summary>
      /// Setting null restores Normal; the getter never returns null, because the backing field is
      /// not nullable.
      /// </summary>
      public Nullable<SSHTraceLevel> TraceLevel
      {
         get
         {
            return this.TraceLevelInternal;
         }
         set
         {
            SSHTraceLevel newLevel = ( value.HasValue ) ? value.Value : SSHTraceLevel.Normal;
            this.TraceLevelInternal = newLevel;
         }
      }

      protected SSHTraceLevel TraceLevelInternal;
      /// <summary>
      /// Returns this instance, so text written through it passes the level filter.
      /// </summary>
      public TextWriter TextWriter
      {
         get
         {
            return this;
         }
      }

      public TextWriter ExternalTextWriter
      {
         get
         {
            return this.OuterTextWriterInternal;
         }
         set
         {
            this.OuterTextWriterInternal = value;
         }
      }

      #endregion

      /// <summary>
      /// Only reported to callers; the characters go to the outer writer, whose own encoding
      /// applies.
      /// </summary>
      public override Encoding Encoding
      {
         get
         {
            return Encoding.Unicode;
         }
      }

      protected TextWriter OuterTextWriterInternal;

      public string TimestampFormat
      {
         get
         {
            return TimestampFormatInternal;
         }
         set
         {
            TimestampFormatInternal = value;
         }
      }

      public IFormatProvider TimestampFormatProvider
      {
         get
         {
            return TimestampFormatProviderInternal;
         }
         set
         {
            TimestampFormatProviderInternal = value;
         }
      }

      public bool TimestampUTC
      {
         get
         {
            return TimestampUTCInternal;
         }
         set
         {
            TimestampUTCInternal = value;
         }
      }

      protected string TimestampFormatInternal;
      protected IFormatProvider TimestampFormatProviderInternal;
      protected bool TimestampUTCInternal;

      public virtual void Write ( SSHTraceLevel level, string value, params object[] args )
      {
         string message = String.Format( value, args );
         this.Write( level, message );
      }

      public override void Write ( string value )
      {
         this.Write( SSHTraceLevel.Normal, value );
      }

      public virtual void Write ( SSHTraceLevel level, string value )
      {
         // Formatted before the level check and outside the try, so an invalid format or provider
         // raises to the caller even when the message is filtered out.
         string timestamp = this.GenerateTimestamp();

         // Only the low four bits of the level are compared, so a level value of 0x23 is treated
         // as 3 and passes when the configured level is 3 or higher.
         if( ( ( ( ( uint )level ) & 0x0F ) <= ( uint )this.TraceLevelInternal ) && ( this.OuterTextWriterInternal != null ) )
         {
            try
            {
               lock( m_lock )
               {
                  if( !String.IsNullOrEmpty( timestamp ) )
                     this.OuterTextWriterInternal.Write( timestamp );

                  this.OuterTextWriterInternal.Write( value );
                  this.OuterTextWriterInternal.Flush();
               }
            }
            catch
            {
            }
         }
      }

      public virtual void WriteLine ( SSHTraceLevel level, string value, params object[] args )
      {
         string message = String.Format( value, args );
         this.WriteLine( level, message );
      }

      public override void WriteLine ( string value )
      {
         this.WriteLine( SSHTraceLevel.Normal, value );
      }

      public virtual void WriteLine ( SSHTraceLevel level, string value )
      {
         string timestamp = this.GenerateTimestamp();

         if( ( ( ( ( uint )level ) & 0x0F ) <= ( uint )this.TraceLevelInternal ) && ( this.OuterTextWriterInternal != null ) )
         {
            try
            {
               lock( m_lock )
               {
                  if( !String.IsNullOrEmpty( timestamp ) )
                     this.OuterTextWriterInternal.Write( timestamp );

                  this.OuterTextWriterInternal.WriteLine( value );
                  this.OuterTextWriterInternal.Flush();
               }
            }
            catch
            {
            }
         }
      }

      public void Assert ( bool expression, string topic )
      {
         // Written through WriteLine(string), so it appears at the Normal level.
         if( expression == false )
            this.WriteLine( "--> ASSERTION FAILED: " + topic );
      }

      /// <summary>
      /// Tries a format against a given time without writing anything: returns null when no format
      /// is set, and reports a formatting failure through exception instead of throwing.
      /// </summary>
      public string TestTimestamp ( DateTime datetime, out Exception exception )
      {
         string timestamp = null;
         exception = null;

         if( !String.IsNullOrEmpty( this.TimestampFormatInternal ) )
         {
            // ToUniversalTime treats a DateTime of unspecified kind as local time.
            if( this.TimestampUTCInternal )
               datetime = datetime.ToUniversalTime();

            try
            {
               timestamp = datetime.ToString( this.TimestampFormatInternal, this.TimestampFormatProviderInternal );
            }
            catch( Exception ex )
            {
               exception = ex;
            }
         }

         return timestamp;
      }

      protected string GenerateTimestamp ()
      {
         string timestamp = null;

         if( !String.IsNullOrEmpty( this.TimestampFormatInternal ) )
         {
            DateTime now;

            if( !this.TimestampUTCInternal )
               now = DateTime.Now;
            else
               now = DateTime.UtcNow;

            timestamp = now.ToString( this.TimestampFormatInternal, this.TimestampFormatProviderInternal );
         }

         return timestamp;
      }
   }
}
