using System;
using System.Windows.Forms;

namespace DynIPUpdate.ConfigClient
{
	/// <summary>
	/// The start of the configuration tool
	/// </summary>
	public class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new MainForm());
		}
	}
}
