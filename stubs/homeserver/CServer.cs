// STAND-IN for the home server (a host that commands other machines): a plain stand-in that lets the client
// prileto_net (034) run. It is no part of the product. Written from the client's code (CHomeServer, CDownloader,
// CUploader, CDownloadArchiv, CDownloadMsgArchiv, CDownloadCamArchiv). One TCP port on 127.0.0.1 carries
//   the session channel   GET /QUAD/LOGIN, then "code|field|...\0" messages (CSession),
//   downloads             GET /quad/<path>?<sessKey>   files of the upload tree, load/, arch/, msg/, camarch/,
//   uploads               POST /quad/save/<file>?<sessKey> + raw bytes until EOF, announced with 97.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace HomeServerStandIn
{
    internal static class CServer
    {
        internal static string uploadPath;  // <OutputPath>/hsupload/quad of the Quadconverter
        internal static string usersFile;   // the Quadconverter's <OutputPath>/hsupload/system/user_stamm.txt
        internal static string dataPath;    // values.txt, arch/, msg/, camarch/, load/ (uploads)
        internal static readonly NumberFormatInfo nfi = CultureInfo.InvariantCulture.NumberFormat;

        private static int Main(string[] _args)
        {
            if (_args.Length < 4)
            {
                Console.WriteLine("usage: mono HomeServerStandIn.exe <port> <upload folder hsupload/quad> <users file hsupload/system/user_stamm.txt> <data folder>");
                return 1;
            }
            int port = int.Parse(_args[0]);
            uploadPath = Path.GetFullPath(_args[1]);
            usersFile = Path.GetFullPath(_args[2]);
            dataPath = Path.GetFullPath(_args[3]);
            CSession.loadValues(Path.Combine(dataPath, "values.txt"));

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            log("listening on 127.0.0.1:" + port + ", tree " + uploadPath + ", users " + usersFile + ", data " + dataPath);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread thread = new Thread(() => onConnect(client));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        internal static void log(string _msg)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + _msg);
        }

        // the first line tells the three kinds of connection apart
        private static void onConnect(TcpClient _client)
        {
            try
            {
                using (_client)
                {
                    _client.NoDelay = true;
                    NetworkStream stream = _client.GetStream();
                    byte[] rest;
                    string header = readHeader(stream, out rest);
                    if (header == null)
                        return;
                    string[] line = header.Split('\r')[0].Split(' ');
                    string path = line.Length > 1 ? line[1] : "";
                    if (line[0] == "GET" && path.Equals("/QUAD/LOGIN", StringComparison.OrdinalIgnoreCase))
                        new CSession(stream).run(rest);
                    else if (line[0] == "GET" && path.StartsWith("/quad/", StringComparison.OrdinalIgnoreCase))
                        onDownload(stream, path.Substring(6));
                    else if (line[0] == "POST" && path.StartsWith("/quad/save/", StringComparison.OrdinalIgnoreCase))
                        onUpload(stream, path.Substring(11), rest);
                    else
                        answer(stream, 400, null);
                }
            }
            catch (Exception _ex)
            {
                log("connection: " + _ex.Message);
            }
        }

        // reads up to the empty line; _rest gets the bytes already read behind it
        private static string readHeader(NetworkStream _stream, out byte[] _rest)
        {
            MemoryStream buffer = new MemoryStream();
            byte[] chunk = new byte[4096];
            _rest = null;
            while (buffer.Length < 65536)
            {
                int n = _stream.Read(chunk, 0, chunk.Length);
                if (n <= 0)
                    return null;
                buffer.Write(chunk, 0, n);
                byte[] all = buffer.ToArray();
                for (int i = 3; i < all.Length; i++)
                {
                    if (all[i - 3] == '\r' && all[i - 2] == '\n' && all[i - 1] == '\r' && all[i] == '\n')
                    {
                        _rest = new byte[all.Length - i - 1];
                        Array.Copy(all, i + 1, _rest, 0, _rest.Length);
                        return Encoding.ASCII.GetString(all, 0, i + 1);
                    }
                }
            }
            return null;
        }

        private static void answer(NetworkStream _stream, int _code, byte[] _body, string _type = "application/octet-stream")
        {
            string reason = _code == 200 ? "OK" : _code == 403 ? "Forbidden" : _code == 404 ? "Not Found" : "Bad Request";
            int length = _body == null ? 0 : _body.Length;
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + _code + " " + reason + "\r\nContent-Type: " + _type
                + "\r\nContent-Length: " + length + "\r\nConnection: close\r\n\r\n");
            _stream.Write(head, 0, head.Length);
            if (length > 0)
                _stream.Write(_body, 0, length);
        }

        // the file named by a '/'-separated path under _root, names matched without regard to case
        // (the client asks for "load/" + an upper-case name after 97)
        internal static string findFile(string _root, string _path, bool _mustExist = true)
        {
            string full = _root;
            foreach (string part in _path.Split('/'))
            {
                if (part.Length == 0 || part == "." || part == "..")
                    return null;
                string next = Path.Combine(full, part);
                if (!File.Exists(next) && !Directory.Exists(next) && Directory.Exists(full))
                {
                    foreach (string entry in Directory.GetFileSystemEntries(full))
                    {
                        if (string.Equals(Path.GetFileName(entry), part, StringComparison.OrdinalIgnoreCase))
                            next = entry;
                    }
                }
                full = next;
            }
            return !_mustExist || File.Exists(full) ? full : null;
        }

        private static void onDownload(NetworkStream _stream, string _url)
        {
            int q = _url.IndexOf('?');
            string sessKey = q < 0 ? "" : _url.Substring(q + 1);
            string path = Uri.UnescapeDataString(q < 0 ? _url : _url.Substring(0, q));
            if (!CSession.isSessionKey(sessKey))
            {
                log("GET " + path + ": unknown session key");
                answer(_stream, 403, null);
                return;
            }
            string[] p = path.Split('/');
            byte[] body = null;
            string type = "application/octet-stream";
            if (p[0] == "arch" && p.Length == 6)
                body = archiv(p[1], p[2], int.Parse(p[3]), int.Parse(p[4]), int.Parse(p[5]));
            else if (p[0] == "msg" && p.Length == 3)
                body = newestList("msgarch", "msg", "text", readData("msg/" + p[1] + ".txt"), int.Parse(p[2]), false);  // lines "yyyyMMddHHmmss|text"
            else if (p[0] == "camarch" && p.Length == 3 && p[1] == "list")
                body = newestList("camarch", "pic", "id", camPictures(p[2]), 1000, true);  // the camera archive quad reverses the list: oldest first
            else if (p[0] == "camarch" && p.Length == 4 && p[1] == "pic")
            {
                string file = camArchivPic(p[2], p[3]);
                body = file == null ? null : File.ReadAllBytes(file);
                type = "image/jpeg";
            }
            else
            {
                // load/<file>: a file saved by a client, else the one the converter wrote
                bool load = p[0].Equals("load", StringComparison.OrdinalIgnoreCase);
                string file = load ? findFile(Path.Combine(dataPath, "load"), path.Substring(5)) : null;
                file = file ?? findFile(uploadPath, load ? path.Substring(5) : path);
                if (file != null && Path.GetFullPath(file) != usersFile)
                    body = File.ReadAllBytes(file);
            }
            log("GET " + path + (body == null ? " -> 404" : " -> " + body.Length + " bytes"));
            answer(_stream, body == null ? 404 : 200, body, type);
        }

        private static void onUpload(NetworkStream _stream, string _url, byte[] _rest)
        {
            int q = _url.IndexOf('?');
            string sessKey = q < 0 ? "" : _url.Substring(q + 1);
            string file = Uri.UnescapeDataString(q < 0 ? _url : _url.Substring(0, q));
            MemoryStream data = new MemoryStream();
            data.Write(_rest, 0, _rest.Length);
            _stream.CopyTo(data);
            string target = findFile(Path.Combine(dataPath, "load"), file, false);
            if (!CSession.isSessionKey(sessKey) || target == null)
            {
                log("POST save/" + file + ": refused");
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.WriteAllBytes(target, data.ToArray());
            log("POST save/" + file + ": " + data.Length + " bytes stored");
            CSession.announce("97|" + file.ToUpperInvariant(), sessKey);
        }

        // lines "<field>|<rest>" of a data file, '#' lines and empty lines skipped; null if there is no such file
        private static List<string[]> readData(string _file)
        {
            string file = findFile(dataPath, _file);
            if (file == null)
                return null;
            List<string[]> items = new List<string[]>();
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
            {
                if (line.Trim().Length > 0 && !line.StartsWith("#"))
                    items.Add(line.Split(new char[] { '|' }, 2));
            }
            return items;
        }

        private static byte[] xml(Action<XmlWriter> _rows)
        {
            MemoryStream ms = new MemoryStream();
            using (XmlWriter wr = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                wr.WriteStartElement("r");
                _rows(wr);
                wr.WriteEndElement();
            }
            return ms.ToArray();
        }

        // arch/<key>/<yyMMddHHmm>/<blockSize min>/<blockCount>/<prec>: one row per block of the data file
        // arch/<key>.txt (lines "yyyyMMddHHmm|value"): count, sum, min, max of the values in the block
        private static byte[] archiv(string _key, string _start, int _blockSize, int _blockCount, int _prec)
        {
            List<string[]> items = readData("arch/" + _key + ".txt");
            if (items == null || _blockSize <= 0 || _blockCount <= 0)
                return null;
            DateTime start = DateTime.ParseExact(_start, "yyMMddHHmm", CultureInfo.InvariantCulture);
            int[] count = new int[_blockCount];
            double[] sum = new double[_blockCount], min = new double[_blockCount], max = new double[_blockCount];
            foreach (string[] item in items)
            {
                DateTime time = DateTime.ParseExact(item[0].Trim(), "yyyyMMddHHmm", CultureInfo.InvariantCulture);
                double value = double.Parse(item[1], nfi);
                double block = Math.Floor((time - start).TotalMinutes / _blockSize);
                if (block < 0 || block >= _blockCount)
                    continue;
                int b = (int)block;
                if (count[b] == 0 || value < min[b])
                    min[b] = value;
                if (count[b] == 0 || value > max[b])
                    max[b] = value;
                count[b]++;
                sum[b] += value;
            }
            int decimals = Math.Max(0, Math.Min(15, _prec));
            return xml(wr =>
            {
                for (int i = 0; i < _blockCount; i++)
                {
                    wr.WriteStartElement("row");
                    wr.WriteAttributeString("count", count[i].ToString(nfi));
                    wr.WriteAttributeString("sum", Math.Round(sum[i], decimals).ToString(nfi));
                    wr.WriteAttributeString("min", Math.Round(min[i], decimals).ToString(nfi));
                    wr.WriteAttributeString("max", Math.Round(max[i], decimals).ToString(nfi));
                    wr.WriteEndElement();
                }
            });
        }

        // <r><_list count="n"/> and one <_item date="row[0]" _attr="row[1]"/> per row, the newest n (at most 1000), newest first or oldest first
        private static byte[] newestList(string _list, string _item, string _attr, List<string[]> _rows, int _count, bool _oldestFirst)
        {
            if (_rows == null)
                return null;
            _rows.Sort((a, b) => string.CompareOrdinal(b[0], a[0]));
            int n = Math.Min(_rows.Count, Math.Min(_count, 1000));
            if (_oldestFirst)
                _rows.Reverse(0, n);
            return xml(wr =>
            {
                wr.WriteStartElement(_list);
                wr.WriteAttributeString("count", n.ToString());
                wr.WriteEndElement();
                for (int i = 0; i < n; i++)
                {
                    wr.WriteStartElement(_item);
                    wr.WriteAttributeString("date", _rows[i][0].Trim());
                    wr.WriteAttributeString(_attr, _rows[i].Length > 1 ? _rows[i][1] : "");
                    wr.WriteEndElement();
                }
            });
        }

        // pictures of a camera archive: camarch/<key>/<picId>_<yyyyMMddHHmmss>.jpg as rows date, id, file
        private static List<string[]> camPictures(string _key)
        {
            string dir = findFile(dataPath, "camarch/" + _key, false);
            if (dir == null || !Directory.Exists(dir))
                return null;
            List<string[]> pics = new List<string[]>();
            foreach (string file in Directory.GetFiles(dir, "*_*.jpg"))
            {
                string[] name = Path.GetFileNameWithoutExtension(file).Split('_');
                int id;
                if (name.Length == 2 && int.TryParse(name[0], out id))
                    pics.Add(new string[] { name[1], name[0], file });
            }
            return pics;
        }

        // camarch/pic/<key>/<picId>: the picture's file
        private static string camArchivPic(string _key, string _picId)
        {
            List<string[]> pics = camPictures(_key);
            if (pics != null)
            {
                foreach (string[] pic in pics)
                {
                    if (pic[1] == _picId)
                        return pic[2];
                }
            }
            return null;
        }
    }
}
