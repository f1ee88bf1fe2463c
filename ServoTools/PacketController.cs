using System;
using System.Collections.Generic;
using Communication;
using System.Timers;

namespace ServoTools
{
	/// <summary>
	/// Frames messages to and from the target over a CommInterface: each packet is an 8-byte header
	/// (SOH, source, destination, sequence, length high/low, CRC high/low) followed by the body,
	/// with replies delivered through pkt_response_handler.
	/// </summary>
	public class PacketController
	{ 
		#region Constants

		// Header Bytes
		const int MSG_HDR_SOH = 0;
		const int MSG_HDR_SRC = 1;
		const int MSG_HDR_DST = 2;
		const int MSG_HDR_SEQ = 3;
		const int MSG_HDR_CNTH = 4;
		const int MSG_HDR_CNTL = 5;
		const int MSG_HDR_CRCH = 6;
		const int MSG_HDR_CRCL = 7;
		/// <summary>
		/// Last header index, the same as MSG_HDR_CRCL, so the header spans indices 0 to 7.
		/// </summary>
		const int MSG_HDR_END = 7;

		// Start of Header Bytes
		const ushort MSG_SOH = 0x01;
		const ushort MSG_ACK = 0x06;
		const ushort MSG_NAK = 0x15;

		// Control Bytes
		const ushort MSG_HOST = 0x66;
		const ushort MSG_TARGET = 0x99;

		// Length of Packet Sizes
		const ushort PACKET_AVAILABLE = 0x01;
		const int MSG_PACKET_SIZE = 256;
		const int MSG_HEADER_SIZE = 8;
		const int MSG_BODY_SIZE = MSG_PACKET_SIZE - MSG_HEADER_SIZE;

		/// <summary>
		/// Received data is trimmed to ten packets' worth; older characters are dropped first.
		/// </summary>
		const int RESPONSE_BUFFER_MAX = 10 * MSG_PACKET_SIZE;

		/// <summary>
		/// Changing the timeout stops any running wait, so a send in progress must re-enable the
		/// timer itself.
		/// </summary>
		public int pkt_time_out
		{
			get
			{
				return _pkt_timeout;
			}
			set
			{
				_pkt_timeout = value;
				if ( timer1 != null )
				{
					timer1.Enabled = false;
					timer1.Interval = _pkt_timeout;
				}
			}
		}
		// Constant Timeout ms
		const int FAST_TIME_OUT = 1000;
		const int SLOW_TIME_OUT = 10000;
		#endregion Constants

		#region Data.Members

		System.Timers.Timer timer1 = null;

		// Communication member pointer
			CommInterface comm = null;

			// Track my own transmissions for debugging help
			string previous_message = null;

			private EventHandler _listening_thread = null;
			private ElapsedEventHandler _timer_thread = null;

			// Track the sequence number for each write attempt
			ushort outputSequenceNumber = 0;

			// Track the status of the Packet Controller
			public enum PKT_STATUS
			{
				INIT = 0,
				IDLE,
				SENDING,
				WAITING_FOR_ACK,
				WAITING_FOR_REPOSNE,
				RECEIVING,
				SENDING_ACK
			};

			PKT_STATUS status = PKT_STATUS.INIT;

			public enum PKT_RESPONSE_STATUS
			{
				ACK = 0,
				RESPONSE = 1,
				NAK = 10,
				FAILED = 20,
				TIME_OUT = 30
			}

			public delegate void PKT_ResponseHandler_Ptr( PKT_RESPONSE_STATUS response_status, ushort[] response );

			public PKT_ResponseHandler_Ptr pkt_response_handler = null;

			int _pkt_timeout = FAST_TIME_OUT;

			#region Receive.Buffer

		string response_buf = "";

			#endregion Receive.Buffer

		#endregion Data.Members

		#region Encode.Packet.Functions
		/// <summary>
		/// Each char carries one byte (0-255), so the string can be written to the port byte for
		/// byte.
		/// </summary>
		public static string ConvertToTransmitU8 ( ushort val )
		{
			string outbuf = "";

			outbuf += (char) ( ( val >> 0 ) & 0xFF );

			return outbuf;
		}

		/// <summary>
		/// Big-endian: 0x1234 becomes the chars 0x12, 0x34.
		/// </summary>
		public static string ConvertToTransmitU16 ( ushort val )
		{
			string outbuf = "";

			outbuf += (char) ( ( val >> 8 ) & 0xFF );
			outbuf += (char) ( ( val >> 0 ) & 0xFF );

			return outbuf;
		}

		public static string ConvertToTransmitU32 ( UInt32 val )
		{
			string outbuf = "";

			outbuf += (char) ( ( val >> 24 ) & 0xFF );
			outbuf += (char) ( ( val >> 16 ) & 0xFF );
			outbuf += (char) ( ( val >> 8 ) & 0xFF );
			outbuf += (char) ( ( val >> 0 ) & 0xFF );

			return outbuf;
		}

		/// <summary>
		/// Packs each word high byte first, so { 0x0102, 0x0A0B } gives 0x01 0x02 0x0A 0x0B.
		/// </summary>
		public static string ConvertToTransmitU16 ( ushort[] inp )
		{
			string outbuf = "";

			if ( inp.Length > 0 )
			{
				for ( int i = 0; i < inp.Length; i++ )
				{
					ushort val = inp[i];
					outbuf += (char) ( ( val >> 8 ) & 0xFF );
					outbuf += (char) ( ( val >> 0 ) & 0xFF );
				}
			}

			return outbuf;
		}
		#endregion Encode.Packet.Functions

		#region Decode.Packet.Functions
		/// <summary>
		/// Pairs chars high byte first; an odd trailing char is ignored, and input shorter than two
		/// chars returns null, not an empty array.
		/// </summary>
		public static ushort[] ConvertFromTransmitU16 ( string inp )
		{
			ushort[] outbuf = null;

			if ( inp.Length > 1 )
			{
				outbuf = new ushort[inp.Length / 2];
				for ( int i = 0, j = 0; i < outbuf.Length; i++, j += 2 )
				{
					outbuf[i] = (ushort) ( ( inp[j + 1] & 0xFF ) | ( ( inp[j] << 8 ) & 0xFF00 ) );
				}
			}


			return outbuf;
		}
		#endregion Decode.Packet.Functions

		#region Class.Functions
		/// <summary>
		/// Runs on a thread-pool thread and reports TIME_OUT only while a wait is active; the timer
		/// is switched off first so AutoReset cannot repeat the report.
		/// </summary>
		void Timer1TimeOut ( object sender, ElapsedEventArgs e )
		{
			if ( timer1.Enabled )
			{
				timer1.Enabled = false;
				if ( status != PKT_STATUS.IDLE && pkt_response_handler != null )
				{
					pkt_response_handler( PKT_RESPONSE_STATUS.TIME_OUT, null );
				}
			}
		}

		/// <summary>
		/// Return true if we want to keep buffer data around (if it's a partial message)
		/// Return false if we have consumed the data
		/// </summary>
		/// <returns></returns>
		bool ProcessResponseBuffer ()
		{
			// Each state either consumes a complete packet or leaves a partial one in the buffer
			// until more data arrives.
			bool keep_response = true;
			switch ( status )
			{
				case PKT_STATUS.INIT:
				case PKT_STATUS.IDLE:
					{
						PKT_ClrRcvBuf();
						keep_response = false;
					}
					break;
				case PKT_STATUS.WAITING_FOR_ACK:
					{
						if ( response_buf.Length >= MSG_HEADER_SIZE )
						{
							PKT_RESPONSE_STATUS transmit_response = PKT_RESPONSE_STATUS.NAK;
							// The length field counts the header as well, so a value below 8
							// cannot be a valid packet and the whole buffer is discarded.
							int pkt_len = ( response_buf[MSG_HDR_CNTH] * 256 ) + response_buf[MSG_HDR_CNTL];
							if ( pkt_len < MSG_HEADER_SIZE )
							{
								// Malformed length - discard the buffer
								PKT_ClrRcvBuf();

								if ( pkt_response_handler != null )
								{
									pkt_response_handler( transmit_response, null );
								}

								keep_response = false;
							}
							else if ( response_buf.Length >= pkt_len )
							{
								// Slice and dice
								string response = response_buf.Substring( 0, pkt_len );
								// Bytes past this packet remain for the next pass.
								response_buf = response_buf.Substring( pkt_len );

								// An ACK must echo the sequence number of the last packet sent.
								if ( ValidHeader( response, MSG_HOST, outputSequenceNumber, MSG_ACK ) )
								{
									status = PKT_STATUS.IDLE;
									transmit_response = PKT_RESPONSE_STATUS.ACK;
								}
								else
								{
									ValidHeader( response, MSG_HOST, outputSequenceNumber, MSG_ACK );
									transmit_response = PKT_RESPONSE_STATUS.NAK;
								}

								// Send Handler
								if ( pkt_response_handler != null )
								{
									pkt_response_handler( transmit_response, null );
								}

								keep_response = false;
							}// complete message
						}
					}
					break;
				case PKT_STATUS.WAITING_FOR_REPOSNE:
					{
						if ( response_buf.Length >= MSG_HEADER_SIZE )
						{
							PKT_RESPONSE_STATUS response_status = PKT_RESPONSE_STATUS.FAILED;
							int pkt_len = ( response_buf[MSG_HDR_CNTH] * 256 ) + response_buf[MSG_HDR_CNTL];
							if ( pkt_len < MSG_HEADER_SIZE )
							{
								// Malformed length - discard the buffer
								PKT_ClrRcvBuf();

								if ( pkt_response_handler != null )
								{
									pkt_response_handler( response_status, null );
								}

								keep_response = false;
							}
							else if ( response_buf.Length >= pkt_len )
							{
								ushort incoming_seqnum = 0;

								// Slice and dice
								string response = response_buf.Substring( 0, pkt_len );
								response_buf = response_buf.Substring( pkt_len );
								// Incoming packets carry their own sequence number, which is
								// echoed back in the acknowledgement.
								incoming_seqnum = response[MSG_HDR_SEQ];

								if ( ValidHeader( response, MSG_TARGET, incoming_seqnum, PACKET_AVAILABLE ) )
								{
									status = PKT_STATUS.IDLE;
									response_status = PKT_RESPONSE_STATUS.RESPONSE;
									// Only valid packets are acknowledged; SendMessage also clears
									// the receive buffer, so any data after this packet is lost.
									SendMessage( "", MSG_TARGET, MSG_HOST, incoming_seqnum, MSG_ACK );
								}

								// Slice and dice
								response = response.Substring( MSG_HEADER_SIZE, pkt_len - MSG_HEADER_SIZE );

								// Send Handler
								if ( pkt_response_handler != null )
								{
									// The handler gets the body as 16-bit words even when the
									// header failed to validate, with status FAILED.
									pkt_response_handler( response_status, ConvertFromTransmitU16( response ) );
								}

								keep_response = false;
							}// complete message
						}
					}
					break;
			}
			return keep_response;
		}

		/// <summary>
		/// Called on every comm event; the timeout is paused while processing, and it stays off
		/// once a packet has been consumed.
		/// </summary>
		void ListeningThread ( object sender, EventArgs e )
		{
			bool timeout_enabled = timer1.Enabled;
			bool keep_response = true;
			timer1.Enabled = false;

			if ( comm.InputBufferCount() > 0 )
			{
				response_buf += comm.ReadInput();

				keep_response = ProcessResponseBuffer();

				// Bound the response Buffer
				if ( response_buf.Length > RESPONSE_BUFFER_MAX )
				{
					response_buf = response_buf.Remove( 0, response_buf.Length - RESPONSE_BUFFER_MAX );
				}
			}

			if ( keep_response )
			{
				timer1.Enabled = timeout_enabled;
			}
		}

		bool ValidHeader ( string response, ushort src, ushort seq, ushort SOH )
		{
			bool valid_flag = true;
			ushort dst = MSG_TARGET;

			// The expected destination is the opposite end from the source.
			if ( src == MSG_TARGET ) dst = MSG_HOST;

			// Verify Header
			if ( response[MSG_HDR_SOH] != SOH )
			{
				valid_flag = false;
			}
			else if ( response[MSG_HDR_SRC] != src )
			{
				valid_flag = false;
			}
			else if ( response[MSG_HDR_DST] != dst )
			{
				valid_flag = false;
			}
			else if ( response[MSG_HDR_SEQ] != seq )
			{
				valid_flag = false;
			}
			return valid_flag;
		}

		private void SendMessage ( string in_msg, ushort src, ushort dest, UInt16 seq, ushort soh )
		{
			bool timeout_enabled = timer1.Enabled;
			timer1.Enabled = false;

			UInt16 crc = 0;

			// Length includes the header: a 4-char body gives 12 (0x000C).
			UInt16 pkt_len = ( UInt16 ) ( in_msg.Length + MSG_HEADER_SIZE );

			string message = "";
			string outp = "";

			// Header
			message += ConvertToTransmitU8( soh );
			message += ConvertToTransmitU8( src );
			message += ConvertToTransmitU8( dest );
			message += ConvertToTransmitU8( seq );
			message += ConvertToTransmitU16( pkt_len );
			// The CRC is always sent as zero.
			message += ConvertToTransmitU16( crc );

			outp = message;

			// in_msg is already read for pkt_len above, so a null body fails there before this
			// check.
			if ( in_msg != null )
			{
				outp += in_msg;
			}

			// Cleanup previous messages
			PKT_ClrRcvBuf();

			// Track the previous message
			previous_message = outp;

			// Send message	
			comm.WriteOutput( outp );

			timer1.Enabled = timeout_enabled;
		}
		#endregion Class.Functions

		#region Public.Interface

		/// <summary>
		/// Initializes this serial communication instance. Mostly loads the previously
		/// selected port
		/// </summary>
		/// <param name="comm"></param>
		public void PKT_Init ( CommInterface comm )
		{
			try
			{
				// Releases any earlier timer and listener so a second Init does not attach
				// handlers twice.
				PKT_Close();

				// Start output sequence counter at zero
				outputSequenceNumber = 0;

				this.comm = comm;

				// Attach the listening callback
				_listening_thread = new EventHandler( ListeningThread );
				comm.OnCommEvent += _listening_thread;

				// Enable the comm port
				if ( !this.comm.port_open )
				{
					this.comm.port_open = true;
				}

				// Response Timeout Assignment
				timer1 = new System.Timers.Timer( pkt_time_out );
				timer1.Enabled = false;
				timer1.AutoReset = true;

				_timer_thread = new ElapsedEventHandler( Timer1TimeOut );
				timer1.Elapsed += _timer_thread;

				// Status stays INIT if any step above throws, because the catch calls PKT_Close.
				status = PKT_STATUS.IDLE;
			}
			catch ( Exception )
			{
				// Initialization failed - reset
				PKT_Close();
			}
		}

		/// <summary>
		/// Resets the packet controller instance (closes but doesn't dispose the underlaying comm port object)
		/// </summary>
		public void PKT_Close ()
		{
			try
			{
				// Destroy Timer
				if ( timer1 != null )
				{
					timer1.Enabled = false;
					if ( _timer_thread != null )
					{
						timer1.Elapsed -= _timer_thread;
						_timer_thread = null;
					}
					timer1.Dispose();
					timer1 = null;
				}

				// Remove listener
				if ( _listening_thread != null )
				{
					comm.OnCommEvent -= _listening_thread;
					_listening_thread = null;
				}

				// Close the port
				if ( comm != null && comm.port_open )
				{
					comm.port_open = false;
				}
				// After closing, pkt_time_out can still be set safely because timer1 is null.
				status = PKT_STATUS.INIT;
			}
			catch ( Exception )
			{
				// Ignore errors while closing
			}
		}

		/// <summary>
		/// Sends a message to the target that only requires an <ACK>
		/// response.  Notifies caller when the event has been processed
		/// and provides the success/fail response as a callback.
		/// </summary>
		/// <param name="in_msg"></param>
		public void PKT_SendMsg ( string in_msg )
		{
			// Requires PKT_Init first, since timer1 is null until then.
			timer1.Enabled = false;

			// Force packet update
			status = PKT_STATUS.SENDING;
			PKT_ClrRcvBuf();

			// Set update state
			// In non-compile mode we always want an ACK
			status = PKT_STATUS.WAITING_FOR_ACK;

			// Sequence # [0...255]. Packet 255 followed by 0.
			outputSequenceNumber = ( UInt16 ) ( ( outputSequenceNumber + 1 ) % MSG_PACKET_SIZE );
			SendMessage( in_msg, MSG_HOST, MSG_TARGET, outputSequenceNumber, MSG_SOH );

			// Wait for fixed time for response to come back
			timer1.Enabled = true;
		}

		/// <summary>
		// Clear receive buffer that may have a stored messaged in it
		/// </summary>
		public void PKT_ClrRcvBuf ()
		{
			response_buf = "";
		}

		/// <summary>
		/// Waits for a request down from the target.  
		//  Calls callback function when a complete packet is in, otherwise times out.
		/// </summary>
		public void PKT_RequestReceiveMsg ()
		{
			// Data already buffered is parsed at once, so a reply that arrived before this call is
			// still handled.
			status = PKT_STATUS.WAITING_FOR_REPOSNE;

			// Force the buffer to be processed (in case ther target is in sync)
			ProcessResponseBuffer();
		}

		public PKT_STATUS PKT_Status ()
		{
			return status;
		}

		public bool PKT_Busy ()
		{
			return ( !( status == PKT_STATUS.IDLE ) );
		}
		#endregion Public.Interface
	}
}
