/*
 * Shows one part of an object's value as an editable row: a label with the part symbol, a text box
 * with the value and a drop-down of view formats. The value is kept in object_value and written
 * into the text box through SV_Object.ToTextString in the selected format. Typed text flows back
 * through valueC_TextChanged, which parses it, stores the result and sets the status. The status
 * picks the text color, and whenever it is set to EDIT_BY_GUI the parent ObjectUC receives the
 * part index and the new value. The _internal_updating flag keeps text written by the control
 * itself from being parsed as user input.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ObjectUserControl
{
    /// <summary>
    /// Object Value Setting user control
    /// </summary>
    public class ObjectValueSettingUC : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox valueC;
        private System.Windows.Forms.Label symbolC;
        private System.ComponentModel.IContainer components;
        string  object_type;
        object  object_value;
        /// <summary>
        /// Index of this part within its object; this is what the parent receives in
        /// ObjectModified.
        /// </summary>
        int     object_part_index;
        int     object_number;

        SV_ObjectStatus  _status = SV_ObjectStatus.IDLE;
        ObjectUC         _parent_obj_controller = null;
        /// <summary>
        /// True while UpdateObjectTextView writes the text box, so valueC_TextChanged skips
        /// parsing; that handler also clears it.
        /// </summary>
        bool             _internal_updating = false;

        private System.Windows.Forms.ComboBox viewFormatC;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.ErrorProvider errorProvider;
       

        public ObjectValueSettingUC( string object_part_symbol, int object_number, int object_part_index, string object_type, object object_value, ObjectUC parent_obj_controller, SV_ObjectStatus init_status)
        {          
            InitializeComponent();

            this.object_number      = object_number;
            this.object_part_index  = object_part_index;
            this.object_type        = object_type;         
            _parent_obj_controller  = parent_obj_controller;
            // The value is stored before the format list is filled, because selecting index 0
            // below fires SelectedIndexChanged, which renders this value into the text box.
            this.object_value       = object_value;
            this.symbolC.Text       = object_part_symbol;

            foreach (string s in SV_ObjectFormat.AvilableFormats(SV_ObjectType.ToTypeEnum(object_type)))
            {
                viewFormatC.Items.Add(s);
            }
            if(viewFormatC.Items.Count>0)
                viewFormatC.SelectedIndex = 0;

            // With a single format, or none, there is nothing to switch to, so the drop-down is
            // disabled.
            if(viewFormatC.Items.Count<2)  // 1 or 0
                viewFormatC.Enabled = false;
           
            // Going through the property rather than the field gives any status other than IDLE
            // its color, and reports EDIT_BY_GUI to the parent at once.
            Modified = init_status;
        }


        protected override void Dispose( bool disposing )
        {
            if(disposing)
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        ///  Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components     = new System.ComponentModel.Container();
            this.panel1         = new System.Windows.Forms.Panel();
            this.viewFormatC    = new System.Windows.Forms.ComboBox();
            this.valueC         = new System.Windows.Forms.TextBox();
            this.symbolC        = new System.Windows.Forms.Label();
            this.toolTip        = new System.Windows.Forms.ToolTip(this.components);
            this.errorProvider  = new System.Windows.Forms.ErrorProvider(this.components);
            this.panel1.SuspendLayout();
            this.SuspendLayout();

            this.panel1.Controls.Add(this.viewFormatC);
            this.panel1.Controls.Add(this.valueC);
            this.panel1.Controls.Add(this.symbolC);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(272, 30);
            this.panel1.TabIndex = 1;

            this.viewFormatC.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.viewFormatC.Location = new System.Drawing.Point(175, 1);
            this.viewFormatC.Name = "viewFormatC";
            this.viewFormatC.Size = new System.Drawing.Size(90, 24);
            this.viewFormatC.TabIndex = 2;
            this.viewFormatC.SelectedIndexChanged += new System.EventHandler(this.viewFormatC_SelectedIndexChanged);
 
            this.valueC.Location = new System.Drawing.Point(65, 1);
            this.valueC.Name = "valueC";
            this.valueC.TabIndex = 1;
            this.valueC.Text = "valueC";
            this.valueC.KeyPress +=new KeyPressEventHandler(valueC_KeyPress);
            this.valueC.Validating +=new CancelEventHandler(valueC_Validating);
            this.valueC.Validated +=new EventHandler(valueC_Validated);
            this.valueC.TextChanged += new EventHandler(valueC_TextChanged);
            this.valueC.Leave +=new EventHandler(valueC_Leave);
           
            this.symbolC.Location = new System.Drawing.Point(8, 2);
            this.symbolC.Name = "symbolC";
            this.symbolC.Size = new System.Drawing.Size(50, 23);
            this.symbolC.TabIndex = 0;
            this.symbolC.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTip.ShowAlways = true;
            this.errorProvider.ContainerControl = this;
          
            this.Controls.Add(this.panel1);
            this.Name = "ObjectValueSettingUC";
            this.Size = new System.Drawing.Size(272, 30);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }


        private void UpdateColorModified()
        {
            // Statuses not listed here leave the current text color as it is.
            switch (_status)
            {
                case SV_ObjectStatus.JUST_CREATED:
                case SV_ObjectStatus.IDLE:
                    valueC.ForeColor = System.Drawing.Color.Black;
                    break;

                case SV_ObjectStatus.EDIT_BY_GUI:
                    valueC.ForeColor = System.Drawing.Color.Red; 
                    break;

                case SV_ObjectStatus.MODIFIED_BY_DEVICE:
                    valueC.ForeColor = System.Drawing.Color.RoyalBlue;
                    break;

                case SV_ObjectStatus.UPDATED_BY_DEVICE_MANAGER:
                case SV_ObjectStatus.OBJECT_TYPE_MODIFIED:
                    valueC.ForeColor = System.Drawing.Color.Magenta;
                    break;

                case SV_ObjectStatus.CHANGED_BY_UNKNOWN:
                    valueC.ForeColor = System.Drawing.Color.RosyBrown;
                    break;
              
            }
            this.Refresh();
        }

        public SV_ObjectStatus Modified
        {
            get { return _status; }
            set
            {
                // The color is redrawn only when the status actually changes.
                if (_status != value)
                {
                    _status = value;
                    UpdateColorModified();
                }
                // This check sits outside the change test, so every accepted edit reports to the
                // parent even when the status was already EDIT_BY_GUI; the parent controller must
                // be set by then.
                if ( _status == SV_ObjectStatus.EDIT_BY_GUI)
                {
                    // report the object is modified (via GUI)
                    _parent_obj_controller.ObjectModified(this.object_part_index, this.ObjectValue);
                }
            }
        }
        #region  view format
        private void viewFormatC_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            UpdateObjectTextView();
        }

        private void UpdateObjectTextView()
        {
            this._internal_updating = true;
            // Assigning Text fires TextChanged at once, which sees the flag and resets it;
            // resetting it again below covers the case where the text is unchanged and no event
            // fires.
            this.valueC.Text = SV_Object.ToTextString(this.object_type, this.viewFormatC.Text, this.object_value);
            this._internal_updating = false;
        }
        #endregion

        #region double direction update methods
        public object ObjectValue
        {
            get
            {
                return object_value;
            }
            set
            {
                // Values are compared by their text, so a boxed value equal to the current one is
                // not counted as changed.
                if (object_value == null || value.ToString() != object_value.ToString())
                    this.SetObjectValue(value, SV_ObjectStatus.CHANGED_BY_UNKNOWN);
            }
        }
        
        // Sets value and update GUI
        public void SetObjectValue(object obj, SV_ObjectStatus status)
        {
            // The value is stored and shown before the status is set, so a report to the parent
            // carries the new value.
            this.object_value = obj;
            this.UpdateObjectTextView();
            this.Modified = status;
        }
        #endregion

        #region textbox edit

        private void valueC_TextChanged(object sender, System.EventArgs e)
        {
            if (!_internal_updating)
            {
                string val = this.valueC.Text;
                bool isinvalid = false;
                object newval = null;
                try
                {
                    // Text that can still grow into a number is accepted as it is: the status goes
                    // straight to the field, so the color turns red but nothing is reported and
                    // object_value keeps its last parsed value. Returning here also skips the
                    // ClearUndo at the end.
                    if (val == "" || val == "-" || val == "." || val == "-.")// deal with partial input
                    {                       
                        this._status = SV_ObjectStatus.EDIT_BY_GUI;
                        this.UpdateColorModified();
                        return;
                    }

                    // A minus sign anywhere but the first position marks the text invalid; parsing
                    // still runs, but its result is discarded.
                    if (val.IndexOf('-') > 0)
                        isinvalid = true;

                    // Each byte takes two hex digits, so for a type whose size is 2 the limit is 4
                    // digits and "12345" is rejected.
                    if ((this.viewFormatC.Text == "HEX") && (val.Length > SV_ObjectType.SizeOf(this.object_type) * 2))
                    {
                        isinvalid = true; // too many bits
                    }
                    else
                    {
                        short basenum = 10;
                        if (this.viewFormatC.Text == "HEX")
                            basenum = 16;

                        if (SV_ObjectType.IsIQBase(this.object_type))
                        {
                            // check valid IQ_Base input:
                            short basebit = ((Utilities.IQ_Base)this.object_value).Base();                           
                            if (this.viewFormatC.Text == "FLOAT")
                            {
                                double dvalue = Convert.ToDouble(val);
                                // Floats outside the range for this base are marked invalid rather
                                // than clamped.
                                if (dvalue > Utilities.IQ_Base.MaxValue(basebit) || dvalue < Utilities.IQ_Base.MinValue(basebit))
                                    isinvalid = true;
                                else
                                    newval = Utilities.IQ_Base.ConvertFromDouble(basebit, dvalue);
                            }
                            else
                            {
                                // Convert.ToInt32 with base 16 returns negatives for the upper
                                // half of the range, e.g. "FFFFFFFF" gives -1, which the cast to
                                // uint turns back into 0xFFFFFFFF.
                                uint dwvalue = (uint)Convert.ToInt32(val, basenum);
                                newval = new Utilities.IQ_Base(basebit, dwvalue);
                            }
                        }
                        else // common type conversion
                           newval = SV_Object.QuickConvertToObject(this.object_type, val, basenum);

                        if (!isinvalid)
                        {   
                            this.object_value = newval;
                            this.Modified = SV_ObjectStatus.EDIT_BY_GUI;
                        }
                    }
                }
                catch
                {
                    // Any conversion error, such as malformed digits or overflow, is treated as
                    // invalid input.
                    isinvalid = true;
                }

                // Undo restores the text from before this edit, because the undo buffer is cleared
                // after each change handled here.
                if (isinvalid)  // undo to the last valid input
                    this.valueC.Undo();
            }
            else
            {
                this._internal_updating = false;
            }
            // Clearing the undo buffer makes the current text the point that the next invalid edit
            // returns to.
            this.valueC.ClearUndo();
        }        

        private void valueC_Leave(object sender, System.EventArgs e)
        {
          // Nothing to do
        }

        private void valueC_KeyPress(object sender, KeyPressEventArgs e)
        {
             // The key check sees the text without the selection, which the key will replace; the
             // text box itself is left as it is until the key is let through.
             string kept_text = valueC.Text.Remove(valueC.SelectionStart, valueC.SelectionLength);

            // Setting Handled drops the key, so the text box never receives it.
            if (!SV_Object.CheckInputKeyValidity(this.object_type, this.viewFormatC.Text, e.KeyChar, kept_text))
            {
                e.Handled = true;
                return;
            }
        }

        private void valueC_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            
        }

        private void valueC_Validated(object sender, System.EventArgs e)
        {
            // Clears any error message shown next to the text box once it has validated.
            this.errorProvider.SetError(this.valueC, "");
        }
        #endregion
   
        public void ChangeViewTo(string view_format)
        {
            // With no formats loaded there is nothing to select, so the call does nothing.
            if (this.viewFormatC.Items.Count < 1)
                return;

           // "DEFAULT" selects the first format in the list.
           if (view_format == "DEFAULT")
           {
               this.viewFormatC.SelectedIndex = 0;
               return;
           }

            // Names are matched exactly, and a name not in the list leaves the current format in
            // place. A new selection re-renders the text through viewFormatC_SelectedIndexChanged.
            for(int i=0; i<viewFormatC.Items.Count; i++)
            {
                if ((string)viewFormatC.Items[i] == view_format)
                {
                    viewFormatC.SelectedIndex = i;
                    return;
                }
            }        
        }
	}
}
