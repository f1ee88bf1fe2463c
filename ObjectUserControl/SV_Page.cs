/*
 * Holds one page's object-number range and name, built either empty or from a comma-separated text
 * record.
 */
using System;
using System.Windows.Forms;
using ObjectUserControl;
namespace ObjectUserControl
{
	public class SV_Page
	{
		public UInt16 start_object_num;
		public UInt16 end_object_num;
		public string page_name;
		public SV_Page()
		{
		}
		public SV_Page(string input_str)
		{
			string[] temp_arr = input_str.Split(',');
			// Both numbers parse as hexadecimal, so "0010,001F,Main" gives 16 and 31.
			start_object_num = System.Convert.ToUInt16(temp_arr[0],16);
			end_object_num = System.Convert.ToUInt16(temp_arr[1],16);
			page_name = temp_arr[2];
		}
	}
}
