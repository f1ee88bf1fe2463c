/*
 * Pairs a command type with an index and flag; both default to zero. The three-argument
 * constructor takes flag before index.
 */
using Communication;

namespace ServoTools
{
	public class ResponseUpdateFlag
	{
		public CommandType command;
		public int index = 0;
		public int flag = 0;

		public ResponseUpdateFlag(CommandType command)
		{
			this.command = command;
		}
		public ResponseUpdateFlag(CommandType command, int index)
		{
			this.command = command;
			this.index = index;
		}
		public ResponseUpdateFlag(CommandType command, int flag, int index)
		{
			this.command = command;
			this.flag = flag;
			this.index = index;
		}
	}
}
