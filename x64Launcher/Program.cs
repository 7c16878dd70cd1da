using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace x64Launcher
{
	class Program
	{
		/// <summary>
		/// This stays -42 only until the child process has exited and its code has been copied in.
		/// </summary>
		private static int exitcode = -42;
		private static void Main(string[] args)
		{
			___codefort.__n78f6b603b4e1acf29ab25904.__n58c5f4c235f2f5d253988a55 ( true);
			___codefort.__n78f6b603b4e1acf29ab25904.__ne8fed1c141fa32dba514d01d ( @"install_static_launcher.log");
			___codefort.__n78f6b603b4e1acf29ab25904.__n9755a156dca3921761ab4b8d ().StartMemberDebugging ( "x64Launcher.Main", "init");
			foreach (string a in args) {((___codefort.__n534fb88963f832f3282eb4c5)___codefort.__n78f6b603b4e1acf29ab25904.__n9755a156dca3921761ab4b8d ()).Information ( "Parameter:" + a);}

			// execute subsequent process
			((___codefort.__n534fb88963f832f3282eb4c5)___codefort.__n78f6b603b4e1acf29ab25904.__n9755a156dca3921761ab4b8d ()).Information ( "Prepare installer.exe");
			System.Diagnostics.Process subprocess = new System.Diagnostics.Process();
			// At least one argument is required: the first names the program to start, and an
			// empty argument list throws here.
			subprocess.StartInfo.FileName = args[0];
			// + for all further parameters adjust the values of Arguments
			for(int j = 1; j < args.Length; ++j)
			{
				// adjust quotations
				// if we use a path included in " it usual is divided to fb>\c on cmd line params
				string arg = args[j].Trim('"');
				// Surrounding quotes were stripped above, so an argument that still contains a
				// space is quoted again. For example, "C:\My Dir" becomes "C:\My Dir" with quotes,
				// while -q passes unchanged. Trailing backslashes are doubled so that they do not
				// escape the closing quote: "C:\My Dir\" becomes "C:\My Dir\\" with quotes.
				if (arg.Trim().Contains(" "))
				{
					arg = "\"" + arg + new string('\\', arg.Length - arg.TrimEnd('\\').Length) + "\"";
				}
				// Each argument gets a trailing separator, and the trim below removes the last
				// one.
				subprocess.StartInfo.Arguments += arg + " ";
			}
			subprocess.StartInfo.Arguments = subprocess.StartInfo.Arguments.Trim();
			((___codefort.__n534fb88963f832f3282eb4c5)___codefort.__n78f6b603b4e1acf29ab25904.__n9755a156dca3921761ab4b8d ()).Information ( "Invoke " + subprocess.StartInfo.FileName);
			((___codefort.__n534fb88963f832f3282eb4c5)___codefort.__n78f6b603b4e1acf29ab25904.__n9755a156dca3921761ab4b8d ()).Information ( "Arguments " + subprocess.StartInfo.Arguments);
			subprocess.StartInfo.CreateNoWindow = false;
			subprocess.StartInfo.UseShellExecute = true;
			((___codefort.__n534fb88963f832f3282eb4c5)___codefort.__n78f6b603b4e1acf29ab25904.__n9755a156dca3921761ab4b8d ()).Information ( "Process.Start");
			subprocess.Start();
			// This blocks until the child ends, so ExitCode can be read on the next line.
			subprocess.WaitForExit();
			((___codefort.__n534fb88963f832f3282eb4c5)___codefort.__n78f6b603b4e1acf29ab25904.__n9755a156dca3921761ab4b8d ()).Information ( "sub Exitcode : " + subprocess.ExitCode);
			exitcode = subprocess.ExitCode;

			Application.ApplicationExit += new System.EventHandler (on_application_exit);
			// The child's exit code becomes this program's own exit code.
			Environment.ExitCode = exitcode;

			((___codefort.__n534fb88963f832f3282eb4c5)___codefort.__n78f6b603b4e1acf29ab25904.__n9755a156dca3921761ab4b8d ()).Information ( "own Exitcode : " + Environment.ExitCode);
		}

		private static void on_application_exit(object o, EventArgs e)
		{
			((___codefort.__n534fb88963f832f3282eb4c5)___codefort.__n78f6b603b4e1acf29ab25904.__n9755a156dca3921761ab4b8d ()).Information ( "Exitcode pre : " + Environment.ExitCode);
			// This sets the exit code again from the saved child result when the application exit
			// event fires.
			Environment.ExitCode = exitcode;

			((___codefort.__n534fb88963f832f3282eb4c5)___codefort.__n78f6b603b4e1acf29ab25904.__n9755a156dca3921761ab4b8d ()).Information ( "Exitcode post : " + Environment.ExitCode);

		}
	}
}
