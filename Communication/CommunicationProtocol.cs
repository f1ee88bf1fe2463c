using System;
using System.Collections;
using System.Windows.Forms;
using SSCP;

namespace Communication
{
	/// <summary>
	/// Summary description for CommunicationProtocol.
	/// </summary>
	public class CommunicationProtocol
	{
		protected CommunicationStatistics commStatisticDialog = null; // pointer to commStatisticDialog
		protected CommLogForm  commLogForm = null; // pointer to Model-less dialog
		protected MessageHandler msg_handler = null;
		protected bool cmd_detected = false;

		public CommunicationProtocol(CommInterface comm)
		{
			msg_handler = new MessageHandler(
				comm,
				new TieResponseCommand_Ptr(TieResponseCommand),
				new SplitResponses_Ptr(SplitResponses));
		}

		/// <summary>
		/// Without a port: no message handler, nothing is sent (offline work).
		/// </summary>
		protected CommunicationProtocol()
		{
		}

		public void ClearMsgHandlerBuffer()
		{
			if (msg_handler != null)
				msg_handler.ClearBuffer();
		}

		/// <summary>
		/// Disconnnect the com port associated with comm
		/// </summary>
		public virtual void Disconnect()
		{
			if (msg_handler != null)
				msg_handler.Disconnect();
		}

		/// <summary>
		/// This command tries to check if the whole response is matched with the command.
		/// It returns enum of TieResponseCommandStatus type and indicates MATCHED, NOT_MATCHED, and NOT_RELATED.
		/// Arguments:
		/// - response: data buffer
		/// - command: command string
		/// Assume that response is from device, command us from host.
		/// Common characters in response and command
		/// - "H,[cmd]": cmd is 2-byte number represented in hex.
		/// - "\r\n": it is also included in the 6th -byte.
		/// - "End,[size]": size is 2-byte number represented in hex.
		/// - "\r\n": it is also included in the second 6th -byte.
		/// </summary>
		/// <param name="response"></param>
		/// <param name="command"></param>
		/// <returns></returns>
		private static TieResponseCommandStatus TieResponseCommand(string response, string command)
		{
			// Characters 2 and 3 hold the command code in hex. A different code means the response
			// belongs to another command (NOT_RELATED). The same code with a differing field means
			// the right command but the wrong instance (NOT_MATCHED).
			if (command.Substring(2,2) == response.Substring(2,2))
			{
				// cmd is in English ASCII code
				CommandType cmd = (CommandType)Convert.ToUInt16(command.Substring(2,2), 16);

				switch (cmd)
				{
					case CommandType.PING:
					case CommandType.SEND_INDEX:
					case CommandType.SAVE_CHANGES:
					case CommandType.DOWNLOAD_ERROR_LOG:
					case CommandType.ERASE_EEPROM:				
						return TieResponseCommandStatus.MATCHED;
			
					case CommandType.SEND_OBJECT:
					case CommandType.UPDATE_OBJECT:
						// For these commands the 4 characters starting at 6 must also agree before
						// the response counts as the reply.
						if (command.Substring(6,4) == response.Substring(6,4))
						  return TieResponseCommandStatus.MATCHED;
						else
						  return TieResponseCommandStatus.NOT_MATCHED;				

					case CommandType.DOWNLOAD_TEST_POINT:
						if (command.Substring(6,2) == response.Substring(6,2))
							return TieResponseCommandStatus.MATCHED;
						else
							return TieResponseCommandStatus.NOT_MATCHED;

					case CommandType.SERIAL_TEST:
						// The serial test is matched only when its 84-character payload comes back
						// unchanged.
						if (command.Substring(6,84) == response.Substring(6,84))
							return TieResponseCommandStatus.MATCHED;
						else
							return TieResponseCommandStatus.NOT_MATCHED;

					default:
						return TieResponseCommandStatus.NOT_MATCHED;
				
				}
			}
			else
			{
				return TieResponseCommandStatus.NOT_RELATED;
			}
		}

		/// <summary>
		/// Split responses from buffer. This function will remove the 
		/// processed messages in input_message.
		/// </summary>
		private static ArrayList SplitResponses(ref string input_message)
		{
			ArrayList responses = new ArrayList();
			bool error_flag = false;
			int start_index = -1;
			int end_index = -1;
			int body_start_index = 0; //index of body begin.
			CommandType cmd;
			ushort n;
			string msg_checksum;
			string msg_main;
			string msg;
			while (true)
			{
				error_flag = false;
				try
				{
					// 14 is the shortest possible frame: a 6-character header plus "End," and a
					// 4-character checksum.
					if (input_message.Length < 14) break;
					start_index = input_message.IndexOf("h,", 0);
					if(start_index < 0 ) break;

					// the first "Hx,xx\r\n"  is 6 bytes. 
					input_message = input_message.Substring(start_index);

					if (input_message.Substring(4,2) != "\r\n") // the first "Hx,xx\r\n"  is 6 bytes. 
						error_flag =  true;

					cmd = (CommandType)Convert.ToUInt16(input_message.Substring(2,2), 16);
					switch (cmd)
					{
						case CommandType.PING:
						case CommandType.SEND_INDEX:
						case CommandType.SAVE_CHANGES:
						case CommandType.DOWNLOAD_ERROR_LOG:
						case CommandType.ERASE_EEPROM: 
							// The search for "End," starts past this offset, so a body that
							// contains "End," is not cut short.
							body_start_index = 5; //advance 5 bytes
							break;
			
						case CommandType.SEND_OBJECT:
						case CommandType.UPDATE_OBJECT:
							body_start_index = 13; //advance 13 bytes
							break;
						case CommandType.DOWNLOAD_TEST_POINT:
							//dest + addr + size + var[size]
							//2 + 4 + 4 + var[size]
							body_start_index = 16; //advance 16 bytes
							// The size field is read as hex from characters 9 to 12 and capped at
							// 128. For example, "0040" adds 64, giving a search start of 80.
							n = Convert.ToUInt16(input_message.Substring(9, 4),16);
							body_start_index += Math.Min((int)n,128);
							break;
						case CommandType.SERIAL_TEST:
							body_start_index = 91; //advance 91 bytes
							break;
						default:
							error_flag = true;
							break;
					}

					// If the buffer is not yet past the minimum body, wait for more data. The
					// buffer is left as it is.
					if (input_message.Length <= body_start_index)
						break;


					end_index = input_message.IndexOf("End,", body_start_index); // ignore the char in the body
					// The trailer needs 8 characters, "End," plus the checksum. If they have not
					// all arrived, keep the partial frame for the next call.
					if (end_index < 0 || end_index + 8 > input_message.Length)
						break; //incomplete
					msg_checksum = input_message.Substring(end_index + 4, 4);
					msg_main = input_message.Substring(0, end_index + 4);

					if (input_message.Substring(end_index - 2,2) != "\r\n")
						error_flag =  true;
					// The checksum covers everything from the header up to and including "End,".
					if ( Utilities.Utils.CheckSum(msg_main) != Utilities.Utils.Str2Hex(msg_checksum) )
						error_flag = true;
				

					if (error_flag)
					{
						// discard first characters of cmd, avoding dead loop
						input_message = input_message.Substring(2);
						continue;
					}

					// The stored response stops after the checksum. The final "\r\n" stays in the
					// buffer until the next header search skips it.
					msg = input_message.Substring(0, end_index + 8);
					responses.Add(msg);
					// remove this message
					input_message = input_message.Substring(end_index + 8);
				}
				catch
				{
					// remove the first letter and kepp on finding 
					input_message = input_message.Substring(1);
					continue;
				}
			}

			return responses;
		}

		private string CommandHex(int cmd)
		{
			return string.Format("{0:X2}", cmd);
		}

		private string CreateMessage(CommandType cmd, string body)
		{
			String s;
			// The code is always written as two uppercase hex digits, so it lines up with the
			// fixed offsets used when parsing.
			s = "H," + CommandHex((int) cmd) + "\r\n";
			// With a null or empty body, the body line and its "\r\n" are both left out. The frame
			// is then "H,xx\r\nEnd,XXXX\r\n".
			if (body != null && body.Length >= 1)
				s += body + "\r\n";
			s += "End,";
			// The checksum is computed over the header, the body and "End,", matching the check
			// done when splitting responses.
			s += Utilities.Utils.CheckSumStr(s);
			s += "\r\n";
			return s;
		}

		public bool SendCommand(CommandType cmd, string body, ResponseHandler_Ptr ResponseHandler, TooManyFailureHandler_Ptr TooManyFailureHandler)
		{
		 return	msg_handler.AddSendMessage(CreateMessage(cmd, body), ResponseHandler,TooManyFailureHandler);
		}

		public bool SendCommand(CommandType cmd, string body, ResponseHandler_Ptr ResponseHandler, TooManyFailureHandler_Ptr TooManyFailureHandler,int timeout,int number_of_retries)
		{
			return	msg_handler.AddSendMessage(CreateMessage(cmd, body), ResponseHandler,TooManyFailureHandler,timeout,number_of_retries);
		}

        public static string MsgGetBody(string message)
        {
            int body_start_idx = 6;
            // Take 6 header characters and 8 trailer characters off the length, then 2 more for
            // the body's "\r\n". For example, a 20-character frame with a 4-character body gives
            // 20-14-2 = 4. Frames shorter than 14 characters make Substring throw.
            int body_end_idx   = message.Length - 8 - 6; //2: chk:xx; //6: H,xx\r\n //8: End,XXXX
            if (body_end_idx >= 2)
                body_end_idx -= 2; //body + "\r\n"

            return message.Substring(body_start_idx, body_end_idx);
        }


        // Moved from TIEDataProcess to Communication for common use.
        // This function will control the dialog to be respective. 
        // Do not call the Communication Log Dialog when it is opened
        public void ShowCommunicationStatisticDialog(EventHandler close_event_handler)        
        {
            // Each call creates and shows a new window. The previous reference is overwritten.
            commStatisticDialog = new CommunicationStatistics(msg_handler, close_event_handler);
            commStatisticDialog.Show();          
        }


        // This function will control the dialog to be respective. 
        // Do not call the Communication Log Dialog when it is opened
        public void ShowCommunicationLogDialog(EventHandler close_event_handler)
        {
            commLogForm = new CommLogForm(ref msg_handler._comm, close_event_handler);            
            commLogForm.Show();                             
        }



		public static bool _AutoTest_CommunicationProtocol()
		{
			string data = "HjH,00h,00\r\n1.0032.3,Jun 11 2005,17:26:41\r\nEnd,0881h,00\r\n2.0032.3,Jun 11 2005,17:26:41\rEnd,0881h,01\r\n0000,0005,Control\r\n0006,0008,HighSpeedLoop\r\n0009,000D,LowSpeedLoop\r\nEnd,14F5h,00\r\n3.0032.3,Jun 11 2005,17:26:41\r\nEnd,0883h,00\r\n4.0032.3,Jun 11 2005,1";			
			// Each response below is checked against both commands: the matching command must give
			// MATCHED and the other, whose code differs, NOT_RELATED.
			ArrayList resps = SplitResponses(ref data);
			string cmd_ping = "H,00\rEnd,xxxx";
			string cmd_send_index = "H,01\nEnd,xxxx";
			// cmd_ping -> responses[0];
			TieResponseCommandStatus result;
			result = TieResponseCommand((string)resps[0], cmd_ping);
			if (result != TieResponseCommandStatus.MATCHED)
				return false;
			result = TieResponseCommand((string)resps[0], cmd_send_index);
			if (result != TieResponseCommandStatus.NOT_RELATED)
				return false;
			result = TieResponseCommand((string)resps[1], cmd_ping);
			if (result != TieResponseCommandStatus.NOT_RELATED)
				return false;
			result = TieResponseCommand((string)resps[1], cmd_send_index);
			if (result != TieResponseCommandStatus.MATCHED)
				return false;
			return true;
		}

	}
}
