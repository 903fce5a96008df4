using System;
using System.IO;
using System.Windows.Forms;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("QuadClient.Tests")]

namespace Quadconverter
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			CConfig.readArgs(args);
			Form1.form = new Form1();
			Application.Run(Form1.form);
		}

		// the converter's run, in the order its classes need: log, templates, plug-ins, project (checks, permissions, submit), status
		public static void run()
		{
			string transferPath = Path.Combine(Path.Combine(CConfig.OutputPath, "quadconfig"), "transfer");
			Directory.CreateDirectory(transferPath);
			CLog.init(Path.Combine(transferPath, "transfer_error.log"), Path.Combine(transferPath, "transfer_info.log"));
			CReader.readTemplatesPath(CConfig.TemplatesPath);
			CReader.readPluginsPath(CConfig.PluginsPath);
			CReader.readProject(Path.Combine(CConfig.ProjectPath, "project.xml"));
			OutputFiles.CProject.writeStatus();
		}
	}
}

namespace Quadconverter.Manage
{
	// named by CValidator's usings; nothing in it is used
}
