/*
 * Launches the program named on the command line, or brings an already running instance of it to
 * the front; the single argument "NetworkConnections" instead opens a shell folder. Main splits
 * the first argument into a file name and a directory, resolves a leading ".." against the
 * launcher's own directory, and joins any further arguments into one string. The RunApp overloads
 * each pass empty strings on to the next; the four-argument one starts the file only when no
 * process of that name is running, then raises its window.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;

namespace CheckRunApp
{
	class CheckRunApp
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.WriteLine("\n Help");
				Console.WriteLine("******");
				Console.WriteLine(".NET 1.1");
				Console.WriteLine("");
				Console.WriteLine("Usage: \"CheckRun AppName  [ Parameters ]\"");
				Console.WriteLine("");
				Console.WriteLine("AppName:    The full file name of the application to be run, can be realtive to checkrun app");
				Console.WriteLine("Parameters: Optional, Any parameters to be sent to the application");
				Console.Read();
				return;
			}
			else if (args.Length == 1 && args[0] == "NetworkConnections")
			{
				CheckRunHelper.NetworkConnections();
				return;
			}

			// Only backslashes split the path, so "..\tools\app.exe" gives filename "app.exe" and
			// path "..\tools\" with the trailing separator kept; a bare "app.exe" leaves path
			// empty.
			string[] pathParts = args[0].Split('\\');
			string filename = pathParts[pathParts.Length - 1];
			string path = args[0].Remove(args[0].Length - filename.Length, filename.Length);

			if (path.StartsWith(".."))
			{
				// A relative path is anchored to the launcher's folder, not the current directory,
				// e.g. "C:\bin" + "\" + "..\tools\".
				path = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\" + path;
			}

			if (args.Length == 1)
			{
				if (path.Length == 0)
				{
					CheckRunHelper.RunApp(filename);
				}
				else
				{
					CheckRunHelper.RunApp(filename, path);
				}

				return;
			}

			string switches = string.Empty;
			// Every argument gets a leading space, so "a b" becomes " a b".
			for (int a = 1 ; a < args.Length ; a++)
			{
				switches = switches + " " + args[a];
			}

			// The process name to look for is the file name without its extension, so "my.app.exe"
			// is matched as "my.app".
			CheckRunHelper.RunApp(filename, path, Path.GetFileNameWithoutExtension(filename), switches);			
		}
	}

	public class CheckRunHelper
	{
		[DllImport("user32.dll")]
		static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

		public static void RunApp(string filename)
		{
			CheckRunHelper.RunApp(filename, string.Empty);
		}

		public static void RunApp(string filename, string path)
		{
			CheckRunHelper.RunApp(filename, path, string.Empty);
		}

		public static void RunApp(string filename, string path, string processName)
		{
			CheckRunHelper.RunApp(filename, path, processName, string.Empty);
		}

		public static void RunApp(string filename, string path, string processName, string switches)
		{
			Process [] processes = Process.GetProcesses();			
			Process AppProcess = null;

			// An empty process name falls back to the file name without its extension.
			if (processName == string.Empty)
			{
				processName = Path.GetFileNameWithoutExtension(filename);
			}

			// An empty directory means the launcher's own folder.
			if (path == string.Empty)
			{
				path = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
			}

			bool bFound = false;
			foreach (Process process in processes)
			{
				// On Mono a process that has exited since the list was taken has no name to read; it is passed over.
				try
				{
					// The match is case-sensitive, and if several processes match, the last one
					// listed is used.
					if (process.ProcessName == processName)
					{
						bFound = true;
						AppProcess = process;
					}
				}
				catch (InvalidOperationException)
				{
				}
			}

			if (!bFound)
			{
				try
				{
					AppProcess = new Process();
					// The directory becomes only the working directory; the file name is not
					// joined to it.
					AppProcess.StartInfo.WorkingDirectory = path;
					AppProcess.StartInfo.FileName = filename;
					AppProcess.StartInfo.Arguments = switches;					
					AppProcess.Start();				 
				}
				catch (Exception ex)
				{
					Console.WriteLine("Could not start " + filename + ": " + ex.Message);
					return;
				}
			}

			try
			{
			// The value 1 passed to ShowWindow restores a minimized window. Any failure here, such
			// as an exited process, is ignored.
			SetForegroundWindow(AppProcess.MainWindowHandle);
			ShowWindow(AppProcess.MainWindowHandle, 1);			
			}
			catch
			{
			}
		}

		public static void NetworkConnections()
		{
			Process	NetProcess = new Process();
			NetProcess.StartInfo.FileName = "explorer";
			// Explorer opens the shell folder named by this class identifier.
			NetProcess.StartInfo.Arguments = "::{7007ACC7-3202-11D1-AAD2-00805FC1270E}";
			NetProcess.Start();
		}
	}
}
