using System.IO;

namespace Quadconverter.OutputFiles
{
	// the project's public files (<ProjectPath>\public: background images and the like) go to hsupload\quad\public
	static class CPublic
	{
		public static void scanFolder()
		{
			string dir = Path.Combine(CConfig.ProjectPath, "public");
			if (!Directory.Exists(dir)) return;
			foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
			{
				// Keeps subfolders with backslashes: public\img\a.png goes to
				// hsupload\quad\public\img\a.png.
				string rel = file.Substring(dir.Length + 1).Replace(Path.DirectorySeparatorChar, '\\');
				CSystem.copy(file, CClient.hsupload + "\\public\\" + rel);
			}
		}
	}
}
