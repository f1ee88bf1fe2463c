using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using Communication;
using ObjectUserControl;
using Utilities;

namespace ServoTools
{
	/// <summary>
	/// The program's side of the drive: connects, reads the page index and the objects of the
	/// pages, writes edited values, saves them on the drive, runs the serial test and downloads or
	/// erases the error log. Online it speaks CommunicationProtocol frames over a port; offline
	/// (simulation) it works on the pages and objects it holds. Every result reaches MainForm as
	/// a ResponseUpdateFlag in a locked queue that MainForm's timer empties.
	/// </summary>
	public class DeviceParamManager : CommunicationProtocol
	{
		public static SimpleLog log;

		public delegate void GetPageHandler();

		const int SAVE_TIME_OUT = 5000;	// ms the drive has to store its values or erase its EEPROM
		const int SAVE_RETRIES = 2;
		const int SERIAL_TEST_LENGTH = 84;

		public PredefinedConfigurationObjects predefined_configuration_objects = new PredefinedConfigurationObjects();
		public string ping_msg_body = null;
		/// <summary>
		/// Object number (ushort) to SV_Object.
		/// </summary>
		public Hashtable sv_objects = new Hashtable();
		public ErrorLogView error_log_view = null;

		ArrayList sv_pages = new ArrayList();
		Queue responses = new Queue();
		bool work_offline = false;
		bool lost_connection = false;
		bool waiting_for_save = false;
		ConnectionStatus connection_status = ConnectionStatus.OFFLINE;
		ConnectionStatusForm connection_status_form = null;
		GetPageHandler get_page_handler = null;

		public DeviceParamManager(CommInterface comm) : base(comm)
		{
		}

		public DeviceParamManager()
		{
		}

		public bool WorkOffline
		{
			get { return work_offline; }
			set { work_offline = value; }
		}

		#region Response queue
		void AddResponse(ResponseUpdateFlag response)
		{
			lock (responses)
			{
				responses.Enqueue(response);
			}
		}

		public ResponseUpdateFlag GetFirst_NonUpdatedResponse()
		{
			lock (responses)
			{
				return (responses.Count > 0) ? (ResponseUpdateFlag)responses.Dequeue() : null;
			}
		}
		#endregion

		#region Connection
		/// <summary>
		/// PING, then the page index, then the objects of the pages the predefined objects live
		/// in; ConnectionStatusForm shows each step.
		/// </summary>
		public void Connect()
		{
			connection_status = ConnectionStatus.JUST_CREATED;
			connection_status_form = new ConnectionStatusForm(predefined_configuration_objects.NumberOfUnhandledObjects());
			connection_status_form.Show();
			connection_status_form.SetStatus(ConnectionStatus.JUST_CREATED);
			Send(CommandType.PING, null, new ResponseHandler_Ptr(PingResponse));
		}

		ResponseHandlerStatus PingResponse(string response)
		{
			ping_msg_body = MsgGetBody(response);
			AddResponse(new ResponseUpdateFlag(CommandType.PING, 0));
			connection_status = ConnectionStatus.LOGIN_COMPLETE;
			if (connection_status_form != null)
				connection_status_form.SetStatus(ConnectionStatus.LOGIN_COMPLETE);
			Send(CommandType.SEND_INDEX, null, new ResponseHandler_Ptr(IndexResponse));
			return ResponseHandlerStatus.VALID;
		}

		ResponseHandlerStatus IndexResponse(string response)
		{
			sv_pages.Clear();
			foreach (string line in MsgGetBody(response).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				sv_pages.Add(new SV_Page(line));
			}
			AddResponse(new ResponseUpdateFlag(CommandType.SEND_INDEX));
			connection_status = ConnectionStatus.INDEX_TABLE_COMPLETE;
			if (connection_status_form != null)
				connection_status_form.SetStatus(ConnectionStatus.INDEX_TABLE_COMPLETE);

			ArrayList expected_pages = new ArrayList();
			foreach (string page_name in predefined_configuration_objects.ExpectedPages().Keys)
			{
				SV_Page page = FindPage(page_name);
				if (page == null)
					AddResponse(new ResponseUpdateFlag(CommandType.PING, -3));
				else
					expected_pages.Add(page);
			}
			connection_status = ConnectionStatus.INITIALIZING_OBECJTS;
			int remaining = 0;
			foreach (SV_Page page in expected_pages)
				remaining += page.end_object_num - page.start_object_num + 1;
			if (remaining == 0)
				ConnectionComplete();
			foreach (SV_Page page in expected_pages)
			{
				for (int n = page.start_object_num; n <= page.end_object_num; n++)
				{
					Send(CommandType.SEND_OBJECT, ObjectNumberText(n), delegate(string object_response)
					{
						SV_Object obj = AddNewObject(object_response);
						if (predefined_configuration_objects.object_lists.ContainsKey(obj.object_name) && connection_status_form != null)
							connection_status_form.SetStatus(ConnectionStatus.INDEX_TABLE_COMPLETE, predefined_configuration_objects.NumberOfUnhandledObjects(), obj.object_name);
						if (--remaining == 0)
							ConnectionComplete();
						return ResponseHandlerStatus.VALID;
					});
				}
			}
			return ResponseHandlerStatus.VALID;
		}

		void ConnectionComplete()
		{
			if (predefined_configuration_objects.NumberOfUnhandledObjects() > 0)
				AddResponse(new ResponseUpdateFlag(CommandType.PING, -2));
			connection_status = ConnectionStatus.CONNECTION_INITIALZED;
			if (connection_status_form != null)
				connection_status_form.SetStatus(ConnectionStatus.CONNECTION_INITIALZED);
			CloseConnectionStatusForm();
		}

		void CloseConnectionStatusForm()
		{
			ConnectionStatusForm form = connection_status_form;
			connection_status_form = null;
			if (form != null && !form.IsDisposed)
				form.BeginInvoke(new MethodInvoker(form.Close));
		}

		/// <summary>
		/// A request that is never answered, or a port that is gone: while connecting the
		/// connection cannot be established (-1), once connected it is lost (-10).
		/// </summary>
		void LinkFailure(string request)
		{
			if (connection_status == ConnectionStatus.CONNECTION_INITIALZED)
			{
				if (!lost_connection)
				{
					lost_connection = true;
					AddResponse(new ResponseUpdateFlag(CommandType.PING, -10));
				}
			}
			else if (connection_status != ConnectionStatus.DISCONNECTED)
			{
				AddResponse(new ResponseUpdateFlag(CommandType.PING, -1));
				Disconnect();
			}
		}

		void Send(CommandType cmd, string body, ResponseHandler_Ptr response_handler)
		{
			if (!SendCommand(cmd, body, response_handler, new TooManyFailureHandler_Ptr(LinkFailure)))
				LinkFailure(null);
		}

		public bool IsConnected()
		{
			return connection_status == ConnectionStatus.CONNECTION_INITIALZED && !lost_connection;
		}

		public bool LostConnection()
		{
			return lost_connection;
		}

		public override void Disconnect()
		{
			connection_status = ConnectionStatus.DISCONNECTED;
			CloseConnectionStatusForm();
			base.Disconnect();
		}
		#endregion

		#region Pages and objects
		static string ObjectNumberText(int object_num)
		{
			return string.Format("{0:X4}", object_num);
		}

		SV_Page FindPage(string page_name)
		{
			foreach (SV_Page page in sv_pages)
			{
				if (page.page_name == page_name)
					return page;
			}
			return null;
		}

		class PageStartComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				return ((SV_Page)x).start_object_num.CompareTo(((SV_Page)y).start_object_num);
			}
		}

		public ArrayList Sorted_SV_Pages()
		{
			ArrayList pages = new ArrayList(sv_pages);
			pages.Sort(new PageStartComparer());
			return pages;
		}

		public bool ObjectInPage(ushort object_num, string page_name)
		{
			SV_Page page = FindPage(page_name);
			return page != null && object_num >= page.start_object_num && object_num <= page.end_object_num;
		}

		public void RemoveAllObjectsInPage(string page_name)
		{
			SV_Page page = FindPage(page_name);
			if (page == null)
				return;
			for (int n = page.start_object_num; n <= page.end_object_num; n++)
				sv_objects.Remove((ushort)n);
		}

		/// <summary>
		/// Runs once, when the next page requested is complete.
		/// </summary>
		public void GetPage_SetHandler(GetPageHandler handler)
		{
			get_page_handler = handler;
		}

		void PageComplete()
		{
			GetPageHandler handler = get_page_handler;
			get_page_handler = null;
			if (handler != null)
				handler();
		}

		SV_Object AddNewObject(string response)
		{
			SV_Object obj = new SV_Object(MsgGetBody(response));
			sv_objects[obj.object_num] = obj;
			predefined_configuration_objects.UpdateObject(obj);
			return obj;
		}

		/// <summary>
		/// Unknown objects are fetched whole (SEND_OBJECT), known ones have their value read
		/// (UPDATE_OBJECT); each arrives as (SEND_OBJECT, number).
		/// </summary>
		public void GetPage(string page_name)
		{
			SV_Page page = FindPage(page_name);
			if (work_offline || page == null)
			{
				GetOfflinePages(page_name);
				return;
			}
			int remaining = page.end_object_num - page.start_object_num + 1;
			for (int n = page.start_object_num; n <= page.end_object_num; n++)
			{
				ushort object_num = (ushort)n;
				bool known = sv_objects.ContainsKey(object_num);
				Send(known ? CommandType.UPDATE_OBJECT : CommandType.SEND_OBJECT, ObjectNumberText(n), delegate(string response)
				{
					if (known)
						((SV_Object)sv_objects[object_num]).SetValue(MsgGetBody(response).Split(',')[1]);
					else
						AddNewObject(response);
					AddResponse(new ResponseUpdateFlag(CommandType.SEND_OBJECT, object_num));
					if (--remaining == 0)
						PageComplete();
					return ResponseHandlerStatus.VALID;
				});
			}
		}

		public void GetOfflinePages(string page_name)
		{
			SV_Page page = FindPage(page_name);
			if (page != null)
			{
				for (int n = page.start_object_num; n <= page.end_object_num; n++)
				{
					if (sv_objects.ContainsKey((ushort)n))
						AddResponse(new ResponseUpdateFlag(CommandType.SEND_OBJECT, n));
				}
			}
			PageComplete();
		}

		/// <summary>
		/// Writes the objects of the page edited in the list; the drive answers with the value it
		/// now holds: the same gives flag 2, another flag -1.
		/// </summary>
		public void UpdateChangesInThePage(string page_name)
		{
			SV_Page page = FindPage(page_name);
			if (page == null)
				return;
			for (int n = page.start_object_num; n <= page.end_object_num; n++)
			{
				SV_Object obj = (SV_Object)sv_objects[(ushort)n];
				if (obj == null || obj.status != SV_ObjectStatus.EDIT_BY_GUI)
					continue;
				string value = obj.ToTransmitString();
				Send(CommandType.UPDATE_OBJECT, ObjectNumberText(n) + "," + value, delegate(string response)
				{
					string device_value = MsgGetBody(response).Split(',')[1];
					obj.status = SV_ObjectStatus.IDLE;
					obj.SetValue(device_value);
					int flag = (string.Compare(device_value, value, true) == 0) ? 2 : -1;
					AddResponse(new ResponseUpdateFlag(CommandType.UPDATE_OBJECT, flag, obj.object_num));
					return ResponseHandlerStatus.VALID;
				});
			}
		}

		public void RequestSaveChanges()
		{
			waiting_for_save = true;
			if (!SendCommand(CommandType.SAVE_CHANGES, null, new ResponseHandler_Ptr(SaveChangesResponse), new TooManyFailureHandler_Ptr(LinkFailure), SAVE_TIME_OUT, SAVE_RETRIES))
				LinkFailure(null);
		}

		ResponseHandlerStatus SaveChangesResponse(string response)
		{
			if (waiting_for_save)
				AddResponse(new ResponseUpdateFlag(CommandType.SAVE_CHANGES));
			waiting_for_save = false;
			return ResponseHandlerStatus.VALID;
		}

		public void CancelSaveChanges()
		{
			waiting_for_save = false;
		}

		/// <summary>
		/// The drive echoes the 84 characters: index 0 when they come back, 2 when unanswered.
		/// </summary>
		public void RequestSerialTest()
		{
			string pattern = "";
			for (int i = 0; i < SERIAL_TEST_LENGTH; i++)
				pattern += (char)('0' + i % 75);
			if (!SendCommand(CommandType.SERIAL_TEST, pattern,
				delegate(string response)
				{
					AddResponse(new ResponseUpdateFlag(CommandType.SERIAL_TEST, 0));
					return ResponseHandlerStatus.VALID;
				},
				delegate(string request)
				{
					AddResponse(new ResponseUpdateFlag(CommandType.SERIAL_TEST, 2));
				}))
				LinkFailure(null);
		}
		#endregion

		#region Configuration file
		const string FILE_FILTER = "Configuration Files (*.xml)|*.xml|All Files|*.*";

		public void SaveToFile()
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = FILE_FILTER;
			sfd.FileName = "configuration.xml";
			if (sfd.ShowDialog() == DialogResult.OK)
				SaveToFile(sfd.FileName);
		}

		/// <summary>
		/// The pages with their objects as the drive holds them (SV_Object.ObjectXMLWriter).
		/// Online, the objects not held yet are read first (SEND_OBJECT) and the file is written
		/// once the last one has come in.
		/// </summary>
		public void SaveToFile(string filename)
		{
			ArrayList missing = new ArrayList();
			if (!work_offline)
			{
				foreach (SV_Page page in sv_pages)
				{
					for (int n = page.start_object_num; n <= page.end_object_num; n++)
					{
						if (!sv_objects.ContainsKey((ushort)n))
							missing.Add(n);
					}
				}
			}
			int remaining = missing.Count;
			if (remaining == 0)
				WriteConfiguration(filename);
			foreach (int n in missing)
			{
				Send(CommandType.SEND_OBJECT, ObjectNumberText(n), delegate(string response)
				{
					AddNewObject(response);
					if (--remaining == 0)
						WriteConfiguration(filename);
					return ResponseHandlerStatus.VALID;
				});
			}
		}

		void WriteConfiguration(string filename)
		{
			XmlTextWriter xtw = new XmlTextWriter(filename, System.Text.Encoding.ASCII);
			xtw.Formatting = Formatting.Indented;
			xtw.WriteStartDocument();
			xtw.WriteStartElement("DSPTool-Configuration");
			xtw.WriteAttributeString("Version", "1.00");
			foreach (SV_Page page in Sorted_SV_Pages())
			{
				xtw.WriteStartElement("Page");
				xtw.WriteAttributeString("Start", ObjectNumberText(page.start_object_num));
				xtw.WriteAttributeString("End", ObjectNumberText(page.end_object_num));
				xtw.WriteAttributeString("Name", page.page_name);
				for (int n = page.start_object_num; n <= page.end_object_num; n++)
				{
					SV_Object obj = (SV_Object)sv_objects[(ushort)n];
					if (obj != null)
						obj.ObjectXMLWriter(ref xtw);
				}
				xtw.WriteEndElement();
			}
			xtw.WriteEndElement();
			xtw.WriteEndDocument();
			xtw.Close();
		}

		public void LoadFromFile()
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = FILE_FILTER;
			if (ofd.ShowDialog() == DialogResult.OK)
				LoadFromFile(ofd.FileName);
		}

		/// <summary>
		/// Offline the file becomes the pages and objects; online the file's values of known
		/// objects become edits, written by Update Changes.
		/// </summary>
		public void LoadFromFile(string filename)
		{
			ArrayList pages = new ArrayList();
			ArrayList objects = new ArrayList();
			XmlTextReader xtr = new XmlTextReader(filename);
			xtr.DtdProcessing = DtdProcessing.Ignore;
			xtr.XmlResolver = null;
			while (xtr.Read())
			{
				if (xtr.NodeType != XmlNodeType.Element)
					continue;
				if (xtr.Name == "Page")
				{
					pages.Add(new SV_Page(xtr.GetAttribute("Start") + "," + xtr.GetAttribute("End") + "," + xtr.GetAttribute("Name")));
				}
				else if (xtr.Name == "Object")
				{
					objects.Add(new SV_Object(Convert.ToUInt16(xtr.GetAttribute("ObjectNumber")), xtr.GetAttribute("ObjectType"),
						xtr.GetAttribute("ObjectName"), xtr.GetAttribute("ObjectValue"), Convert.ToBoolean(xtr.GetAttribute("ReadOnly"))));
				}
			}
			xtr.Close();

			if (work_offline)
			{
				sv_pages = pages;
				sv_objects.Clear();
				foreach (SV_Object obj in objects)
					sv_objects[obj.object_num] = obj;
				AddResponse(new ResponseUpdateFlag(CommandType.SEND_INDEX));
				return;
			}
			foreach (SV_Object file_obj in objects)
			{
				SV_Object obj = (SV_Object)sv_objects[file_obj.object_num];
				if (obj == null || obj.object_type != file_obj.object_type)
					continue;
				obj.object_value = file_obj.object_value;
				obj.status = SV_ObjectStatus.EDIT_BY_GUI;
				AddResponse(new ResponseUpdateFlag(CommandType.UPDATE_OBJECT, obj.object_num));
			}
		}
		#endregion

		#region Error log and EEPROM
		static void OnViewThread(Control view, MethodInvoker action)
		{
			if (view.InvokeRequired)
				view.BeginInvoke(action);
			else
				action();
		}

		/// <summary>
		/// Downloads the slots that the view asks for, one after the other, until it gives a
		/// negative index or wants no more.
		/// </summary>
		public void GetAllErrorLogs(ErrorLogView view)
		{
			view.Downloading = true;
			RequestNextErrorLog(view);
		}

		void RequestNextErrorLog(ErrorLogView view)
		{
			int index = view.RequestDownloadIndex();
			if (index < 0)
			{
				view.Downloading = false;
				return;
			}
			if (!SendCommand(CommandType.DOWNLOAD_ERROR_LOG, ObjectNumberText(index),
				delegate(string response)
				{
					OnViewThread(view, delegate
					{
						if (view.AddErrorLog(MsgGetBody(response)))
							RequestNextErrorLog(view);
						else
							view.Downloading = false;
					});
					return ResponseHandlerStatus.VALID;
				},
				delegate(string request)
				{
					OnViewThread(view, delegate { view.Downloading = false; });
					LinkFailure(request);
				}))
			{
				view.Downloading = false;
				LinkFailure(null);
			}
		}

		/// <summary>
		/// Erases the drive's EEPROM from start to end (0x3000.. error log, 0..0x2010 parameters).
		/// </summary>
		public void RequestEraseEeprom(int start, int end)
		{
			if (!SendCommand(CommandType.ERASE_EEPROM, ObjectNumberText(start) + "," + ObjectNumberText(end),
				delegate(string response)
				{
					AddResponse(new ResponseUpdateFlag(CommandType.ERASE_EEPROM));
					return ResponseHandlerStatus.VALID;
				},
				new TooManyFailureHandler_Ptr(EraseFailure), SAVE_TIME_OUT, SAVE_RETRIES))
				EraseFailure(null);
		}

		/// <summary>
		/// The view that started the erase gets its buttons back (FormatComplete never comes).
		/// </summary>
		void EraseFailure(string request)
		{
			ErrorLogView view = error_log_view;
			OnViewThread(view, delegate { view.Downloading = false; });
			LinkFailure(request);
		}
		#endregion
	}
}
