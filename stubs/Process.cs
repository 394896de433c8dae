// Stand-in for the Windows shell's opening of a document or URL with the program its type is
// associated with (Process.Start of a file name or URL): Mono on Linux does not hand it to the
// desktop's opener. Compiled into the configuration tool and the licence request dialog only when
// they are not built on Windows; being in the global namespace, it is found before the
// System.Diagnostics.Process of their using directives. It opens the file or URL with xdg-open,
// which starts the system's viewer for it (for the help file a CHM viewer such as xchm, for the
// purchase page the browser, or the program that BROWSER names).
using System.Diagnostics;

/// <summary>
/// Opens documents and URLs with the system's viewer
/// </summary>
internal class Process
{
	/// <summary>
	/// Opens the file, a path that may use Windows separators, or the URL, without waiting for the viewer
	/// </summary>
	public static System.Diagnostics.Process Start(string fileName)
	{
		ProcessStartInfo start = new ProcessStartInfo("xdg-open", "\"" + fileName.Replace('\\', '/') + "\"");
		start.UseShellExecute = false;
		return System.Diagnostics.Process.Start(start);
	}
}
