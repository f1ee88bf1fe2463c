/*
 * Edits a table of error-code definitions and stores it as XML in ErrorDefs.xml, resolved against
 * the current directory. The constructor builds the form and calls Reload, which clears the table
 * and feeds each Error element in the file through addError. The Add button and grid edits also
 * change errorDefTable. Every row change rebuilds errorCodes, the uint-keyed map that both
 * duplicate checks and GetErrorDescription depend on. Save writes the whole table back to the
 * file. OK saves first and closes with DialogResult.OK only when that save succeeds.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.IO;

namespace ServoTools
{
	/// <summary>
	/// Summary description for ErrorDefinitions.
	/// </summary>
	public class ErrorDefinitions : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button saveB;
		private System.Windows.Forms.Button reloadB;
		private System.Windows.Forms.Button okB;
        private System.Windows.Forms.Button CancelB;
		private System.Windows.Forms.DataGrid errorDefs;
		private System.Data.DataSet dataSet1;
		private System.Data.DataTable errorDefTable;
		private System.Data.DataColumn dataColumn1;
		private System.Data.DataColumn dataColumn2;
		private System.Data.DataColumn dataColumn3;
		private System.Data.DataColumn dataColumn4;
		private System.Data.DataColumn dataColumn7;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Button data2;
		private System.Windows.Forms.Button data1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox Description;
		private System.Windows.Forms.ComboBox dataView;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox dataType;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox errorCode;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button add;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// This is a relative path, so each load and save uses whatever the process's current
        /// directory is at that moment.
        /// </summary>
        private string filename = "ErrorDefs.xml";
        private uint index = 0;
        /// <summary>
        /// saveB_Click sets this flag and okB_Click reads it.
        /// </summary>
        private bool saved = false;

  		public ErrorDefinitions()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // Field initializers, errorCodes among them, run before this body, so Reload can clear
            // the map here. Duplicate codes in the file raise their prompts before the form is
            // shown.
            Reload();
		}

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

		/// <summary>
		/// RowChanged and RowDeleted both go to one handler that rebuilds errorCodes. The index and
		/// Error Code columns are typed uint, while the other three columns keep the default string
		/// type.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.panel1 = new System.Windows.Forms.Panel();
            this.CancelB = new System.Windows.Forms.Button();
            this.okB = new System.Windows.Forms.Button();
            this.reloadB = new System.Windows.Forms.Button();
            this.saveB = new System.Windows.Forms.Button();
            this.errorDefs = new System.Windows.Forms.DataGrid();
            this.errorDefTable = new System.Data.DataTable();
            this.dataColumn1 = new System.Data.DataColumn();
            this.dataColumn2 = new System.Data.DataColumn();
            this.dataColumn3 = new System.Data.DataColumn();
            this.dataColumn7 = new System.Data.DataColumn();
            this.dataColumn4 = new System.Data.DataColumn();
            this.dataSet1 = new System.Data.DataSet();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.data2 = new System.Windows.Forms.Button();
            this.data1 = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.add = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.Description = new System.Windows.Forms.TextBox();
            this.dataView = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.dataType = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.errorCode = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorDefs)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorDefTable)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataSet1)).BeginInit();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.CancelB);
            this.panel1.Controls.Add(this.okB);
            this.panel1.Controls.Add(this.reloadB);
            this.panel1.Controls.Add(this.saveB);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 356);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(806, 46);
            this.panel1.TabIndex = 0;
            // 
            // CancelB
            // 
            this.CancelB.Location = new System.Drawing.Point(576, 9);
            this.CancelB.Name = "CancelB";
            this.CancelB.Size = new System.Drawing.Size(90, 27);
            this.CancelB.TabIndex = 3;
            this.CancelB.Text = "&Cancel";
            this.CancelB.Click += new System.EventHandler(this.CancelB_Click);
            // 
            // okB
            // 
            this.okB.Location = new System.Drawing.Point(461, 9);
            this.okB.Name = "okB";
            this.okB.Size = new System.Drawing.Size(90, 27);
            this.okB.TabIndex = 2;
            this.okB.Text = "&OK";
            this.okB.Click += new System.EventHandler(this.okB_Click);
            // 
            // reloadB
            // 
            this.reloadB.Location = new System.Drawing.Point(192, 9);
            this.reloadB.Name = "reloadB";
            this.reloadB.Size = new System.Drawing.Size(90, 27);
            this.reloadB.TabIndex = 1;
            this.reloadB.Text = "&Reload";
            this.reloadB.Click += new System.EventHandler(this.reloadB_Click);
            // 
            // saveB
            // 
            this.saveB.Location = new System.Drawing.Point(77, 9);
            this.saveB.Name = "saveB";
            this.saveB.Size = new System.Drawing.Size(90, 27);
            this.saveB.TabIndex = 0;
            this.saveB.Text = "&Save";
            this.saveB.Click += new System.EventHandler(this.saveB_Click);
            // 
            // errorDefs
            // 
            this.errorDefs.DataMember = "";
            this.errorDefs.DataSource = this.errorDefTable;
            this.errorDefs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.errorDefs.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.errorDefs.Location = new System.Drawing.Point(0, 157);
            this.errorDefs.Name = "errorDefs";
            this.errorDefs.Size = new System.Drawing.Size(806, 199);
            this.errorDefs.TabIndex = 1;
            // 
            // errorDefTable
            // 
            this.errorDefTable.Columns.AddRange(new System.Data.DataColumn[] {
            this.dataColumn1,
            this.dataColumn2,
            this.dataColumn3,
            this.dataColumn7,
            this.dataColumn4});
            this.errorDefTable.TableName = "errorDefTable";
            this.errorDefTable.RowChanged += new System.Data.DataRowChangeEventHandler(this.errorDefTable_RowChanged);
            this.errorDefTable.RowDeleted += new System.Data.DataRowChangeEventHandler(this.errorDefTable_RowChanged);
            // 
            // dataColumn1
            // 
            this.dataColumn1.Caption = "index";
            this.dataColumn1.ColumnName = "index";
            this.dataColumn1.DataType = typeof(uint);
            // 
            // dataColumn2
            // 
            this.dataColumn2.Caption = "Error Code";
            this.dataColumn2.ColumnName = "Error Code";
            this.dataColumn2.DataType = typeof(uint);
            // 
            // dataColumn3
            // 
            this.dataColumn3.Caption = "Data Type";
            this.dataColumn3.ColumnName = "Data Type";
            // 
            // dataColumn7
            // 
            this.dataColumn7.Caption = "Data View";
            this.dataColumn7.ColumnName = "Data View";
            // 
            // dataColumn4
            // 
            this.dataColumn4.Caption = "Description";
            this.dataColumn4.ColumnName = "Description";
            // 
            // dataSet1
            // 
            this.dataSet1.DataSetName = "NewDataSet";
            this.dataSet1.Locale = new System.Globalization.CultureInfo("en-US");
            this.dataSet1.Tables.AddRange(new System.Data.DataTable[] {
            this.errorDefTable});
            // 
            // data2
            // 
            this.data2.Location = new System.Drawing.Point(470, 65);
            this.data2.Name = "data2";
            this.data2.Size = new System.Drawing.Size(96, 27);
            this.data2.TabIndex = 10;
            this.data2.Text = "Insert Data2";
            this.toolTip1.SetToolTip(this.data2, "Adds data2 to desription");
            this.data2.Click += new System.EventHandler(this.data2_Click);
            // 
            // data1
            // 
            this.data1.Location = new System.Drawing.Point(365, 65);
            this.data1.Name = "data1";
            this.data1.Size = new System.Drawing.Size(96, 27);
            this.data1.TabIndex = 9;
            this.data1.Text = "Insert Data1";
            this.toolTip1.SetToolTip(this.data1, "Adds data1 to desription");
            this.data1.Click += new System.EventHandler(this.data1_Click);
            // 
            // panel2
            // 
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Controls.Add(this.add);
            this.panel2.Controls.Add(this.data2);
            this.panel2.Controls.Add(this.data1);
            this.panel2.Controls.Add(this.label4);
            this.panel2.Controls.Add(this.Description);
            this.panel2.Controls.Add(this.dataView);
            this.panel2.Controls.Add(this.label3);
            this.panel2.Controls.Add(this.dataType);
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.errorCode);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(806, 157);
            this.panel2.TabIndex = 5;
            this.panel2.Paint += new System.Windows.Forms.PaintEventHandler(this.panel2_Paint);
            // 
            // add
            // 
            this.add.Location = new System.Drawing.Point(182, 111);
            this.add.Name = "add";
            this.add.Size = new System.Drawing.Size(394, 27);
            this.add.TabIndex = 11;
            this.add.Text = "&Add the Error Code";
            this.add.Click += new System.EventHandler(this.add_Click);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(307, 18);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(115, 19);
            this.label4.TabIndex = 8;
            this.label4.Text = "description:";
            // 
            // Description
            // 
            this.Description.Location = new System.Drawing.Point(326, 37);
            this.Description.Name = "Description";
            this.Description.Size = new System.Drawing.Size(384, 22);
            this.Description.TabIndex = 7;
            this.Description.Text = "";
            // 
            // dataView
            // 
            this.dataView.Items.AddRange(new object[] {
            "FLOAT",
            "HEX",
            "DEC"});
            this.dataView.Location = new System.Drawing.Point(86, 74);
            this.dataView.Name = "dataView";
            this.dataView.Size = new System.Drawing.Size(146, 24);
            this.dataView.TabIndex = 6;
            this.dataView.Text = "HEX";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(10, 74);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(76, 26);
            this.label3.TabIndex = 5;
            this.label3.Text = "data view:";
            // 
            // dataType
            // 
            this.dataType.Items.AddRange(new object[] {
            "S32",
            "U32",
            "Q1",
            "Q2",
            "Q3",
            "Q4",
            "Q5",
            "Q6",
            "Q7",
            "Q8",
            "Q9",
            "Q10",
            "Q11",
            "Q12",
            "Q13",
            "Q14",
            "Q15",
            "Q16",
            "Q17",
            "Q18",
            "Q19",
            "Q20",
            "Q21",
            "Q22",
            "Q23",
            "Q24",
            "Q25",
            "Q26",
            "Q27",
            "Q28",
            "Q29",
            "Q30",
            "",
            "",
            "",
            ""});
            this.dataType.Location = new System.Drawing.Point(86, 46);
            this.dataType.Name = "dataType";
            this.dataType.Size = new System.Drawing.Size(146, 24);
            this.dataType.TabIndex = 4;
            this.dataType.Text = "U32";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(10, 46);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(76, 27);
            this.label2.TabIndex = 3;
            this.label2.Text = "data type:";
            // 
            // errorCode
            // 
            this.errorCode.Location = new System.Drawing.Point(86, 18);
            this.errorCode.MaxLength = 10;
            this.errorCode.Name = "errorCode";
            this.errorCode.Size = new System.Drawing.Size(96, 22);
            this.errorCode.TabIndex = 0;
            this.errorCode.Text = "0";
            this.errorCode.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.errorCode_KeyPress);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(10, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(76, 27);
            this.label1.TabIndex = 1;
            this.label1.Text = "error code:";
            // 
            // ErrorDefinitions
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.ClientSize = new System.Drawing.Size(806, 402);
            this.Controls.Add(this.errorDefs);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Name = "ErrorDefinitions";
            this.Text = "ErrorDefinitions";
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorDefs)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorDefTable)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataSet1)).EndInit();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

		}

        private void data1_Click(object sender, System.EventArgs e)
        {
            // Inserts at the caret, replacing any selection. The token must match the one
            // GetErrorDescription substitutes.
            Description.SelectedText = "[__data_1__]"; 
        }

        /// <summary>
        /// The token must match the [__data_2__] that GetErrorDescription replaces.
        /// </summary>
        private void data2_Click(object sender, System.EventArgs e)
        {
            Description.SelectedText = "[__data_2__]";
        }

        /// <summary>
        /// Closes without saving, so changes made since the last save are not written to the file.
        /// </summary>
        private void CancelB_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void okB_Click(object sender, System.EventArgs e)
        {
            // Saved first: a save that fails is reported and keeps the dialog open, so callers
            // see OK only for saved definitions.
            saveB_Click(sender, e);
            if (!saved) return;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void saveB_Click(object sender, System.EventArgs e)
        {
            XmlTextWriter tw = null;
            // It is reset before writing, so a failed attempt leaves it false for okB_Click.
            saved = false;
            try
            {
                // Overwrites the whole file on every save.
                tw = new XmlTextWriter(filename, System.Text.Encoding.ASCII);

                tw.WriteStartDocument();
                // Reload looks only for Error elements, so it ignores the root name, its Version
                // attribute and the wrapper element.
                tw.WriteStartElement("ServoVistaTools-ErrorDefinition");
                tw.WriteAttributeString("Version", "1.00");
                tw.WriteStartElement("ErrorDefinitions");
                // Line breaks put one Error element per line; Reload skips them as whitespace.
                tw.WriteRaw("\r\n");

                foreach (System.Data.DataRow row in this.errorDefTable.Rows)
                {
                    tw.WriteStartElement("Error");
                    // Written in decimal, matching Convert.ToUInt32 on reload. A cell left empty
                    // in the grid is written as "" (an empty Code reads back as 0).
                    tw.WriteAttributeString("Code", row["Error Code"].ToString());
                    tw.WriteAttributeString("Type", row["Data Type"].ToString());
                    tw.WriteAttributeString("View", row["Data View"].ToString());
                    tw.WriteString(row["Description"].ToString());
                    tw.WriteEndElement();
                    tw.WriteRaw("\r\n");
                }

                tw.WriteEndElement();
                tw.WriteRaw("\r\n");
                tw.WriteEndElement();

                tw.WriteEndDocument();
                saved = true;
            }
            catch (Exception exp)
            {
                MessageBox.Show("The error definitions could not be saved to " + filename + ":\r\n" + exp.Message, "Warning!");
            }

            // The writer is closed after the catch too, which releases the file when writing
            // fails. The file may then hold only part of the table.
            if (tw != null)
                tw.Close();
        }

        /// <summary>
        /// Table contents that have not been saved are discarded and replaced by what the file
        /// holds.
        /// </summary>
        private void reloadB_Click(object sender, System.EventArgs e)
        {
            Reload();
        }

        /// <summary>
        /// Maps each error code (uint) to its row in errorDefTable. It drives both duplicate
        /// detection and GetErrorDescription, so it must stay in step with the table.
        /// </summary>
        private Hashtable errorCodes = new Hashtable();

        /// <summary>
        /// Every row added, edited or deleted, in the grid or by addError, maps the codes anew.
        /// </summary>
        private void errorDefTable_RowChanged(object sender, System.Data.DataRowChangeEventArgs e)
        {
            // The map is rebuilt from scratch on each change. Rows with an empty code are left
            // out, and if two rows share a code the later row wins. Keys are the boxed uint values
            // of the column, the same type addError looks up, so Equals matches.
            errorCodes.Clear();
            foreach (System.Data.DataRow row in this.errorDefTable.Rows)
                if (!row.IsNull("Error Code"))
                    errorCodes[row["Error Code"]] = row;
        }

        private void Reload()
        {
            XmlTextReader tr = null;
            try
            {
                // Cleared together with the table so no key is left pointing at a removed row.
                errorCodes.Clear();
                errorDefTable.Clear();

                // A missing file leaves an empty table, not an error.
                if (!File.Exists(filename)) return;

                tr = new XmlTextReader(filename);
                // With no whitespace nodes, the line breaks that save writes produce nothing for
                // the loop to skip.
                tr.WhitespaceHandling = WhitespaceHandling.None;
                // External DTDs and entities in the file are not fetched.
                tr.DtdProcessing = DtdProcessing.Ignore;
                tr.XmlResolver = null;

                // Error elements are taken wherever they sit in the document, whatever their
                // parent.
                while (tr.Read())
                {
                    if ((tr.NodeType == XmlNodeType.Element))
                    {
                        string name = tr.Name;

                        if (name == "Error")
                        {
                            string code = tr.GetAttribute("Code");
                            string type = tr.GetAttribute("Type");
                            string view = tr.GetAttribute("View");
                            // ReadString returns the element's text content, which is "" for an
                            // empty element.
                            string text = tr.ReadString();
                            // An empty Code attribute is read as error code 0.
                            if (code.Length < 1) code = "0";
                            addError(code, text, type, view);
                        }
                    }
                }
                tr.Close();
            }
            catch (Exception exp)
            {
                // A file that cannot be read is closed and reported; the entries before the fault
                // stay loaded.
                if (tr != null) tr.Close();
                MessageBox.Show("The error definitions could not be loaded from " + filename + ":\r\n" + exp.Message, "Warning!");
            }
        }

        private void add_Click(object sender, System.EventArgs e)
        {
            // The "0" is written back into the box as well as used as the code.
            if (errorCode.Text.Length < 1)
                errorCode.Text = "0";

            addError(errorCode.Text, Description.Text, dataType.Text, dataView.Text);
        }

        /// <summary>
        /// The code is parsed as decimal; non-numeric or out-of-range text is reported and not
        /// added. An existing code prompts the user; Yes overwrites that row in place, No leaves
        /// it untouched. The prompt also appears when Reload meets a code twice in the file.
        /// </summary>
        private void addError(string code, string description, string dataType, string dataView)
        {
            try
            {
                uint iCode = Convert.ToUInt32(code);

                System.Data.DataRow row = null;
                // The key is the parsed number, so "007" and "7" count as the same code and
                // trigger the prompt.
                if (errorCodes.ContainsKey(iCode))
                {
                    DialogResult r = MessageBox.Show("This error code already exist, replace the code?", "Warning!", MessageBoxButtons.YesNo);
                    // The replaced row keeps its place in the grid but gets a new index and new
                    // values.
                    if (r == DialogResult.Yes)
                        row = (System.Data.DataRow)errorCodes[iCode];
                    else
                        return;
                }
                else
                {
                    row = this.errorDefTable.NewRow();
                    errorCodes.Add(iCode, row);
                    // Adding the row fires RowChanged, which rebuilds the map while this row's
                    // code is still null and so drops the entry added just above. The entry
                    // returns once the Error Code cell is set below.
                    this.errorDefTable.Rows.Add(row);
                }

                // Counts every add or replace and is never reset or saved. After a reload,
                // numbering continues from the earlier count.
                index++;
                // Three adds followed by replacing the first code give that row index 4.
                row["index"] = index;
                row["Error Code"] = iCode;
                row["Description"] = description;
                row["Data Type"] = dataType;
                row["Data View"] = dataView;
            }
            catch (Exception exp) { MessageBox.Show("Error code " + code + " can not be added:\r\n" + exp.Message, "Warning!"); }
        }

        private void errorCode_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Only digits are typed in, and Backspace erases them. MaxLength 10 matches the digit
            // count of uint.MaxValue (4294967295).
            if (!Char.IsDigit(e.KeyChar) && e.KeyChar != '\b') e.Handled = true;
        }

        /// <summary>
        /// Returns "" for an unknown code. Otherwise both raw values are converted using the row's
        /// Data Type, formatted by its Data View, and substituted for every [__data_1__] and
        /// [__data_2__] token.
        /// </summary>
        public string GetErrorDescription(uint error_code, string data1, string data2)
        {
            try
            {
                // The lookup is by boxed uint and matches the keys stored from the uint column.
                if (!errorCodes.ContainsKey(error_code))
                    return "";

                System.Data.DataRow row = (System.Data.DataRow)errorCodes[error_code];

                // Cells left empty in the grid read as "".
                string type = row["Data Type"].ToString();
                string view = row["Data View"].ToString();

                // Both raw values go through the same conversion, driven by the row's type text.
                object ddata1 = ObjectUserControl.SV_Object.QuickConvertToObject(type
                    , data1, 16);
                object ddata2 = ObjectUserControl.SV_Object.QuickConvertToObject(type
                    , data2, 16);

                string sdata1 = ObjectUserControl.SV_Object.ToTextString(type, view, ddata1);
                string sdata2 = ObjectUserControl.SV_Object.ToTextString(type, view, ddata2);

                string sDescription = row["Description"].ToString();
                // Replace substitutes every occurrence, so "[__data_1__] of [__data_1__]" gets
                // sdata1 twice. A description with no tokens comes back unchanged.
                sDescription = sDescription.Replace("[__data_1__]", sdata1);
                sDescription = sDescription.Replace("[__data_2__]", sdata2);

                return sDescription;
            }
            catch (Exception e) { throw e; }
        }

        private void panel2_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {

        }
	}
}
