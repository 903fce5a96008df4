// STAND-IN for the home server (a host that commands other machines): its session channel, written from the
// client's CHomeServer. It is no part of the product. After "GET /QUAD/LOGIN" every message is "code|field|...\0":
//   server 100 -> client 90|user| -> server 91|salt (empty: bad user) -> client 92|hash| ->
//   server 93|sessKey|projectId|userGroup|isSystemUser|hasNormalPassword|codedSystemPW|systemId (empty key: bad password);
//   client 94|| -> server 2|ko|value|isString for every value, then 95; client 1|ko|value -> stored, 1|ko|value|isString
//   to the other sessions; 96|hex| new password; 20/21 sequence/scene commands (logged); 99|| keep-alive.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace HomeServerStandIn
{
    internal class CSession
    {
        private static readonly List<CSession> mySessions = new List<CSession>();
        private static readonly Dictionary<int, string[]> myValues = new Dictionary<int, string[]>();   // ko -> value, isString
        private static readonly Dictionary<string, string> myNewPasswords = new Dictionary<string, string>();
        private static readonly Random myRandom = new Random();
        // the client decodes windows-1252 and hashes with Encoding.Default (windows-1252 on the client's Windows)
        private static readonly Encoding myEncoding = Encoding.GetEncoding(1252);

        private NetworkStream myStream;
        private string[] myUserItem;    // name, pw, usergrp, su of the user of the last 90
        private string mySalt;
        private string mySessKey;
        private string myProjectId;

        internal CSession(NetworkStream _stream)
        {
            myStream = _stream;
        }

        // initial tag values: lines "<ko>|<value>[|<isString 0/1>]"
        internal static void loadValues(string _file)
        {
            if (!File.Exists(_file))
                return;
            foreach (string line in File.ReadAllLines(_file, Encoding.UTF8))
            {
                string[] p = line.Split('|');
                int ko;
                if (p.Length >= 2 && int.TryParse(p[0], out ko))
                    myValues[ko] = new string[] { p[1], p.Length > 2 ? p[2] : isText(p[1], null) };
            }
        }

        private static string isText(string _value, string[] _old)
        {
            double d;
            bool number = double.TryParse(_value, NumberStyles.Float, CServer.nfi, out d);
            return (_old != null && _old[1] == "1") || !number ? "1" : "0";
        }

        internal static bool isSessionKey(string _sessKey)
        {
            lock (mySessions)
                return _sessKey.Length > 0 && mySessions.Exists(s => s.mySessKey == _sessKey);
        }

        // to every logged-in session but the one with _exceptKey
        internal static void announce(string _msg, string _exceptKey)
        {
            List<CSession> sessions;
            lock (mySessions)
                sessions = mySessions.FindAll(s => s.mySessKey != null && s.mySessKey != _exceptKey);
            foreach (CSession session in sessions)
                session.send(_msg);
        }

        private void send(string _msg)
        {
            try
            {
                byte[] data = myEncoding.GetBytes(_msg + "\0");
                lock (myStream)
                    myStream.Write(data, 0, data.Length);   // one write a message: the client drops a message split over two reads
            }
            catch (Exception _ex)
            {
                CServer.log("send: " + _ex.Message);
            }
        }

        internal void run(byte[] _rest)
        {
            lock (mySessions)
                mySessions.Add(this);
            try
            {
                send("100|");
                string recv = myEncoding.GetString(_rest);
                byte[] buffer = new byte[4096];
                while (true)
                {
                    int pos;
                    while ((pos = recv.IndexOf('\0')) >= 0)
                    {
                        string msg = recv.Substring(0, pos);
                        recv = recv.Substring(pos + 1);
                        if (msg.Length > 0)
                            onMessage(msg.Split('|'));
                    }
                    int n = myStream.Read(buffer, 0, buffer.Length);
                    if (n <= 0)
                        break;
                    recv += myEncoding.GetString(buffer, 0, n);
                }
            }
            catch (Exception _ex)
            {
                CServer.log("session: " + _ex.Message);
            }
            finally
            {
                lock (mySessions)
                    mySessions.Remove(this);
                CServer.log("session closed" + (myUserItem != null ? " (" + myUserItem[0] + ")" : ""));
            }
        }

        private void onMessage(string[] _parts)
        {
            try
            {
                string field = _parts.Length > 1 ? _parts[1] : "";
                if (_parts[0] == "90")
                    onUser(field);
                else if (_parts[0] == "92")
                    onAuth(field);
                else if (_parts[0] == "99")
                    return;
                else if (mySessKey == null)
                    CServer.log("message " + _parts[0] + " before login ignored");
                else if (_parts[0] == "94")
                    onScan();
                else if (_parts[0] == "1")
                    onValue(int.Parse(field), _parts.Length > 2 ? _parts[2] : "");
                else if (_parts[0] == "96")
                    onNewPassword(field);
                else if (_parts[0] == "20" || _parts[0] == "21")
                    CServer.log((_parts[0] == "20" ? "sequence " : "scene ") + field + " command " + (_parts.Length > 2 ? _parts[2] : ""));
                else
                    CServer.log("unknown message " + string.Join("|", _parts));
            }
            catch (Exception _ex)
            {
                CServer.log("message " + string.Join("|", _parts) + ": " + _ex.Message);
            }
        }

        // the users file the Quadconverter writes (hsupload/system/user_stamm.txt, Latin-1, read anew at each login):
        // lines <id>|<name>|<password>|<user group>|<su 1/0>|...
        private static string[] findUser(string _name)
        {
            foreach (string line in File.ReadAllLines(CServer.usersFile, Encoding.GetEncoding(28591)))
            {
                string[] u = line.Split('|');
                if (u.Length > 4 && u[1] == _name)
                {
                    string pw = u[2];
                    lock (myNewPasswords)
                    {
                        if (myNewPasswords.ContainsKey(_name))
                            pw = myNewPasswords[_name];
                    }
                    return new string[] { _name, pw, u[3], u[4] == "1" ? "true" : "false" };
                }
            }
            return null;
        }

        private void onUser(string _name)
        {
            myUserItem = findUser(_name);
            mySalt = myUserItem == null ? "" : randomHex(16);
            CServer.log("login " + _name + (myUserItem == null ? ": unknown user" : ""));
            send("91|" + mySalt);
        }

        private void onAuth(string _hash)
        {
            if (myUserItem == null || string.IsNullOrEmpty(mySalt) || _hash != buildCodedPassword(myUserItem[1]))
            {
                CServer.log("login " + (myUserItem != null ? myUserItem[0] : "") + ": bad password");
                mySalt = null;
                send("93|||||||");
                return;
            }
            bool isSystemUser = myUserItem[3].ToLower() == "true";
            string codedSystemPW = isSystemUser ? buildCodedPassword(myUserItem[1]) : "";
            mySalt = null;
            // a new upload of the tree gives a new project id, so a reconnecting client restarts and loads it
            myProjectId = File.GetLastWriteTimeUtc(Path.Combine(CServer.uploadPath, "client", "client_project.xml")).ToString("yyyyMMddHHmmss");
            string sessKey = randomHex(32);
            lock (mySessions)
                mySessKey = sessKey;
            CServer.log("login " + myUserItem[0] + ": session " + sessKey + ", user group " + myUserItem[2]);
            send("93|" + sessKey + "|" + myProjectId + "|" + myUserItem[2] + "|" + (isSystemUser ? "1" : "0") + "|"
                + (myUserItem[1].Length > 0 ? "1" : "0") + "|" + codedSystemPW + "|" + Environment.MachineName);
        }

        private void onScan()
        {
            List<string> msgs = new List<string>();
            lock (myValues)
            {
                foreach (KeyValuePair<int, string[]> item in myValues)
                    msgs.Add("2|" + item.Key + "|" + item.Value[0] + "|" + item.Value[1]);
            }
            foreach (string msg in msgs)
                send(msg);
            send("95|");
            CServer.log("scan: " + msgs.Count + " values to " + myUserItem[0]);
        }

        private void onValue(int _ko, string _value)
        {
            string isString;
            lock (myValues)
            {
                string[] old;
                myValues.TryGetValue(_ko, out old);
                isString = isText(_value, old);
                myValues[_ko] = new string[] { _value, isString };
            }
            CServer.log("value " + _ko + " = " + _value + " from " + myUserItem[0]);
            announce("1|" + _ko + "|" + _value + "|" + isString, mySessKey);
        }

        // 96|hex|: the client's message XOR MD5HEX(oldPw + sessKey + projectId), holding both entries of the
        // new password between the parts of MD5HEX(pw1 + pw2) (see CHomeServer.sendNewPassword)
        private void onNewPassword(string _hex)
        {
            try
            {
                byte[] msg = new byte[_hex.Length / 2];
                byte[] key = Encoding.ASCII.GetBytes(md5Hex(myUserItem[1] + mySessKey + myProjectId));
                for (int i = 0; i < msg.Length; i++)
                    msg[i] = (byte)(Convert.ToByte(_hex.Substring(2 * i, 2), 16) ^ key[i % key.Length]);
                string s = Encoding.ASCII.GetString(msg);
                int pos1 = Convert.ToInt32(s.Substring(0, 2), 16), len1 = Convert.ToInt32(s.Substring(2, 2), 16);
                string hash = s.Substring(4, pos1);
                int at = 4 + pos1;
                string pw1 = s.Substring(at, len1);
                at += len1;
                int pos2 = Convert.ToInt32(s.Substring(at, 2), 16), len2 = Convert.ToInt32(s.Substring(at + 2, 2), 16);
                hash += s.Substring(at + 4, pos2);
                at += 4 + pos2;
                string pw2 = s.Substring(at, len2);
                hash += s.Substring(at + len2);
                if (pw1 == pw2 && hash == md5Hex(pw1 + pw2))
                {
                    lock (myNewPasswords)
                        myNewPasswords[myUserItem[0]] = pw1;
                    myUserItem[1] = pw1;
                    CServer.log("new password for " + myUserItem[0]);
                    return;
                }
            }
            catch (Exception)
            {
            }
            CServer.log("new password for " + myUserItem[0] + " refused");
        }

        // HMAC-like over the salt, as CHomeServer.buildCodedPassword: MD5HEX(K + MD5HEX(M + user + pw))
        private string buildCodedPassword(string _password)
        {
            StringBuilder key = new StringBuilder(), msg = new StringBuilder();
            for (int i = 0; i < 64; ++i)
            {
                int c = i < mySalt.Length ? mySalt[i] : 0;
                key.Append((char)(c ^ 0x5c));
                msg.Append((char)(c ^ 0x36));
            }
            return md5Hex(key.ToString() + md5Hex(msg.ToString() + myUserItem[0] + _password));
        }

        private static string md5Hex(string _input)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(myEncoding.GetBytes(_input)))
                    sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }

        private static string randomHex(int _length)
        {
            StringBuilder sb = new StringBuilder();
            lock (myRandom)
            {
                for (int i = 0; i < _length; i++)
                    sb.Append("0123456789ABCDEF"[myRandom.Next(16)]);
            }
            return sb.ToString();
        }
    }
}
