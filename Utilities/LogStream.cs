/*
 * Adapts a TextWriter to the LogOutput interface, writing each message unchanged whatever its
 * priority and closing the writer only once.
 */
using System.IO;

namespace Utilities
{
	public interface LogOutput
	{
		void	WriteLog( LogPriority p, string s );
		void	CloseLog();
	};

	public class LogStream: LogOutput
	{
		TextWriter _out = null;

		public LogStream( TextWriter _out )
		{
			this._out = _out;
		}

		public void	WriteLog( LogPriority p, string s )
			{
			_out.Write( s );
			}

		public void	CloseLog()
			{ 
				if( _out != null )
				{
					_out.Close();
					_out = null;
				}
			}
		};
}
