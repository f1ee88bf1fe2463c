/*
 * Shows a device error log in a grid and handles its slot-by-slot download, EEPROM erase requests
 * and XML export. RedownloadAll clears the table and caches and hands the control to sv_dpm. The
 * Downloading setter resets the scan, RequestDownloadIndex picks each slot to request, and
 * AddErrorLog parses each reply. These three share download_index, cur_download_index, reverse and
 * max_detected_index. LogCache and mapped_log let an unchanged slot keep its row while a changed
 * slot gets a new one. Erases also go through sv_dpm, which calls FormatComplete to restore the
 * buttons and reload.
 */
using System;
using System.Text;
using System.Data;
using System.Windows.Forms;
using Communication;
using System.Xml;
using ObjectUserControl;

namespace ServoTools
{
public class ErrorLogView : System.Windows.Forms.UserControl
{
	/// <summary>
	/// Number of log slots. LogCache holds one entry per slot, and valid indexes run from 0 to
	/// 1279.
	/// </summary>
	const int log_size = 1280;
	/// <summary>
	/// A slot whose 32 characters match this value counts as empty.
	/// </summary>
	const string empty_log = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF";
	private System.Windows.Forms.DataGrid dataGrid1;
	private System.Data.DataSet dataSet1;
	private System.Data.DataTable ErrorLogTable;
	private System.Data.DataColumn dataColumn1;
	private System.Data.DataColumn dataColumn2;
	private System.Data.DataColumn dataColumn3;
	private System.Data.DataColumn dataColumn4;
	private System.Data.DataColumn dataColumn5;
	private System.Windows.Forms.Panel panel1;
	private System.ComponentModel.Container components = null;
	private System.Data.DataColumn dataColumn6;
	private System.Windows.Forms.Button downloadButton;
	private System.Windows.Forms.Button defineErrors;
	private System.Windows.Forms.Panel panel2;
	private System.Windows.Forms.Button formatB;
	private System.Windows.Forms.DataGridTableStyle dataGridTableStyle1;
	private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn1;
	private System.Windows.Forms.Button SaveB;
	private System.Windows.Forms.ContextMenu formatMenu;
	private System.Windows.Forms.MenuItem eraseAllB;
	private System.Windows.Forms.MenuItem eraseLogOnlyB;
	private System.Windows.Forms.MenuItem eraseConstantOnlyB;
	private System.Data.DataView dataView1;
	private System.Windows.Forms.ContextMenu downloadmenu;
    private ToolTip toolTip1;
    private Panel panel3;
	/// <summary>
	/// While this is null, downloads and erases do nothing beyond clearing or hiding controls.
	/// </summary>
	public DeviceParamManager sv_dpm = null;
	int download_index = 0;
	double download_counter = 0;
	int cur_download_index = 0;
	ErrorDefinitions df = new ErrorDefinitions();
	/// <summary>
	/// When true, a download resumes at max_detected_index and the first empty slot ends it.
	/// </summary>
	bool new_only = false;
	/// <summary>
	/// Maps a slot index to the DataRow currently shown for it, so a re-read slot replaces its row
	/// instead of adding a second one.
	/// </summary>
	System.Collections.Hashtable mapped_log = new System.Collections.Hashtable();
	/// <summary>
	/// Scan state. 0 is the forward pass, -1 the backward pass from slot 1279, and anything below
	/// -1 means the scan is over.
	/// </summary>
	int reverse = 0;
	string[] LogCache = new string[log_size];
	/// <summary>
	/// The slot where the forward pass met its first empty slot. The backward pass stops when it
	/// comes back to it.
	/// </summary>
	int max_detected_index = 0;
	#region Display Events
	public ErrorLogView()
	{
		// This call is required by the Windows.Forms Designer.
		InitializeComponent();
		// Marking every slot as empty means the first download treats each used slot as changed.
		ResetLogCache();
	}

	#region Component Designer generated code
	
	
	/// <summary> 
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		if( disposing )
		{
			if (components != null) 
			{
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}
	private void InitializeComponent()
	{
	    this.components = new System.ComponentModel.Container();
	    this.dataGrid1 = new System.Windows.Forms.DataGrid();
	    this.ErrorLogTable = new System.Data.DataTable();
	    this.dataColumn6 = new System.Data.DataColumn();
	    this.dataColumn1 = new System.Data.DataColumn();
	    this.dataColumn2 = new System.Data.DataColumn();
	    this.dataColumn3 = new System.Data.DataColumn();
	    this.dataColumn4 = new System.Data.DataColumn();
	    this.dataColumn5 = new System.Data.DataColumn();
	    this.dataGridTableStyle1 = new System.Windows.Forms.DataGridTableStyle();
	    this.dataGridTextBoxColumn1 = new System.Windows.Forms.DataGridTextBoxColumn();
	    this.downloadButton = new System.Windows.Forms.Button();
	    this.downloadmenu = new System.Windows.Forms.ContextMenu();
	    this.dataSet1 = new System.Data.DataSet();
	    this.panel1 = new System.Windows.Forms.Panel();
	    this.panel2 = new System.Windows.Forms.Panel();
	    this.SaveB = new System.Windows.Forms.Button();
	    this.formatB = new System.Windows.Forms.Button();
	    this.formatMenu = new System.Windows.Forms.ContextMenu();
	    this.eraseLogOnlyB = new System.Windows.Forms.MenuItem();
	    this.eraseConstantOnlyB = new System.Windows.Forms.MenuItem();
	    this.eraseAllB = new System.Windows.Forms.MenuItem();
	    this.defineErrors = new System.Windows.Forms.Button();
	    this.panel3 = new System.Windows.Forms.Panel();
	    this.dataView1 = new System.Data.DataView();
	    this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
	    ((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
	    ((System.ComponentModel.ISupportInitialize)(this.ErrorLogTable)).BeginInit();
	    ((System.ComponentModel.ISupportInitialize)(this.dataSet1)).BeginInit();
	    this.panel1.SuspendLayout();
	    this.panel2.SuspendLayout();
	    ((System.ComponentModel.ISupportInitialize)(this.dataView1)).BeginInit();
	    this.SuspendLayout();
	    // 
	    // dataGrid1
	    // 
	    this.dataGrid1.AccessibleName = "DataGrid";
	    this.dataGrid1.AccessibleRole = System.Windows.Forms.AccessibleRole.Table;
	    this.dataGrid1.CaptionBackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(128)), ((System.Byte)(0)));
	    this.dataGrid1.DataMember = "";
	    this.dataGrid1.DataSource = this.ErrorLogTable;
	    this.dataGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
	    this.dataGrid1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
	    this.dataGrid1.LinkColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(128)), ((System.Byte)(0)));
	    this.dataGrid1.Location = new System.Drawing.Point(0, 0);
	    this.dataGrid1.Name = "dataGrid1";
	    this.dataGrid1.PreferredColumnWidth = 150;
	    this.dataGrid1.RowHeaderWidth = 20;
	    this.dataGrid1.Size = new System.Drawing.Size(928, 448);
	    this.dataGrid1.TabIndex = 0;
	    this.dataGrid1.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
	                                                                                          this.dataGridTableStyle1});
	    this.dataGrid1.Navigate += new System.Windows.Forms.NavigateEventHandler(this.dataGrid1_Navigate);
	    // 
	    // ErrorLogTable
	    // 
	    this.ErrorLogTable.Columns.AddRange(new System.Data.DataColumn[] {
	                                                                          this.dataColumn6,
	                                                                          this.dataColumn1,
	                                                                          this.dataColumn2,
	                                                                          this.dataColumn3,
	                                                                          this.dataColumn4,
	                                                                          this.dataColumn5});
	    this.ErrorLogTable.TableName = "ErrorLogTable";
	    // 
	    // dataColumn6
	    // 
	    this.dataColumn6.ColumnName = "Index";
	    this.dataColumn6.DataType = typeof(System.UInt16);
	    // 
	    // dataColumn1
	    // 
	    this.dataColumn1.Caption = "Error Num";
	    this.dataColumn1.ColumnName = "Error Num";
	    this.dataColumn1.DataType = typeof(System.UInt32);
	    // 
	    // dataColumn2
	    // 
	    this.dataColumn2.Caption = "Error Code";
	    this.dataColumn2.ColumnName = "Error Code";
	    // 
	    // dataColumn3
	    // 
	    this.dataColumn3.Caption = "Data1";
	    this.dataColumn3.ColumnName = "Data1";
	    // 
	    // dataColumn4
	    // 
	    this.dataColumn4.Caption = "Data2";
	    this.dataColumn4.ColumnName = "Data2";
	    // 
	    // dataColumn5
	    // 
	    this.dataColumn5.Caption = "Description";
	    this.dataColumn5.ColumnName = "Description";
	    // 
	    // dataGridTableStyle1
	    // 
	    this.dataGridTableStyle1.DataGrid = this.dataGrid1;
	    this.dataGridTableStyle1.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
	                                                                                                           this.dataGridTextBoxColumn1});
	    this.dataGridTableStyle1.GridLineStyle = System.Windows.Forms.DataGridLineStyle.None;
	    this.dataGridTableStyle1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
	    this.dataGridTableStyle1.MappingName = "viewTable";
	    this.dataGridTableStyle1.PreferredColumnWidth = 100;
	    // 
	    // dataGridTextBoxColumn1
	    // 
	    this.dataGridTextBoxColumn1.Format = "";
	    this.dataGridTextBoxColumn1.FormatInfo = null;
	    this.dataGridTextBoxColumn1.MappingName = "Description";
	    this.dataGridTextBoxColumn1.NullText = "-";
	    this.dataGridTextBoxColumn1.Width = 175;
	    // 
	    // downloadButton
	    // 
	    this.downloadButton.ContextMenu = this.downloadmenu;
	    this.downloadButton.Location = new System.Drawing.Point(16, 8);
	    this.downloadButton.Name = "downloadButton";
	    this.downloadButton.Size = new System.Drawing.Size(96, 24);
	    this.downloadButton.TabIndex = 2;
	    this.downloadButton.Text = "Download Log";
	    this.downloadButton.Click += new System.EventHandler(this.downloadButton_Click);
	    // 
	    // dataSet1
	    // 
	    this.dataSet1.DataSetName = "NewDataSet";
	    this.dataSet1.Locale = new System.Globalization.CultureInfo("en-US");
	    this.dataSet1.Tables.AddRange(new System.Data.DataTable[] {
	                                                                  this.ErrorLogTable});
	    // 
	    // panel1
	    // 
	    this.panel1.Controls.Add(this.panel2);
	    this.panel1.Controls.Add(this.panel3);
	    this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
	    this.panel1.Location = new System.Drawing.Point(0, 448);
	    this.panel1.Name = "panel1";
	    this.panel1.Size = new System.Drawing.Size(928, 48);
	    this.panel1.TabIndex = 3;
	    // 
	    // panel2
	    // 
	    this.panel2.Controls.Add(this.SaveB);
	    this.panel2.Controls.Add(this.formatB);
	    this.panel2.Controls.Add(this.downloadButton);
	    this.panel2.Controls.Add(this.defineErrors);
	    this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
	    this.panel2.Location = new System.Drawing.Point(0, 8);
	    this.panel2.Name = "panel2";
	    this.panel2.Size = new System.Drawing.Size(928, 32);
	    this.panel2.TabIndex = 5;
	    // 
	    // SaveB
	    // 
	    this.SaveB.Location = new System.Drawing.Point(160, 8);
	    this.SaveB.Name = "SaveB";
	    this.SaveB.Size = new System.Drawing.Size(88, 23);
	    this.SaveB.TabIndex = 6;
	    this.SaveB.Text = "Save Log";
	    this.SaveB.Click += new System.EventHandler(this.SaveB_Click);
	    // 
	    // formatB
	    // 
	    this.formatB.ContextMenu = this.formatMenu;
	    this.formatB.Location = new System.Drawing.Point(288, 8);
	    this.formatB.Name = "formatB";
	    this.formatB.Size = new System.Drawing.Size(128, 23);
	    this.formatB.TabIndex = 5;
	    this.formatB.Text = "EEPROM Format";
	    this.formatB.Click += new System.EventHandler(this.formatB_Click);
	    // 
	    // formatMenu
	    // 
	    this.formatMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
	                                                                                this.eraseLogOnlyB,
	                                                                                this.eraseConstantOnlyB,
	                                                                                this.eraseAllB});
	    // 
	    // eraseLogOnlyB
	    // 
	    this.eraseLogOnlyB.Index = 0;
	    this.eraseLogOnlyB.Text = "&Error Log Only";
	    this.eraseLogOnlyB.Click += new System.EventHandler(this.eraseLogOnlyB_Click);
	    // 
	    // eraseConstantOnlyB
	    // 
	    this.eraseConstantOnlyB.Index = 1;
	    this.eraseConstantOnlyB.Text = "&Parameters Only";
	    this.eraseConstantOnlyB.Click += new System.EventHandler(this.eraseConstantOnlyB_Click);
	    // 
	    // eraseAllB
	    // 
	    this.eraseAllB.Index = 2;
	    this.eraseAllB.Text = "&Complete Format";
	    this.eraseAllB.Click += new System.EventHandler(this.eraseAllB_Click);
	    // 
	    // defineErrors
	    // 
	    this.defineErrors.Location = new System.Drawing.Point(440, 8);
	    this.defineErrors.Name = "defineErrors";
	    this.defineErrors.Size = new System.Drawing.Size(200, 23);
	    this.defineErrors.TabIndex = 4;
	    this.defineErrors.Text = "&Define Error Descriptions";
	    this.defineErrors.Visible = false;
	    this.defineErrors.Click += new System.EventHandler(this.defineErrors_Click);
	    // 
	    // panel3
	    // 
	    this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
	    this.panel3.Location = new System.Drawing.Point(0, 0);
	    this.panel3.Name = "panel3";
	    this.panel3.Size = new System.Drawing.Size(928, 8);
	    this.panel3.TabIndex = 6;
	    // 
	    // dataView1
	    // 
	    this.dataView1.Table = this.ErrorLogTable;
	    // 
	    // ErrorLogView
	    // 
	    this.Controls.Add(this.dataGrid1);
	    this.Controls.Add(this.panel1);
	    this.Name = "ErrorLogView";
	    this.Size = new System.Drawing.Size(928, 496);
	    ((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
	    ((System.ComponentModel.ISupportInitialize)(this.ErrorLogTable)).EndInit();
	    ((System.ComponentModel.ISupportInitialize)(this.dataSet1)).EndInit();
	    this.panel1.ResumeLayout(false);
	    this.panel2.ResumeLayout(false);
	    ((System.ComponentModel.ISupportInitialize)(this.dataView1)).EndInit();
	    this.ResumeLayout(false);

	}
    #endregion
	void ResetLogCache()
	{
		for(int i=0; i<log_size; i++)
		{
			LogCache[i] = empty_log;
		}
	}

	private void downloadButton_Click(object sender, System.EventArgs e)
	{	
		RedownloadAll();
	}
	/// <summary>
	/// Returns false when the scan is over, when a new_only scan hits an empty slot, or when
	/// parsing throws. Otherwise it returns true, including for an empty or unchanged slot.
	/// </summary>
	public bool AddErrorLog(string input_str)
	{
		if(reverse < -5)
			return false;
		try
		{
			// isempty also means no row should be added. It is set for unchanged slots as well as
			// empty ones.
			bool isempty = false;
			int error_num = -100;
			// The input is a 4-digit hex slot index, one separator character, then 32 hex
			// characters. For example, "0005 " followed by data gives slot 5.
			int index = System.Convert.ToInt32(input_str.Substring(0,4),16);
			// The slot is taken from the reply itself, so the row lands where the device says,
			// whatever index was last requested.
			if(index != cur_download_index)
				cur_download_index = index;
			string log_val = input_str.Substring(5);
			// Once a second empty slot has been seen, the scan is over and any further replies are
			// ignored.
			if(reverse < -1)
			{
				isempty = true;
				return false;
			}
			// The first empty slot ends the forward pass. From there the scan restarts at slot
			// 1279 and walks backwards, so entries stored past a wrap of the circular log are
			// still read. A second empty slot drives reverse below -1, which stops the scan.
			if(log_val == empty_log)
			{
				isempty = true;
				if(new_only)
				{
					// With new_only, only the slots after the last known end are fetched, so one
					// empty slot ends the scan at once.
					reverse = -4;
					max_detected_index = cur_download_index;
					return false;
				}
				reverse--;
				if(reverse >= -1)
				{
					max_detected_index = cur_download_index;
					// Example: if the forward pass finds slot 40 empty, max_detected_index becomes
					// 40, the next requests are 1279, 1278 and so on, and the request for slot 40
					// returns -10.
					download_index = log_size - 1;
				}
			}
			else
			{
				// Each 8-digit field is byte-swapped before it is parsed. The fields are the error
				// number, the code, data1 and data2, at offsets 0, 8, 16 and 24.
				error_num = (int)System.Convert.ToUInt32(Utilities.Utils.HexSwap(log_val.Substring(0, 8)),16);
			}
			// If the slot's content has not changed since the last download, the existing row is
			// left untouched and true is returned.
			if(LogCache[cur_download_index] != log_val)
			{
				LogCache[cur_download_index] = log_val;
			}
			else
			{
				isempty = true;
				return true;
			}

			// Any row already shown for this slot is replaced. If a slot is now empty, its old row
			// is only removed.
			if(mapped_log.ContainsKey(cur_download_index))
			{
				// Removal comes before the add, so mapped_log.Add below never sees a duplicate
				// key.
				ErrorLogTable.Rows.Remove((DataRow)mapped_log[cur_download_index]);
				mapped_log.Remove(cur_download_index);
			}
			if(!isempty)
			{
				DataRow dr;
				dr = ErrorLogTable.NewRow();
				dr["Index"] = cur_download_index.ToString();
				dr["Error Num"] = error_num;
				uint error_code = System.Convert.ToUInt32(Utilities.Utils.HexSwap(log_val.Substring(8, 8)),16);
				dr["Error Code"] = error_code.ToString();
				string data1 = "0x" + Utilities.Utils.HexSwap(log_val.Substring(16, 8));
				string data2 = "0x" + Utilities.Utils.HexSwap(log_val.Substring(24, 8));
				dr["Data1"] = data1;
				dr["Data2"] = data2;
				dr["description"] = df.GetErrorDescription(error_code, data1, data2);
				ErrorLogTable.Rows.Add(dr);
				mapped_log.Add(cur_download_index, dr);
			}

		}
		catch(Exception ex)
		{
			// Reached, for example, for replies shorter than 37 characters or with non-hex digits.
			DeviceParamManager.log.error(ex.Message);
			return false;
		}
		return true;
		
	}
	public int RequestDownloadIndex()
	{
		// Returns the slot to request. It returns -1 when the index leaves 1..1279, -2 once the
		// scan has ended, and -10 when the backward walk reaches the slot where the forward pass
		// stopped.
		cur_download_index = download_index;
		// Index arithmetic uses the value from before the step. cur_download_index is what gets
		// returned, and download_index is the next slot.
		if(reverse == -1)
			download_index--;
		else
		{
			if(reverse < -1)
				return -2;
			download_index++;
		}
		// This advances by 1/1280 per request, so 1280 requests add up to 1.0.
		download_counter += 1.0 / log_size;
		if(cur_download_index == max_detected_index && reverse == -1)
			return -10;
		// Example: on the forward pass with download_index 1279, cur becomes 1279, download_index
		// becomes 1280, and -1 is returned. Going backwards, cur 1 makes download_index 0, which
		// also returns -1.
		if(download_index >= log_size || download_index <= 0)
			return -1;
		else
			return cur_download_index;
	}
	private void defineErrors_Click(object sender, System.EventArgs e)
	{
		// df is the same instance AddErrorLog uses to build row descriptions.
		df.ShowDialog();
	}
	#endregion

	private void formatB_Click(object sender, System.EventArgs e)
	{
		// A left click opens the erase menu at the button's right edge, the same menu as a right
		// click.
		formatB.ContextMenu.Show(formatB, new System.Drawing.Point(formatB.Width, 0));
	}

	void FormatEeprom(int start, int end)
	{
		if(sv_dpm != null)
		{
			panel2.Visible = false;
			// Showing panel3 also makes Downloading read true for the whole erase.
			panel3.Visible = true;
			// The manager calls FormatComplete when the erase finishes, and that restores the
			// buttons and reloads the log.
			sv_dpm.error_log_view = this;
			sv_dpm.RequestEraseEeprom(start, end);
		}
	}
	public void FormatComplete()
	{
		panel3.Visible = false;
		panel2.Visible = true;
		// The full reload clears every row, so rows for erased slots disappear.
		RedownloadAll();
	}
	public void SaveAllErrorsToFile(ref XmlTextWriter outf)
	{
		// Rows are written in table insertion order, not in the order of dataView1.
		foreach(DataRow dr in ErrorLogTable.Rows)
		{
			outf.WriteStartElement("Error");
			outf.WriteAttributeString("Index", dr["Index"].ToString());
			outf.WriteAttributeString("ErrorNum", dr["Error Num"].ToString());
			outf.WriteAttributeString("ErrorCode", dr["Error Code"].ToString());
			outf.WriteAttributeString("Data1", dr["Data1"].ToString());
			outf.WriteAttributeString("Data2", dr["Data2"].ToString());
			outf.WriteString((string)dr["Description"]);
			outf.WriteEndElement();
			outf.WriteRaw("\r\n");
		}
	}
	private void SaveB_Click(object sender, System.EventArgs e)
	{
		SaveFileDialog sfd = new SaveFileDialog();
		sfd.FileName = "error-log.xml";
		if(sfd.ShowDialog() == DialogResult.OK)
		{
			XmlTextWriter xtw = null;
			try
			{
				// The file is written in ASCII. An error while writing is reported, and the writer
				// is still closed afterwards.
				xtw = new XmlTextWriter(sfd.FileName, System.Text.Encoding.ASCII);
				xtw.WriteStartDocument();
				xtw.WriteStartElement("DSPTool-ErrorLog");
				xtw.WriteAttributeString("Version", "3.00");
				xtw.WriteStartElement("ErrorLog");
				// The timestamp uses the current culture's date format.
				xtw.WriteAttributeString("Time", System.DateTime.Now.ToString());
				xtw.WriteRaw("\r\n");
				SaveAllErrorsToFile(ref xtw);
				xtw.WriteEndElement();
				xtw.WriteEndElement();
				xtw.WriteEndDocument();
			}
			catch(Exception ex)
			{
				MessageBox.Show("The error log could not be saved to " + sfd.FileName + ":\r\n" + ex.Message, "WARNING!");
			}
			if(xtw != null)
				xtw.Close();
		}
	}

	private void eraseLogOnlyB_Click(object sender, System.EventArgs e)
	{
		// These are the address ranges handed to the manager for each erase: the log from 0x3000
		// up, and the parameters from 0 to 0x2010.
		FormatEeprom(0x3000, 0xFFFF);
	}

	private void eraseConstantOnlyB_Click(object sender, System.EventArgs e)
	{
		FormatEeprom(0, 0x2010);
	}

	private void eraseAllB_Click(object sender, System.EventArgs e)
	{
		// Covers both ranges used by the other two erase items.
		FormatEeprom(0, 0xFFFF);
	}

	public void RedownloadAll()
	{
		// Clearing the rows, map and cache together keeps them consistent. After this, every
		// non-empty slot on the device counts as changed.
		ErrorLogTable.Rows.Clear();

		mapped_log.Clear();
		ResetLogCache();
		new_only = false;
	
		if(sv_dpm != null)
		{
			// The control passes itself so the manager can call back into the download methods.
			sv_dpm.GetAllErrorLogs(this);
		}
	}


	private void dataGrid1_Navigate(object sender, System.Windows.Forms.NavigateEventArgs ne)
	{
	
	}

	public bool Downloading
	{
		get
		{
			// Also true during an EEPROM erase, because FormatEeprom shows the same panel.
			return panel3.Visible;
		}
		set
		{
			// Every start or stop resets the scan state. A new-only download resumes from
			// max_detected_index, while a full download starts again from slot 0.
			reverse = 0;
			download_counter = 0;
			cur_download_index = 0;
			panel3.Visible = value;
			panel2.Visible = !value;
			if(value == true)
			{
				if(new_only == true)
					download_index = max_detected_index;
				else
				{
					// Resetting max_detected_index makes a full download find the log's end again.
					download_index = 0;
					max_detected_index = 0;
				}
			}
	
			dataView1.Sort = "Error Num DESC";
		}
	}
}

}
