using System;
using System.Globalization;
using System.IO;

namespace Quadconverter
{
	// run configuration, from the command line:
	// Quadconverter.exe [/project:<dir>] [/out:<dir>] [/client:<dir>] [/templates:<dir>] [/plugins:<dir>] [/submit]
	static class CConfig
	{
		public static string Version = "1.0.0";
		public static string ProjectPath = "quadconfig";   // project.xml, transfer\*.lst, plugins\<parent>_<id>.xml
		public static string OutputPath = ".";             // hsupload\quad\..., quadconfig\transfer\transfer.log
		public static string ClientPath = "client";        // client design sources
		public static string TemplatesPath = "templates";  // one folder per template
		public static string PluginsPath = "plugins";      // one folder per quad plug-in package
		public static string Mode = "check";               // "submit" writes the upload tree
		public static IFormatProvider GlobalNFI = NumberFormatInfo.InvariantInfo;

		public static void readArgs(string[] _args)
		{
			foreach (string arg in _args)
			{
				int colon = arg.IndexOf(':');
				string key = (colon > 0 ? arg.Substring(0, colon) : arg).ToLower();
				string value = colon > 0 ? arg.Substring(colon + 1) : "";
				switch (key)
				{
					case "/submit": Mode = "submit"; break;
					case "/project": ProjectPath = value; break;
					case "/out": OutputPath = value; break;
					case "/client": ClientPath = value; break;
					case "/templates": TemplatesPath = value; break;
					case "/plugins": PluginsPath = value; break;
				}
			}
			// CReader joins a folder with its sub-folders' names as GetDirectories gives them: only absolute paths join right
			ProjectPath = Path.GetFullPath(ProjectPath);
			OutputPath = Path.GetFullPath(OutputPath);
			ClientPath = Path.GetFullPath(ClientPath);
			TemplatesPath = Path.GetFullPath(TemplatesPath);
			PluginsPath = Path.GetFullPath(PluginsPath);
		}
	}
}
