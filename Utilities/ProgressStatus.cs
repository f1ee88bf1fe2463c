/*
 * Pairs a status label above a progress bar with a table that maps status objects to callbacks:
 * setting status, directly or through SetStatus, runs the callback registered for that object, and
 * progress maps a 0 to 1 fraction onto the bar's 0 to 1000 range.
 */
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Utilities
{
public delegate void ProgressStatusChange_Ptr(object current_status);

public class ProgressStatus : System.Windows.Forms.UserControl
	{
    public System.Windows.Forms.ProgressBar progressBar1;
	public System.Windows.Forms.Label statusT;
	private System.ComponentModel.Container components = null;

	Hashtable triggers = new Hashtable();

	public ProgressStatus()
		{
		InitializeComponent();
		Init();
		}

	public void Init()
		{
		statusT.Text = "";
		progressBar1.Value = 0;
		}

	protected override void Dispose( bool disposing )
		{
		if( disposing )
			{
			if(components != null)
	            {
				components.Dispose();
	            }
			}
		base.Dispose( disposing );
		}

	#region Component Designer generated code
	private void InitializeComponent()
		{
        this.progressBar1 = new System.Windows.Forms.ProgressBar();
        this.statusT = new System.Windows.Forms.Label();
        this.SuspendLayout();
        // 
        // progressBar1
        // 
        this.progressBar1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.progressBar1.Location = new System.Drawing.Point(0, 14);
        this.progressBar1.Maximum = 1000;
        this.progressBar1.Name = "progressBar1";
        this.progressBar1.Size = new System.Drawing.Size(184, 18);
        this.progressBar1.TabIndex = 9;
        // 
        // statusT
        // 
        this.statusT.Dock = System.Windows.Forms.DockStyle.Top;
        this.statusT.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.statusT.Location = new System.Drawing.Point(0, 0);
        this.statusT.Name = "statusT";
        this.statusT.Size = new System.Drawing.Size(184, 14);
        this.statusT.TabIndex = 10;
        this.statusT.Text = "[status]g";
        // 
        // ProgressStatus
        // 
        this.Controls.Add(this.progressBar1);
        this.Controls.Add(this.statusT);
        this.Name = "ProgressStatus";
        this.Size = new System.Drawing.Size(184, 32);
        this.ResumeLayout(false);
        }
	#endregion

	public double progress
		{
		get { return progressBar1.Value/1000.0; }
		// Scales the fraction to the bar's 0..1000 range, truncating: 0.4567 becomes 456, and
		// values outside 0..1 make the ProgressBar throw.
		set { progressBar1.Value=(int)(value*1000); }
		}
	
	public string status_string
		{
		get { return statusT.Text; }
		set { statusT.Text = value; }
		}

	public bool status_string_visible
		{
		get { return statusT.Visible; }
		set { statusT.Visible = value; }
		}

	public void ClearTriggerList()
		{
		triggers.Clear();
		}

	public void  ClearTriggerList( object status )
	{
		if (triggers.ContainsKey(status))
			triggers.Remove( status ) ;
	}
	
	public void ClearTriggerList( ArrayList list )
		{
		foreach (object o in list)
			ClearTriggerList(o);
		}

	public void AddTriggerStatus( object status, ProgressStatusChange_Ptr function )
		{
		// Registering the same status again replaces its callback, so each status has at most one.
		if (triggers.ContainsKey( status ))
			triggers[ status ] = function;
		else
			triggers.Add( status, function);
		}

	object _status = null;
	public object status
		{
		get {return _status;}
		set {
			_status = value;
			
			// The callback fires on every assignment, even a repeat of the current status; null or
			// unregistered values are only stored.
			if ( _status != null && triggers.ContainsKey( _status ) )
				( ( ProgressStatusChange_Ptr )triggers[_status] )(_status);
			}
		}

	public void SetStatus( object status, string status_string, double progress )
		{
		// Status is set first, so its callback runs before the label and bar change.
		this.status = status;
		this.status_string = status_string;
		this.progress = progress;
		}
	}
}
