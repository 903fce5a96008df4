/*
 * Turns a camera element of the project XML into a URL, optional credentials, a refresh period, a
 * download timeout and up to CMD_COUNT commands, each of which writes or toggles a numeric tag
 * through CQuadEnvironment. Protocol holds the shared constants, and ResponsiveWebClient adds a
 * timeout to each web request.
 */
using System;
using System.Xml;
using System.Net;

using dalnetix;

namespace prileto_quad_cam
{
    class CQuadCameraCommand
    {
        private int myTagId;
        private int myType;
        private double myValue;

        private string myText;

        public CQuadCameraCommand(XmlReader xml)
        {
            loadData(xml);
        }

        public string Text
        {
            get
            {
                return this.myText;
            }
        }

        /// <summary>
        /// Reads text, tag, op and value. op is matched case-insensitively to set or toggle, and
        /// any other op leaves myType at 0, so callCmd does nothing. tag and value parse with
        /// int.Parse and double.Parse in the current culture and throw on bad input.
        /// </summary>
        private void loadData(XmlReader xml)
        {
            xml.MoveToContent();
            if (xml.HasAttributes)
            {
                this.myText = xml.GetAttribute("text");

                string tag = xml.GetAttribute("tag");
                if (tag != null)
                {
                    this.myTagId = int.Parse(tag);
                }

                string op = xml.GetAttribute("op");
                if (op != null)
                {
                    switch (op.ToLower())
                    {
                        case "set":
                            { this.myType = Protocol.TYPE_SET; }
                            break;
                        case "toggle":
                            { this.myType = Protocol.TYPE_TOGGLE; }
                            break;
                    }
                }

                string value = xml.GetAttribute("value");
                if (value != null)
                {
                    this.myValue = double.Parse(value);
                }
            }
        }

        /// <summary>
        /// Acts only for a tag id above 0. For example tag="12" op="toggle" value="1" calls
        /// toggleTagNum(12, 1).
        /// </summary>
        public void callCmd()
        {
            try
            {
                if (this.myTagId > 0)
                {
                    switch (this.myType)
                    {
                        case Protocol.TYPE_SET:
                            { CQuadEnvironment._item.writeTagNum(this.myTagId, this.myValue); }
                            break;
                        case Protocol.TYPE_TOGGLE:
                            { CQuadEnvironment._item.toggleTagNum(this.myTagId, this.myValue); }
                            break;
                    }
                }
            }
            catch(System.Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }
    }


    class CQuadCameraItem
    {
        public CQuadCameraCommand[] myCmdList;

        public Uri myUri;
        public NetworkCredential myCredential;
        public int Timeout { get; private set; }

        public string myTitel;
        public string myUrl;
        public int myRefresh = 1;

        /// <summary>
        /// Attributes are read only if the element has any; otherwise Timeout stays 0.
        /// </summary>
        public void onProjectData(XmlReader xml)
        {
            xml.MoveToContent();
            if (xml.HasAttributes)
            {
                this.myTitel = xml.GetAttribute("titel");
                this.myUrl = xml.GetAttribute("url");
                if (this.myUrl != null && this.myUrl.Length > 0)
                {
                    if (!this.myUrl.ToLower().StartsWith("http://") && !this.myUrl.ToLower().StartsWith("https://"))
                    {
                        this.myUrl = "http://" + this.myUrl;
                    }

                    this.myUri = new Uri(this.myUrl);
                    if (this.myUri.UserInfo != null)
                    {
                        // The user-info part of the URL is split on ':', and only exactly two
                        // parts give a credential, so a password that contains ':' gives none.
                        String[] auth = this.myUri.UserInfo.Split(':');
                        if (auth.Length == 2)
                        {
                            this.myCredential = new NetworkCredential(auth[0], auth[1]);
                        }
                    }
                }

                int newRefresh = 2500;
                // Only a refresh at or above the current value (1 ms) is kept; a missing or
                // invalid attribute leaves 1 ms.
                if (int.TryParse(xml.GetAttribute("refresh"), out newRefresh))
                {
                    if (newRefresh >= this.myRefresh)
                    {
                        this.myRefresh = newRefresh;
                    }
                }
                // Timeout is five times the refresh, clamped to 3000..30000 ms: a refresh of 1000
                // gives 5000, 100 gives 3000 and 10000 gives 30000.
                this.Timeout = Math.Min(Math.Max(CQuadCamera.minTimeout, this.myRefresh * 5), CQuadCamera.maxTimeout);
            }

            // Child cmd elements with pos 1..CMD_COUNT are stored at pos-1. The array is created
            // only for the first valid one, so null means the camera has no commands, which
            // CQuadCamera checks before using it.
            if (!xml.IsEmptyElement)
            {
                while (xml.Read())
                {
                    switch (xml.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (xml.Name)
                            {
                                case "cmd":
                                    {
                                        string pos = xml.GetAttribute("pos");
                                        if (pos != null)
                                        {
                                            int iCmd = int.Parse(pos);
                                            if (iCmd >= 1 && iCmd <= Protocol.CMD_COUNT)
                                            {
                                                if (this.myCmdList == null)
                                                {
                                                    this.myCmdList = new CQuadCameraCommand[Protocol.CMD_COUNT];
                                                }

                                                using (XmlReader xmlNested = xml.ReadSubtree())
                                                {
                                                    this.myCmdList[iCmd - 1] = new CQuadCameraCommand(xmlNested);
                                                }
                                            }
                                        }
                                    }
                                    break;
                            }
                            break;
                    }
                }
            }
        }

    }

    internal static class Protocol
    {
        public const int TYPE_SET = 1;
        public const int TYPE_TOGGLE = 2;

        /// <summary>
        /// Size of the button and command arrays; the pos attributes in the XML count from 1 up to
        /// this value.
        /// </summary>
        public const int CMD_COUNT = 6;
    }

    /// <summary>
    /// WebClient has no timeout setting of its own, so GetWebRequest sets the timeout in
    /// milliseconds on each request it creates; credentials are set only when they are non-null.
    /// </summary>
    class ResponsiveWebClient : WebClient
    {
        private int timeout;

        internal ResponsiveWebClient(ICredentials credentials, int timeout)
        {
            if (credentials != null)
            {
                this.Credentials = credentials;
            }
            this.timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var wr = base.GetWebRequest(address);
            wr.Timeout = this.timeout;
            return wr;
        }
    }
}
