namespace ObjectUserControl
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Drawing;
	/// <summary>
	/// User Control to show and adjust SV objects
	/// 
	/// This Class itself HAVE USER INTERFACE design (you get these by dragging a type of this class onto a Windows Form via VS'.NET)
	/// </summary>
	public class ObjectUC : System.Windows.Forms.UserControl
	{
		/// <summary>
        /// Label object_number
		/// </summary>
		protected internal System.Windows.Forms.Label objectNumberC;
		/// <summary>
        /// Label object_name
		/// </summary>
		private System.Windows.Forms.Label objectNameC;
        private System.Windows.Forms.Label objectTypeC;

		/// <summary>
        /// Panel encapsulate 4 columns: ObjNum, Object Description, Object Value and Object Type
		/// </summary>
		private System.Windows.Forms.Panel   allObjectPartsP;


        private Panel objectTypeP;
        private Panel objectPartValueP;
        private Panel objectDesP;
        private Panel ObjectNumberDirectionT;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		internal SV_Object sv_object_pointer;	// the pointer to an SV object struct to which this x_object_editor_control binds

		private ArrayList  object_part_list = new ArrayList();
		/// <summary>
		/// The only constructor function.
		/// It creats SV object editor via Designer of Visual Studio.NET. 
		/// </summary>
		public ObjectUC()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				ClearAll();
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.allObjectPartsP = new System.Windows.Forms.Panel();
            this.objectTypeP = new System.Windows.Forms.Panel();
            this.objectTypeC = new System.Windows.Forms.Label();
            this.objectPartValueP = new System.Windows.Forms.Panel();
            this.objectDesP = new System.Windows.Forms.Panel();
            this.objectNameC = new System.Windows.Forms.Label();
            this.objectNumberC = new System.Windows.Forms.Label();
            this.ObjectNumberDirectionT = new System.Windows.Forms.Panel();
            this.allObjectPartsP.SuspendLayout();
            this.objectTypeP.SuspendLayout();
            this.objectDesP.SuspendLayout();
            this.SuspendLayout();
			// 
			// allObjectPartsP
			// 
			this.allObjectPartsP.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.allObjectPartsP.Controls.Add(this.objectTypeP);
            this.allObjectPartsP.Controls.Add(this.objectPartValueP);
            this.allObjectPartsP.Controls.Add(this.objectDesP);
            this.allObjectPartsP.Dock = System.Windows.Forms.DockStyle.Fill;
			this.allObjectPartsP.Location = new System.Drawing.Point(0, 0);
			this.allObjectPartsP.Name = "allObjectPartsP";
            this.allObjectPartsP.Size = new System.Drawing.Size(680, 32);
			this.allObjectPartsP.TabIndex = 0;
			// 
            // objectTypeP
            // 
            this.objectTypeP.Controls.Add(this.objectTypeC);
            this.objectTypeP.Dock = System.Windows.Forms.DockStyle.Fill;
            this.objectTypeP.Location = new System.Drawing.Point(523, 0);
            this.objectTypeP.Name = "objectTypeP";
            this.objectTypeP.Size = new System.Drawing.Size(155, 30);
            this.objectTypeP.TabIndex = 4;
			// 
            // objectTypeC
            // 
            this.objectTypeC.Dock = System.Windows.Forms.DockStyle.Fill;
            this.objectTypeC.Location = new System.Drawing.Point(0, 0);
            this.objectTypeC.Name = "objectTypeC";
            this.objectTypeC.Size = new System.Drawing.Size(155, 30);
            this.objectTypeC.TabIndex = 3;
            this.objectTypeC.Text = "objectTypeC";
			// 
			// objectPartValueP
			// 
            this.objectPartValueP.Dock = System.Windows.Forms.DockStyle.Left;
            this.objectPartValueP.Location = new System.Drawing.Point(248, 0);
            this.objectPartValueP.Name = "objectPartValueP";
            this.objectPartValueP.Size = new System.Drawing.Size(275, 30);
            this.objectPartValueP.TabIndex = 3;
            this.objectPartValueP.Paint += new System.Windows.Forms.PaintEventHandler(this.objectPartValueP_Paint);
            // 
            // objectDesP
            // 
            this.objectDesP.Controls.Add(this.objectNameC);
            this.objectDesP.Controls.Add(this.objectNumberC);
            this.objectDesP.Controls.Add(this.ObjectNumberDirectionT);
            this.objectDesP.Dock = System.Windows.Forms.DockStyle.Left;
            this.objectDesP.Location = new System.Drawing.Point(0, 0);
            this.objectDesP.Name = "objectDesP";
            this.objectDesP.Size = new System.Drawing.Size(248, 30);
            this.objectDesP.TabIndex = 2;
            // 
            // objectNameC
            // 
            this.objectNameC.Dock = System.Windows.Forms.DockStyle.Left;
            this.objectNameC.Location = new System.Drawing.Point(79, 0);
            this.objectNameC.Name = "objectNameC";
            this.objectNameC.Size = new System.Drawing.Size(176, 30);
            this.objectNameC.TabIndex = 2;
            this.objectNameC.Text = "objectNameC";
            this.objectNameC.Click += new System.EventHandler(this.objectNameC_Click);
            // 
            // objectNumberC
            // 
            this.objectNumberC.Dock = System.Windows.Forms.DockStyle.Left;
            this.objectNumberC.Location = new System.Drawing.Point(15, 0);
            this.objectNumberC.Name = "objectNumberC";
            this.objectNumberC.Size = new System.Drawing.Size(64, 30);
            this.objectNumberC.TabIndex = 1;
            this.objectNumberC.Text = "objectNumberC";
            // 
            // ObjectNumberDirectionT
            // 
            this.ObjectNumberDirectionT.Dock = System.Windows.Forms.DockStyle.Left;
            this.ObjectNumberDirectionT.Location = new System.Drawing.Point(0, 0);
            this.ObjectNumberDirectionT.Name = "ObjectNumberDirectionT";
            this.ObjectNumberDirectionT.Size = new System.Drawing.Size(15, 30);
            this.ObjectNumberDirectionT.TabIndex = 3;
			// 
			// ObjectUC
			// 
            this.Controls.Add(this.allObjectPartsP);
			this.Name = "ObjectUC";
			this.Size = new System.Drawing.Size(680, 32);
            this.allObjectPartsP.ResumeLayout(false);
            this.objectTypeP.ResumeLayout(false);
            this.objectDesP.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Delete all subpanels and subcontrols for SV objects
		/// </summary>
		public void ClearAll()
		{
            foreach (ObjectValueSettingUC objectVPart in object_part_list)
			{
				objectVPart.Dispose();
			}
			object_part_list = new ArrayList();	// delete old parts
		}

		/// <summary>
		/// Return this object ID
		/// </summary>
		/// <returns></returns>
		public ushort ObjectNumber()
		{
			return sv_object_pointer.object_num;
		}
		private int AddNewObjectPart(string partname, int obj_num, int obj_part_index, string obj_type, object obj_value )
		{
			ObjectValueSettingUC object_part_control = new ObjectValueSettingUC(partname, obj_num, obj_part_index, obj_type, obj_value, this, sv_object_pointer.status );
			object_part_control.Dock = DockStyle.Top;
			
			objectPartValueP.Controls.Add( object_part_control );
			object_part_control.BringToFront();
            object_part_list.Add(object_part_control);
			return object_part_control.Height;
		}
		/// <summary>
		/// Display object number, name, value and type as plain text
		/// </summary>
		/// <param name="obj_num"></param>
		/// <param name="obj_name"></param>
		/// <param name="obj_val"></param>
		/// <param name="obj_type"></param>
		/// <returns></returns>
		public int SetText( string obj_num, string obj_name, string obj_val, string obj_type )
		{
			objectNumberC.Text = obj_num;
			objectNameC.Text = obj_name;
			Label lbval = new Label();
			lbval.Text = "Symbol";
			this.objectPartValueP.Controls.Add( lbval );
			lbval.TextAlign = ContentAlignment.TopLeft;
			lbval.AutoSize = true;
			lbval.Left = 8;
			Label lbValD = new Label();
			lbValD.Text = obj_val;
			this.objectPartValueP.Controls.Add( lbValD );
			lbValD.TextAlign = ContentAlignment.TopLeft;
			lbValD.AutoSize = true;
			lbValD.Left = 8+57;
			objectTypeC.Text = obj_type;
			return objectPartValueP.Left+176;
		}
		/// <summary>
		/// Set SV object then display
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public void SetObject( ref SV_Object obj )
		{
			sv_object_pointer = obj;
			objectNumberC.Text = sv_object_pointer.object_num.ToString( );
			objectNameC.Text = sv_object_pointer.object_name.ToString( );
			objectTypeC.Text = sv_object_pointer.object_type;
			int y_next = 2 + AddNewObjectPart("", sv_object_pointer.object_num, 0, sv_object_pointer.object_type,
						sv_object_pointer.object_value );
			this.Height = Math.Max(Height, y_next);
		}
        /// <summary>
        /// user code should call this function when receiving any notification from PLC 
        /// that SV object value has been changed.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public void UpdateObjectValue(ref SV_Object obj, SV_ObjectStatus status)
        {
            if (obj.object_value.ToString() == sv_object_pointer.old_object_value.ToString())
            {
                UpdateObjectAcknowleged();
                return;
            }
            sv_object_pointer = obj;
            ((ObjectValueSettingUC)object_part_list[0]).SetObjectValue(sv_object_pointer.object_value, status);
        }
		/// <summary>
		/// I have known that this control is ASYNC control and it has one thread responding all event,
		/// If an object is under editting using object editor UC, an object is modified and notifed via 
		/// SV server(figure out procedure). Handling these OBJECT_MODIFIED SV messages is more high priority
		/// after a user has just modified an SV object value
		/// </summary>
		public void UpdateObjectAcknowleged()
		{
			((ObjectValueSettingUC)object_part_list[0]).Modified = SV_ObjectStatus.IDLE;
		}
		/// <summary>
		/// Updating SV object value by uninterruptted touch panel, will be called by ObjectValueSettingUC.
		/// </summary>
		/// <param name="object_part_index"></param>
		/// <param name="val"></param>
		/// <returns>This function returns SV Control value</returns>
		public object ObjectModified( int object_part_index, object val )
		{
			sv_object_pointer.object_value = val;
			sv_object_pointer.status = SV_ObjectStatus.EDIT_BY_GUI;
			return val;
		}		
		/// <summary>
		/// change view format of an object value
		/// </summary>
		/// <param name="view_format"></param>
		public void ChangeAllViewsTo(string view_format)
		{
			foreach(ObjectValueSettingUC object_value_setting_UC in object_part_list)
			{
				object_value_setting_UC.ChangeViewTo( view_format );
			}
		}

        private void objectPartValueP_Paint(object sender, PaintEventArgs e)
        {

        }

        private void objectNameC_Click(object sender, EventArgs e)
        {

        }
	}
}
