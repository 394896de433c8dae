// Stand-in for the Windows shell's opening of a document with the program its type is associated
// with (Process.Start of a file name): Mono on Linux does not hand the file to the desktop's opener.
// Compiled into the configuration tool only when it is not built on Windows; being in MainForm's
// own namespace, it is found before System.Diagnostics.Process. It opens the file with xdg-open,
// which starts the system's viewer for it (for the help file a CHM viewer such as xchm).
using System.Diagnostics;

namespace DynIPUpdate.ConfigClient
{
	/// <summary>
	/// Opens documents with the system's viewer
	/// </summary>
	public class Process
	{
		/// <summary>
		/// Opens the file, a path that may use Windows separators, without waiting for the viewer
		/// </summary>
		public static System.Diagnostics.Process Start(string fileName)
		{
			ProcessStartInfo start = new ProcessStartInfo("xdg-open", "\"" + fileName.Replace('\\', '/') + "\"");
			start.UseShellExecute = false;
			return System.Diagnostics.Process.Start(start);
		}
	}
}
