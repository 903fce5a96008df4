using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace QuadClient.Tests
{
    // What the tests share: the repository's files (samples/ ...), a copy of the sample project, a free port on 127.0.0.1.
    internal static class Repo
    {
        public static readonly string Root = FindRoot();

        /// <summary>
        /// Walks up from the test binaries' folder to the folder holding QuadClient.sln. If none is
        /// found, the directory becomes null and Path.Combine throws.
        /// </summary>
        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "QuadClient.sln"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public static string Sample(string _path)
        {
            return Path.Combine(Root, "samples", _path);
        }

        public static string Temp()
        {
            // The GUID gives each call its own folder. Nothing here deletes it.
            string dir = Path.Combine(Path.GetTempPath(), "quadclient_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // a new folder holding a copy of samples/quadconfig, its project.xml changed by _edit
        public static string ProjectCopy(Func<string, string> _edit = null)
        {
            string dir = Temp(), source = Sample("quadconfig");
            foreach (string f in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // Dropping source.Length + 1 characters removes the source folder and its
                // separator, leaving the file's relative path.
                string dst = Path.Combine(dir, "quadconfig", f.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(dst));
                File.Copy(f, dst);
            }
            string project = Path.Combine(dir, "quadconfig", "project.xml");
            // Without _edit, project.xml is copied unchanged.
            File.WriteAllText(project, (_edit ?? (s => s))(File.ReadAllText(project)));
            return dir;
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port. It is released before returning so that the
            // caller can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }
    }
}
