namespace ObjectUserControl
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Drawing;
	/// <summary>
	/// User Control to show a list of all SV objects
	/// 
	/// This Class itself HAVE USER INTERFACE design (you get these by dragging a type of this class onto a Windows Form via VS'.NET)
	/// </summary>
	public class ObjectListUC : System.Windows.Forms.UserControl
	{
        private Panel allObjectsViewPanel;
        private Panel allObjectsPanel;
        private Label pageNameT;
        private Panel titlePanel;
        /// <summary>
    	/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Collections.Hashtable   object_controls = new Hashtable();
		/// <summary>
		/// This context menu is for calling popup window to allow editting bit part of some objects
		/// </summary>
		public ContextMenu _test_point_context_menu = null;
		private SortOrder sort_direction = SortOrder.Ascending;
		/// <summary>
		/// The only Constructor
		/// </summary>
		public ObjectListUC()
		{
			// This call is required by the Windows.Forms Designer.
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
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		// controlling format of object value view
		/// <summary>
		/// This context menu is for calling popup window to allow editting bit part of some objects
		/// </summary>
		public ContextMenu test_point_context_menu
		{
			get{ return _test_point_context_menu; }
			set
			{
				_test_point_context_menu = value;
				foreach(ObjectUC objectUC in object_controls.Values)
				{
					if( SV_ObjectType.SizeOf( objectUC.sv_object_pointer.object_type ) == 4 ) // only SV bit object can be shown on screen
					{   // add popup window event
						objectUC.ContextMenu = test_point_context_menu;
						
					}
				}
			}
		}

		/// <summary>
		/// Get/Set panel title
		/// </summary>
		public string PageNameText
		{
			get{ return pageNameT.Text; }
			set{ pageNameT.Text = value; }
		}
		#region Component Designer generated code
		/// <summary>
		/// Dispose all object controls and empty the list
		/// </summary>
		public void ClearAll()
		{
			foreach(ObjectUC objectUC in object_controls.Values)
			{
				objectUC.Dispose();
			}
			object_controls = new Hashtable();
		}
		private void InitializeComponent()
		{
            this.allObjectsViewPanel = new System.Windows.Forms.Panel();
            this.titlePanel = new System.Windows.Forms.Panel();
            this.pageNameT = new System.Windows.Forms.Label();
            this.allObjectsPanel = new System.Windows.Forms.Panel();
            this.allObjectsViewPanel.SuspendLayout();
            this.titlePanel.SuspendLayout();
            this.SuspendLayout();
			// 
			// allObjectsViewPanel
			// 
			this.allObjectsViewPanel.AutoScroll = true;
			this.allObjectsViewPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.allObjectsViewPanel.Controls.Add(this.allObjectsPanel);
            this.allObjectsViewPanel.Controls.Add(this.titlePanel);
            this.allObjectsViewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.allObjectsViewPanel.Location = new System.Drawing.Point(0, 0);
			this.allObjectsViewPanel.Name = "allObjectsViewPanel";
			this.allObjectsViewPanel.Size = new System.Drawing.Size(800, 192);
			this.allObjectsViewPanel.TabIndex = 0;
			// 
			// titlePanel
			//
            this.titlePanel.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.titlePanel.Controls.Add(this.pageNameT);
            this.titlePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.titlePanel.Location = new System.Drawing.Point(0, 0);
            this.titlePanel.Name = "titlePanel";
            this.titlePanel.Size = new System.Drawing.Size(796, 56);
            this.titlePanel.TabIndex = 0;
			// 
			// pageNameT
			// 
			this.pageNameT.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(128)), ((System.Byte)(0)));
			this.pageNameT.Dock = System.Windows.Forms.DockStyle.Top;
			this.pageNameT.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.pageNameT.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.pageNameT.Location = new System.Drawing.Point(0, 0);
			this.pageNameT.Name = "pageNameT";
			this.pageNameT.Size = new System.Drawing.Size(796, 25);
			this.pageNameT.TabIndex = 0;
			this.pageNameT.Text = "-- No Page Selected YET --";
            this.pageNameT.Click += new System.EventHandler(this.pageNameT_Click);
			// 
			// allObjectsPanel
			// 
			this.allObjectsPanel.AutoScroll = true;
			this.allObjectsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.allObjectsPanel.Location = new System.Drawing.Point(0, 56);
			this.allObjectsPanel.Name = "allObjectsPanel";
			this.allObjectsPanel.Size = new System.Drawing.Size(796, 132);
			this.allObjectsPanel.TabIndex = 1;
			// 
			// ObjectListUC
			//
			this.AutoScroll = true;
            this.Controls.Add(this.allObjectsViewPanel);
			this.Name = "ObjectListUC";
			this.Size = new System.Drawing.Size(800, 192);
            this.allObjectsViewPanel.ResumeLayout(false);
            this.titlePanel.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		// control all objects values
		/// <summary>
		/// Controlling Panel visibility
		/// </summary>
		public bool ObjectsVisibility
		{
			set{ allObjectsPanel.Visible = value; }
			get{ return allObjectsPanel.Visible; }
		}
		/// <summary>
		/// add multiple SV objects to this object list panel
		/// </summary>
		/// <param name="sv_objects"></param>
		public void AddAllObjects(ArrayList sv_objects)
		{
			for(int i = 0 ; i<sv_objects.Count ; i++)
			{
				SV_Object sv_object = (SV_Object)sv_objects[i];
				AddObject(ref sv_object);
			}
		}
		/// <summary>
		/// add new SV object to this object list panel or update its value if it has been on panel
		/// </summary>
		/// <param name="sv_object">SV_Object object to be displayed</param>
		public void AddObject(ref SV_Object sv_object)
		{
			if( object_controls.ContainsKey( sv_object.object_num) )
			{
				if( sv_object.status != SV_ObjectStatus.EDIT_BY_GUI )
				{
					UpdateObject( ref sv_object, sv_object.status );
				}
				return; //sv_object already in page
			}

			ObjectUC object_UC = new ObjectUC();		// new object will be displayed by object_control
			object_UC.SetObject( ref sv_object );
			object_UC.Dock = DockStyle.Top;
			
			this.allObjectsPanel.Controls.Add( object_UC );
			if( SV_ObjectType.SizeOf(sv_object.object_type) == 4 ) // only SV bit object can be shown on screen
			{   // add popup window event
				object_UC.ContextMenu = test_point_context_menu;
			}
			
			object_controls.Add( sv_object.object_num, object_UC );

			object_UC.Location = new System.Drawing.Point(0, (56+object_UC.Size.Height*(object_controls.Count)) );

			object_UC.Name = "SVO_"+sv_object.object_num + "_" + sv_object.object_name;
			SortPages();
		}
		/// <summary>
		/// Used to sort objects panel lists upon 
		/// </summary>
		class SortPageComprator : IComparer
		{
			private int dir = +1;		// ascending
	
			public SortPageComprator( SortOrder dir)
			{
				this.dir = dir == SortOrder.Ascending ? +1:-1;
			}
			// compares number of objects 
			int IComparer.Compare(object x, object y)
			{
				int res=0;
				if( (ushort)x < (ushort)y )
				{
					res = -dir;
				}
				else if( (ushort)x > (ushort)y )
				{
					res = dir;
				}
				return res;
			}
		}
		public void SortPages()
		{
			bool save_visible = allObjectsPanel.Visible;
			allObjectsPanel.Visible = false;		// hide everything, then show at last
			SortedList sorted_list = new SortedList( new SortPageComprator( this.sort_direction ) );
			foreach( ObjectUC objectUC in object_controls.Values)
			{
				sorted_list.Add( objectUC.ObjectNumber(), objectUC);
			}
			foreach( ObjectUC objectUC in sorted_list.Values)
			{
				objectUC.BringToFront();
			}
			allObjectsPanel.Visible = save_visible;
		}
        /// <summary>
        /// Update the value of an object already on the panel
        /// </summary>
        /// <param name="sv_object"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool UpdateObject(ref SV_Object sv_object, SV_ObjectStatus status)
        {
            if (object_controls.ContainsKey(sv_object.object_num))
            {
                ObjectUC object_UC = (ObjectUC)object_controls[sv_object.object_num];
                object_UC.UpdateObjectValue(ref sv_object, status);
                return true;		
            }
            return false;	// cannot find object
        }
		/// <summary>
		/// Mark an object on the panel as acknowledged
		/// </summary>
		/// <param name="sv_object"></param>
		/// <returns></returns>
		public bool UpdateObjectAcknowleged( SV_Object sv_object )
		{
			if( object_controls.ContainsKey( sv_object.object_num ) )
			{
				ObjectUC object_UC =  (ObjectUC)object_controls[sv_object.object_num] ;
				object_UC.UpdateObjectAcknowleged();
				return true;
			}
			return false;	// cannot find object
		}
		public int NumberOfObjects()
		{
			return object_controls.Count;
		}
		public void ChangeAllViewsTo( string view_format )
		{
			foreach( ObjectUC objectUC in object_controls.Values)
			{
				objectUC.ChangeAllViewsTo( view_format );
			}
		}

        private void viewFormatC_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void sortDirectionT_Click(object sender, EventArgs e)
        {
            if (sort_direction == SortOrder.Ascending)
            {
                sort_direction = SortOrder.Descending;
            }
            else
            {
                sort_direction = SortOrder.Ascending;
            }
            SortPages();
        }

        private void pageNameT_Click(object sender, EventArgs e)
        {

        }
	}
}
