/*
 * Drives a CP210x USB bridge's latch pins to hold or pulse a device reset and to pick a boot mode,
 * and finds a CP210x port name through the registry. The Port property forwards to the one CP210x
 * instance, which starts on "COM3". The reset button and the Hold Reset checkbox both go through
 * ResetDevice(bool), and the control's Load event runs the checkbox handler so the reset line
 * matches the checkbox at startup.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using Communication;
using Utilities;

namespace ServoTools
{
	/// <summary>
	/// Summary description for USBControlPanel.
	/// </summary>
	public class USBControlPanel : System.Windows.Forms.UserControl
	{
		public enum BootMode : byte
		{
			/// <summary>
			/// Values are sums of BootPorts bits: FLASH = 8 + 2 + 1 = 11, SCI = 2 + 1 = 3, so SCI
			/// differs from FLASH only in leaving GPIO3 at 0.
			/// </summary>
			FLASH = ( byte ) BootPorts.GPIO3 + ( byte ) BootPorts.GPIO1 + ( byte ) BootPorts.GPIO0,
			SCI = ( byte ) BootPorts.GPIO1 + ( byte ) BootPorts.GPIO0
		}
		private enum BootPorts : byte 
		{
			/// <summary>
			/// RESET is bit 2 (value 4) and is left out of ALL_BOOT_PORTS (8 + 2 + 1 = 11), so
			/// ChangeMode does not write the reset line.
			/// </summary>
			RESET = 1 << 2,
			GPIO3 = 1 << 3,
			GPIO1 = 1 << 1,
			GPIO0 = 1 << 0,
			ALL_BOOT_PORTS = GPIO3 + GPIO1 + GPIO0
		};

		CP210xTools.CP210x cp210x = new CP210xTools.CP210x( "COM3" );

		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.CheckBox keepReseting;
		private System.Windows.Forms.Button resetB;
		private System.ComponentModel.IContainer components;
		public USBControlPanel ()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose ( bool disposing )
		{
			if ( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region API
		/// <summary>
		/// Port setup for GUI
		/// </summary>
		public string Port
		{
			get
			{
				return cp210x.Port;
			}
			set
			{
				cp210x.Port = value;
			}
		}
		#endregion API
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent ()
		{
			this.components = new System.ComponentModel.Container();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.resetB = new System.Windows.Forms.Button();
			this.keepReseting = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// resetB
			// 
			this.resetB.Location = new System.Drawing.Point(16, 16);
			this.resetB.Name = "resetB";
			this.resetB.Size = new System.Drawing.Size(144, 23);
			this.resetB.TabIndex = 3;
			this.resetB.Text = "&Reset the Device";
			this.resetB.Click += new System.EventHandler(this.resetB_Click);
			// 
			// keepReseting
			// 
			this.keepReseting.Location = new System.Drawing.Point(216, 16);
			this.keepReseting.Name = "keepReseting";
			this.keepReseting.Size = new System.Drawing.Size(144, 24);
			this.keepReseting.TabIndex = 4;
			this.keepReseting.Text = "Hold Reset";
			this.keepReseting.CheckedChanged += new System.EventHandler(this.keepReseting_CheckedChanged);
			// 
			// USBControlPanel
			// 
			this.Controls.Add(this.keepReseting);
			this.Controls.Add(this.resetB);
			this.Name = "USBControlPanel";
			this.Size = new System.Drawing.Size(472, 56);
			// Load uses the checkbox handler, so with the box unchecked the control releases reset
			// and enables the button when it loads.
			this.Load += new System.EventHandler(this.keepReseting_CheckedChanged);
			this.ResumeLayout(false);

		}
		#endregion
		#region Class.Functions
		public void ResetDevice ( bool reset )
		{
			// Asserting reset writes 0 to the RESET bit and releasing writes 4, so the line is
			// held low while reset is asserted.
			byte rst_pin = ( reset ? ( byte ) 0 : ( byte ) BootPorts.RESET );
			cp210x.SetLatch( ( byte ) BootPorts.RESET, rst_pin );
		}

		public void ResetDevice ()
		{
			ResetDevice( true );
			// A pulse: assert, short wait, release, leaving the line released afterwards.
			Utils.DelayUS( 1 );
			ResetDevice( false );
		}
		#endregion Class.Functions
		#region Event.Handlers
		private void keepReseting_CheckedChanged ( object sender, System.EventArgs e )
		{
			// The button is disabled while holding, because its pulse would end with the line
			// released and so end the hold.
			resetB.Enabled = !keepReseting.Checked;
			ResetDevice( keepReseting.Checked );
		}
		private void resetB_Click ( object sender, System.EventArgs e )
		{
			ResetDevice();
		}
		#endregion Event.Handlers

		public void ChangeMode ( BootMode boot_mode )
		{
			// For SCI this writes 3 across the boot bits (value 11), putting 0 on GPIO3 and 1 on
			// GPIO1 and GPIO0.
			cp210x.SetLatch( ( byte ) BootPorts.ALL_BOOT_PORTS, ( byte ) boot_mode );
		}

		public static string AutoDetectPorts ( bool verbose, bool auto_select )
		{
			string autoPort = null;

			// Loop through all the devices, stop at the first port found when auto selecting
			uint numDevices = CP210xTools.CP210x.GetNumDevices();
			// Without auto_select the loop runs over every device, so autoPort ends as the last
			// device whose registry key was found.
			for ( uint j = 0; j < numDevices; j++ )
			{
				string deviceString = CP210xTools.CP210x.GetProductString( j );
				string deviceDesc = CP210xTools.CP210x.GetProductDescription( j );

				// Maps the device path to its registry key: "\\?\A#B#C#{G}" becomes
				// "SYSTEM\CurrentControlSet\Enum\A\B\C\Device Parameters"; the path must contain
				// "{" for Substring to work.
				string regString = deviceString.Replace( '#', '\\' );
				regString = regString.Replace( @"\\?", @"SYSTEM\CurrentControlSet\Enum" );
				regString = regString.Substring( 0, regString.LastIndexOf( "{" ) );
				regString += @"Device Parameters";

				RegistryKey key = Registry.LocalMachine.OpenSubKey( regString, false );
				if ( key != null )
				{
					autoPort = ( string ) key.GetValue( "PortName" );
					key.Close();

					new CP210xTools.CP210x( autoPort ); // We don't alter the com port here
					/// Go ahead and auto select the first port
					if ( auto_select ) break;
				}
			}

			// Without verbose the found port, or null, is returned with no prompt.
			if ( verbose )
			{
				if ( autoPort == null )
				{
					MessageBox.Show( "No device could be auto detected." );
				}
				else
				{
					// Only Yes returns the detected port; No or Cancel returns null.
					if ( MessageBox.Show( "Found the USB port installed on " + autoPort + "\r\nUse this port?", "", MessageBoxButtons.YesNoCancel ) != DialogResult.Yes )
						autoPort = null;
				}
			}

			return autoPort;
		}
	}
}
