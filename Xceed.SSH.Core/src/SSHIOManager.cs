/*
 * Connects the SSH layers to the byte streams of an ISSHIOProvider. Outgoing bytes go through
 * WriteStream, which serializes writes on a send lock. Incoming bytes are read by a background
 * thread into a new array for each read; each chunk is queued in ReadStream and announced through
 * DataReceived, and consumers drain the queue through InputStream. End of stream is signalled by
 * queuing a null chunk of count 0, and an exception caught on the read thread is stored and
 * rethrown to the next reader. DoConnect must run before the streams are used, and DoDisconnect
 * stops and joins the thread before closing them.
 */
using System;
using System.IO;
using System.Threading;

using System.Collections.Generic;
#pragma warning disable 1591

namespace Xceed.SSH.Core
{
	public class SSHIOManager : ISSHIOManager
	{
		public delegate void DataReceivedDelegate( byte[] data, int dataOffset, int count );

		public SSHIOManager( SSHConnectionManager connectionManager, ISSHIOProvider ioProvider )
		{
			m_sendLock = new Object( );
			m_receiveLock = new Object( );
			this.ConnectionManagerInternal = connectionManager;
			this.IOProviderInternal = ioProvider;
		}

		/// <summary>
		/// Raised on the read thread after the chunk has been queued, with the same array, offset
		/// and count.
		/// </summary>
		public event DataReceivedDelegate DataReceived;

		/// <summary>
		/// Captures the provider's OutputStream when constructed, in DoConnect, so it keeps writing
		/// to that stream object.
		/// </summary>
		class WriteStream : Stream
		{
			public WriteStream( SSHIOManager ioManager )
			{
				this.IOManagerInternal = ioManager;
				m_outputStream = ioManager.IOProviderInternal.OutputStream;
			}

			public override bool CanRead
			{
				get
				{
					return false;
				}
			}

			public override bool CanSeek
			{
				get
				{
					return false;
				}
			}

			public override bool CanWrite
			{
				get
				{
					return true;
				}
			}

			public override void Flush( )
			{
				m_outputStream.Flush( );
			}

			public override long Length
			{
                get { throw new NotSupportedException( ); }
			}

			public override long Position
			{
                get { throw new NotSupportedException( ); }
                set { throw new NotSupportedException( ); }
			}

			public override int Read( byte[] buffer, int offset, int count )
			{
                throw new NotSupportedException( );
			}

			public override long Seek( long offset, SeekOrigin origin )
			{
                throw new NotSupportedException( );
			}

			public override void SetLength( long value )
			{
                throw new NotSupportedException( );
			}

			public override void Write( byte[] buffer, int offset, int count )
			{
				// The send lock stops concurrent writers from interleaving their bytes. It is the
				// same object exposed as OutputSynchronizingObject, so callers can hold it across
				// several writes.
				lock( IOManagerInternal.m_sendLock )
				{
					m_outputStream.Write( buffer, offset, count );
				}
			}

			protected SSHIOManager IOManagerInternal;
			private Stream m_outputStream;
		}

		/// <summary>
		/// Pull side of a producer/consumer queue: the read thread calls AddBuffer, and consumers
		/// call Read. The manual-reset event stays set while the queue is non-empty or the
		/// end-of-stream marker has been consumed.
		/// </summary>
		class ReadStream : Stream
		{
			public ReadStream( SSHIOManager ioManager )
			{
				this.IOManagerInternal = ioManager;
				this.BuffersInternal = new Queue<BufferInfo>( );
				m_readEvent = new ManualResetEvent( false );
			}

			public override bool CanRead
			{
				get
				{
					return true;
				}
			}

			public override bool CanSeek
			{
				get
				{
					return false;
				}
			}

			public override bool CanWrite
			{
				get
				{
					return false;
				}
			}

			public override void Flush( )
			{
			}

			public override long Length
			{
                get { throw new NotSupportedException( ); }
			}

			public override long Position
			{
                get { throw new NotSupportedException( ); }
                set { throw new NotSupportedException( ); }
			}

			public override void Write( byte[] buffer, int offset, int count )
			{
                throw new NotSupportedException( );
			}

			public override long Seek( long offset, SeekOrigin origin )
			{
                throw new NotSupportedException( );
			}

			public override void SetLength( long value )
			{
                throw new NotSupportedException( );
			}

			/// <summary>
			/// Forwards to the provider's input stream; Read in this class waits on its own event
			/// and does not use this value.
			/// </summary>
			public override int ReadTimeout
			{
				get
				{
					return IOManagerInternal.IOProviderInternal.InputStream.ReadTimeout;
				}

				set
				{
					IOManagerInternal.IOProviderInternal.InputStream.ReadTimeout = value;
				}
			}

			/// <summary>
			/// Forwards to the provider's output stream, even though this stream cannot write.
			/// </summary>
			public override int WriteTimeout
			{
				get
				{
					return IOManagerInternal.IOProviderInternal.OutputStream.WriteTimeout;
				}

				set
				{
					IOManagerInternal.IOProviderInternal.OutputStream.WriteTimeout = value;
				}
			}

			/// <summary>
			/// Blocks until data or end of stream is available, then hands out a reference into the
			/// queued array without copying it. Example: the head chunk has Count 100 and 30 are
			/// requested. bytesLeft is 70, so the chunk advances by 30 and stays queued, and 30 is
			/// returned. If 100 or more are requested, the chunk is dequeued and its 100 remaining
			/// bytes are returned.
			/// </summary>
			public int Read( out byte[] buffer, out int offset, int count )
			{
				Exception readThreadException;
				m_readEvent.WaitOne( );

				lock( IOManagerInternal.m_receiveLock )
				{
					if( BuffersInternal.Count > 0 )
					{
						BufferInfo bufferInfo = BuffersInternal.Peek( );
						buffer = bufferInfo.Buffer;
						offset = bufferInfo.Offset;

						int bytesLeft = bufferInfo.Count - count;

						if( bytesLeft > 0 )
						{
							bufferInfo.Count = bytesLeft;
							bufferInfo.Offset += count;
						}
						else
						{
							BuffersInternal.Dequeue( );

							int signalRead = BuffersInternal.Count;
							count = bufferInfo.Count;

							// The event is reset only when the queue is empty and the chunk
							// removed was real data. Consuming the end-of-stream marker (count 0)
							// leaves the event set, so every later Read returns immediately with a
							// null buffer and 0.
							if( (signalRead <= 0) && (count > 0) )
							{
								m_readEvent.Reset( );
							}
						}
					}
					else
					{
						buffer = null;
						offset = 0;
						count = 0;
					}

					// The exception stored by the read thread is rethrown to a single reader and
					// cleared. The check comes after the dequeue, inside the same lock.
					readThreadException = IOManagerInternal.m_readThreadException;
					if( readThreadException != null )
					{
						IOManagerInternal.m_readThreadException = null;
						throw readThreadException;
					}
				}

				return count;
			}

			/// <summary>
			/// Copies at most count bytes from the chunk returned by the other overload; a null
			/// chunk means end of stream and returns 0.
			/// </summary>
			public override int Read( byte[] buffer, int offset, int count )
			{
				byte[] sourceBuffer;
				int sourceOffset;

				count = this.Read( out sourceBuffer, out sourceOffset, count );

				if( sourceBuffer != null )
					Buffer.BlockCopy( sourceBuffer, sourceOffset, buffer, offset, count );

				return count;
			}

			/// <summary>
			/// Only the change from empty to one item sets the event; otherwise it is already set,
			/// because Read resets it only after draining the queue.
			/// </summary>
			public void AddBuffer( byte[] buffer, int offset, int count )
			{
				lock( IOManagerInternal.m_receiveLock )
				{
					BufferInfo bufferInfo = new BufferInfo( buffer, offset, count );
					BuffersInternal.Enqueue( bufferInfo );

					if( BuffersInternal.Count == 1 )
						m_readEvent.Set( );
				}
			}

			/// <summary>
			/// A mutable class, not a struct, so the object returned by Peek can be advanced in
			/// place for partial reads.
			/// </summary>
			public class BufferInfo
			{
				public BufferInfo( byte[] buffer, int offset, int count )
				{
					this.Buffer = buffer;
					this.Offset = offset;
					this.Count = count;
				}

				public byte[] Buffer;
				public int Offset;
				public int Count;
			}

			protected SSHIOManager IOManagerInternal;
			protected Queue<BufferInfo> BuffersInternal;
			private ManualResetEvent m_readEvent;
		}

		/// <summary>
		/// Queues the caller's array without copying it. ReadThread allocates a new array for each
		/// read, so later reads do not overwrite queued data. Always returns true, which keeps the
		/// read loop running.
		/// </summary>
		public bool OnDataReceived( byte[] data, int dataOffset, int count )
		{
			// Write the data into the read stream.
			m_readStream.AddBuffer( data, dataOffset, count );

			if( DataReceived != null )
				DataReceived( data, dataOffset, count );

			return true;
		}

		/// <summary>
		/// Queues the null, zero-length marker that Read treats as end of stream. Returning false
		/// tells ReadThread to stop looping.
		/// </summary>
		public bool OnEndOfStream( )
		{
			// Signal end of stream.
			m_readStream.AddBuffer( null, 0, 0 );
			return false;
		}

		/// <summary>
		/// The same lock that guards ReadStream's queue and the stored read-thread exception.
		/// </summary>
		public object InputSynchronizingObject
		{
			get
			{
				return m_receiveLock;
			}
		}

		public object OutputSynchronizingObject
		{
			get
			{
				return m_sendLock;
			}
		}

		public SSHConnectionManager ConnectionManager
		{
			get
			{
				return this.ConnectionManagerInternal;
			}
		}

		public Stream OutputStream
		{
			get
			{
				return m_writeStream;
			}
		}

		public Stream InputStream
		{
			get
			{
				return m_readStream;
			}
		}

		/// <summary>
		/// The provider must connect first, because WriteStream reads the provider's OutputStream
		/// in its constructor. A new end-event and new streams are created on each connect, but a
		/// thread is started only when none is running.
		/// </summary>
		public void DoConnect( SSHConnectionManager connectionManager )
		{
			TraceWriterInternal = connectionManager.TraceWriter;

			this.IOProviderInternal.DoConnect( connectionManager );

			m_writeStream = new WriteStream( this );
			m_readStream = new ReadStream( this );

			m_endThreadEvent = new ManualResetEvent( false );

			m_abortingReadThread = false;

			if( m_readThread == null )
			{
				m_readThread = new Thread( ReadThread );
				m_readThread.Name = "SSHIOManager.Read";
				m_readThread.IsBackground = true;
				m_readThread.Start( );
			}
		}

		/// <summary>
		/// Order matters. ShutdownRead wakes the read thread, Join waits for it to finish, and only
		/// then are the provider, the event and the streams released. The finally block still
		/// closes the streams and drops all DataReceived handlers if the provider's disconnect
		/// throws.
		/// </summary>
		public void DoDisconnect( )
		{
			// Let the reading thread end.
			ShutdownRead( );

			if( m_readThread != null )
			{
				// Wait for the thread to end.
				m_readThread.Join( );
				m_readThread = null;
			}

			try
			{
				this.IOProviderInternal.DoDisconnect( );

			}
			finally
			{
				if( m_endThreadEvent != null )
				{
					m_endThreadEvent.Close( );
					m_endThreadEvent = null;
				}

				DataReceived = null;

				if( m_readStream != null )
				{
					m_readStream.Close( );
					m_readStream = null;
				}

				if( m_writeStream != null )
				{
					m_writeStream.Close( );
					m_writeStream = null;
				}
			}
		}

		/// <summary>
		/// The abort flag is set before the event, so an ObjectDisposedException raised while
		/// shutting down is traced rather than stored for readers.
		/// </summary>
		public void ShutdownRead( )
		{
			m_abortingReadThread = true;
			if( m_endThreadEvent != null )
				m_endThreadEvent.Set( );
		}

		/// <summary>
		/// Loops until end of stream or shutdown. The array is sized from the provider on every
		/// pass, so each queued chunk owns its own array. An IOException is treated as a 0-byte
		/// read, which ends the loop through OnEndOfStream. Any other exception is stored for the
		/// next reader and end of stream is still queued, so a blocked reader wakes up.
		/// </summary>
		private void ReadThread( )
		{
			try
			{
				ISSHIOProvider ioProvider = this.IOProviderInternal;
				Stream inputStream = ioProvider.InputStream;

				// The waitHandles array is used when the call to BeginRead()
				// blocks, so we can wait for either end of read, or an abort call.
				WaitHandle[] waitHandles = new WaitHandle[ 2 ];
				// The end event is captured once when the thread starts; slot 1 is refilled with
				// each pending read's wait handle.
				waitHandles[ 0 ] = m_endThreadEvent;

				while( true )
				{
					int bufferSize = ioProvider.InputStreamBufferSize;
					byte[] buffer = new byte[ bufferSize ];
					int offset = 0;
					int count = bufferSize;
					int countRead;

					try
					{
						// Read from the connection
						IAsyncResult readResult = inputStream.BeginRead( buffer, offset, count, null, null );

						if( readResult.CompletedSynchronously == false )
						{
							waitHandles[ 1 ] = readResult.AsyncWaitHandle;

							// WaitAny returns the lowest signalled index, so a shutdown request
							// wins over a read that completes at the same moment.
							if( WaitHandle.WaitAny( waitHandles ) == 0 )
							{
								TraceWriterInternal.WriteLine( "SSHIOManager.ReadThread() has been signaled to exit. Signaling end of stream." );

								// End of stream signaled.
								OnEndOfStream( );
								return;
							}
						}

						countRead = inputStream.EndRead( readResult );
					}
					catch( IOException exception )
					{
						TraceWriteException( SSHTraceLevel.Diagnostic, exception );
						TraceWriterInternal.WriteLine( "SSHIOManager.ReadThread() caught an IOException. Completing the read operation at 0 bytes." );
						countRead = 0;
					}

					if( countRead > 0 )
					{
						if( OnDataReceived( buffer, offset, countRead ) == false )
							return;
					}
					else
					{
						if( OnEndOfStream( ) == false )
							break;
					}
				}

				TraceWriterInternal.WriteLine( "SSHIOManager.ReadThread() is exiting because inputStream.Read() returned 0. End of stream has been signaled." );
			}
			catch( ObjectDisposedException objectDisposedException )
			{
				TraceWriteException( SSHTraceLevel.Diagnostic, objectDisposedException );

				if( !m_abortingReadThread )
				{
					m_readThreadException = objectDisposedException;
				}
				else
					TraceWriterInternal.WriteLine( "SSHIOManager.ReadThread() caught an ObjectDisposedException while terminating. Signaling the end of the read stream" );

				OnEndOfStream( );
			}
			catch( Exception exception )
			{
				m_readThreadException = exception;

				TraceWriteException( exception );

				TraceWriterInternal.WriteLine( "SSHIOManager.ReadThread() signaling the end of the read stream" );
				OnEndOfStream( );
			}
		}

		private void TraceWriteException( Exception exception )
		{
			TraceWriteException( SSHTraceLevel.Normal, exception );
		}

		/// <summary>
		/// Writes the exception and then each nested InnerException, all at the same trace level.
		/// </summary>
		private void TraceWriteException( SSHTraceLevel level, Exception exception )
		{
			string message = SSHException.BuildExceptionInformationString( "-->", exception );

			TraceWriterInternal.WriteLine( level, message );

			exception = exception.InnerException;

			while( exception != null )
			{
				message = SSHException.BuildExceptionInformationString( "-->Inner exception: ", exception );

				TraceWriterInternal.WriteLine( level, message );

				exception = exception.InnerException;
			}
		}

		protected SSHConnectionManager ConnectionManagerInternal;
		protected ISSHIOProvider IOProviderInternal;
		protected ISSHTraceWriter TraceWriterInternal;

		private Object m_sendLock;
		private Object m_receiveLock;

		private Thread m_readThread;
		private Exception m_readThreadException;
		private ManualResetEvent m_endThreadEvent;
		private WriteStream m_writeStream;
		private ReadStream m_readStream;
		/// <summary>
		/// Written by the thread calling ShutdownRead and read by the read thread; volatile makes
		/// the write visible across threads.
		/// </summary>
		private volatile bool m_abortingReadThread;
	}
}
#pragma warning restore 1591
