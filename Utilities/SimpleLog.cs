/*
 * Filters messages by a priority threshold and sends each accepted message to every registered
 * LogOutput, after optionally replacing nul characters with spaces, prefixing the date and time
 * and appending CR/LF.
 */
using System;
using System.Collections;

namespace Utilities
{
	/// <summary>
	/// A message passes when its value is at or below the threshold, so lower values are more
	/// important; ALL as threshold passes every named level up to DEBUG.
	/// </summary>
	public enum LogPriority { NOLOG, RESULT, FATAL, ERROR, WARN, INFO, VERBOSE, DEBUG, ALL, UNCONDITIONAL };

	public class SimpleLog
	{
		private const char REPLACE_CHARACTER = ' ';

		protected LogPriority _logP;
		/// <summary>
		/// Indexed by the priority's numeric value to build the announced prefix in WriteLog.
		/// </summary>
		public string[] logNameStr = { 
			"NOLOG","RESULT","FATAL","ERROR","WARN","INFO","VERBOSE","DEBUG","ALL" };

		protected ArrayList _log_outputs = new ArrayList();
		
		public bool timetag_enabled=true;
		public bool log_priority_announce_enabled = true;
		public bool auto_line_feed = true;
		public bool allow_binary = false;

		public SimpleLog( LogPriority p )
			{
			_logP = p;
			}

		public SimpleLog( LogPriority p, LogOutput log, bool timetag_enabled, bool log_priority_announce_enabled, bool auto_line_feed )
			{
			_logP = p;
			AddLogOutput( log );
			this.timetag_enabled = timetag_enabled;
			this.log_priority_announce_enabled = log_priority_announce_enabled;
			this.auto_line_feed = auto_line_feed;
			}

		/// <summary>
		/// The finalizer closes every registered output.
		/// </summary>
		~SimpleLog()
			{
			closeLog();
			}

		public void finalize()
			{

			}

		public void closeLog()
			{
			foreach (LogOutput lo in _log_outputs)
				lo.CloseLog();
			}

		public void AddLogOutput( LogOutput log )
			{
			_log_outputs.Add( log );
			}

		public void RemoveLogOutput( LogOutput log )
			{
			_log_outputs.Remove( log );
			}

		/// <summary>
		/// Any exception from a formatting step or an output is swallowed and reported as false;
		/// outputs after the failing one then receive nothing.
		/// </summary>
		bool UnconditionalWriteLog( LogPriority p, string s )
			{
			try
				{
				if (!allow_binary)
					s = s.Replace( '\0', REPLACE_CHARACTER );

				if (timetag_enabled)
					s = "["+DateTime.Now.ToShortDateString()+","+DateTime.Now.ToLongTimeString()+"] "+s;

				if (auto_line_feed)
					s += "\r\n";

				foreach (LogOutput lo in _log_outputs)
					 lo.WriteLog( p, s );

				return true;
				}
	            catch
		            {}

			return false;
			}

		public bool WriteLine()
			{
			// These calls bypass the priority threshold and are tagged UNCONDITIONAL; Write still
			// gets a line feed when auto_line_feed is set.
			return UnconditionalWriteLog(LogPriority.UNCONDITIONAL, "");
			}

		public bool WriteLine( string format, params object [] args)
			{
			return UnconditionalWriteLog(LogPriority.UNCONDITIONAL, string.Format( format, args ) );
			}

		public bool Write( string format, params object [] args)
			{
			return UnconditionalWriteLog(LogPriority.UNCONDITIONAL, string.Format( format, args ) );
			}

		public void WriteLog( LogPriority p, string str )
			{
			if (p<=_logP)
				{
				if (log_priority_announce_enabled)
					UnconditionalWriteLog( p,logNameStr[ (int)p ] + ":" + str ); 
				else
					UnconditionalWriteLog( p, str ); 
				}
			}

		public void fatal(string str)
			{
			WriteLog(LogPriority.FATAL, str);
			}

		public void error(string str)
			{
			WriteLog(LogPriority.ERROR, str);
			}

		public void warn(string str)
			{
			WriteLog(LogPriority.WARN, str);
			}

		public void info(string str)
			{
			WriteLog(LogPriority.INFO, str);
			}

		public void debug(string str)
			{
			WriteLog(LogPriority.DEBUG, str);
			}

		public void verbose(string str)
			{
			WriteLog(LogPriority.VERBOSE, str); 
			}

		public void result(string str)
			{
			WriteLog(LogPriority.RESULT, str);
			}

		public bool log_enabled( LogPriority p )
			{
			return (p<=_logP);
			}
		}
}
