using System;
using Communication;

namespace ServoTools
{
	/// <summary>
	/// ConnectionStatus captures the state of the ConnectionInfo object during its connection
	/// life.
	/// </summary>
	public enum ConnectionStatus
	{
		/// <summary>
		/// There is no associated connection to this object
		/// </summary>
		OFFLINE = 0,
		/// <summary>
		///	The connection was successfully created, but login and
		/// the query information dialogs have not been completed.
		/// </summary>
		JUST_CREATED = 1,
		/// <summary>
		/// Query information dialog has been read, but the index table has not been created.
		/// </summary>
		LOGIN_COMPLETE = 2,
		/// <summary>
		/// Index Table has been read, but the on-demand objects have not be built.
		/// </summary>
		INDEX_TABLE_COMPLETE = 3,
		/// <summary>
		/// On-Demand objects are being created
		/// </summary>
		INITIALIZING_OBECJTS = 4,
		/// <summary>
		/// Connection is completed successfully.
		/// </summary>
		CONNECTION_INITIALZED = 5,
		/// <summary>
		/// Connection has been terminated
		/// </summary>
		DISCONNECTED = -1
	}
}
