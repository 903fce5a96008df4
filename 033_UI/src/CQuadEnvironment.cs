using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace dalnetix
{
    // The quads' only route to the host: the client (prileto_net CQuads.init/run, CConfig) sets the host fields and the
    // cb* callbacks; the quads call the plug-in side methods, which forward to those callbacks.
    public class CQuadEnvironment
    {
        public delegate void DelegateOnTagChanged(int _tagId, double _numValue, string _textValue);
        public delegate void DelegateArchivItemComplete(int _key, int[] _count, double[] _sum, double[] _min, double[] _max);
        public delegate void DelegateArchivComplete();
        public delegate void DelegateMsgArchivComplete(int _key, string[] _date, string[] _text);
        public delegate void DelegateCamArchivComplete(int _key, string[] _date, string[] _id);
        public delegate void DelegateOnForegroundChanged(bool _isFront);
        public delegate void DelegateOnSelectedRoomChanged(int _roomId, string _name);

        /// <summary>
        /// The one instance shared by the host and all quads.
        /// </summary>
        public static CQuadEnvironment _item = new CQuadEnvironment();

        // held as object: the class must load where PresentationFramework is missing (tests under Mono)
        private object myMainCanvas;
        private object myMainWindow;
        private List<DelegateOnForegroundChanged> myForegroundList = new List<DelegateOnForegroundChanged>();
        private List<DelegateOnSelectedRoomChanged> mySelectedRoomList = new List<DelegateOnSelectedRoomChanged>();

        #region host side
        public Canvas mainCanvas { get { return (Canvas)myMainCanvas; } set { myMainCanvas = value; } }
        public Window mainWindow { get { return (Window)myMainWindow; } set { myMainWindow = value; } }
        /// <summary>
        /// Defaults of 1.0 mean no scaling until the host sets these.
        /// </summary>
        public double scaleWidth = 1.0;
        public double scaleHeight = 1.0;
        public int scaleImage;
        public int scaleCamera;
        public int ScreenMode;
        public string systemId;
        public clientType ClientType;
        public bool UseL10N;

        /// <summary>
        /// Any callback the host leaves null turns the matching plug-in side method into a silent
        /// no-op.
        /// </summary>
        public Action cbResetMyTouchTimeout;
        public Action<string, string> cbSendBroadcast;
        public Action<int, byte[]> cbUploadUserDef;
        public Action<int, DelegateOnTagChanged> cbRegisterTag;
        public Action<int, DelegateOnTagChanged> cbReleaseTag;
        public Action<int, double> cbWriteTagNum;
        public Action<int, double> cbToggleTagNum;
        public Action<int, string> cbWriteTagText;
        public Action<DateTime, int, int, int[], int[], DelegateArchivItemComplete, DelegateArchivComplete> cbGetArchiv;
        public Action<int, int, DelegateMsgArchivComplete> cbGetMsgArchiv;
        public Action<int, DelegateCamArchivComplete> cbGetCamArchiv;
        public Func<int, int, Uri> cbBuildCamArchivPicUrl;
        public Action<int, int> cbCallSceneCmd;
        public Action<int, int> cbCallSequenceCmd;
        public Action<IQuadContent, int> cbOnTopAndClearPopups;
        public Action<IQuadContent, int, int> cbOnTopEnqueue;
        public Action cbOnTopDequeue;

        public void forgroundChanged(bool _isFront)
        {
            // Iterates over a snapshot, so a handler may register another one during the
            // notification. A handler that throws is logged, and the remaining handlers still run.
            foreach (DelegateOnForegroundChanged action in myForegroundList.ToArray())
            {
                try { action(_isFront); }
                catch (Exception e) { CLog.logError("Quad-FW", "forgroundChanged", e); }
            }
        }

        public void selectedRoomChanged(int _roomId, string _name)
        {
            // Same snapshot and per-handler error logging as forgroundChanged.
            foreach (DelegateOnSelectedRoomChanged action in mySelectedRoomList.ToArray())
            {
                try { action(_roomId, _name); }
                catch (Exception e) { CLog.logError("Quad-FW", "selectedRoomChanged", e); }
            }
        }
        #endregion

        #region plug-in side
        public void registerForegroundChange(DelegateOnForegroundChanged _onChanged)
        {
            // Null and duplicate registrations are ignored. Delegate equality compares target and
            // method, so the same method on the same object is held once.
            if (_onChanged != null && !myForegroundList.Contains(_onChanged)) myForegroundList.Add(_onChanged);
        }

        public void registerSelectedRoomChange(DelegateOnSelectedRoomChanged _onChanged)
        {
            if (_onChanged != null && !mySelectedRoomList.Contains(_onChanged)) mySelectedRoomList.Add(_onChanged);
        }

        /// <summary>
        /// Every plug-in side call checks its callback first, so quads can call these before the
        /// host is wired without failing.
        /// </summary>
        public void registerTag(int _tagId, DelegateOnTagChanged _onChanged) { if (cbRegisterTag != null) cbRegisterTag(_tagId, _onChanged); }
        public void releaseTag(int _tagId, DelegateOnTagChanged _onChanged) { if (cbReleaseTag != null) cbReleaseTag(_tagId, _onChanged); }
        public void writeTagNum(int _tagId, double _value) { if (cbWriteTagNum != null) cbWriteTagNum(_tagId, _value); }
        public void toggleTagNum(int _tagId, double _value) { if (cbToggleTagNum != null) cbToggleTagNum(_tagId, _value); }
        public void writeTagText(int _tagId, string _text) { if (cbWriteTagText != null) cbWriteTagText(_tagId, _text); }
        public void sendBroadcast(string _key, string _value) { if (cbSendBroadcast != null) cbSendBroadcast(_key, _value); }
        public void uploadUserDef(int _quadId, byte[] _data) { if (cbUploadUserDef != null) cbUploadUserDef(_quadId, _data); }
        public void resetMyTouchTimeout() { if (cbResetMyTouchTimeout != null) cbResetMyTouchTimeout(); }
        public void callSceneCmd(int _sceneId, int _cmd) { if (cbCallSceneCmd != null) cbCallSceneCmd(_sceneId, _cmd); }
        public void callSequenceCmd(int _seqId, int _cmd) { if (cbCallSequenceCmd != null) cbCallSequenceCmd(_seqId, _cmd); }
        public void onTopAndClearPopups(IQuadContent _quad, int _pos) { if (cbOnTopAndClearPopups != null) cbOnTopAndClearPopups(_quad, _pos); }
        public void onTopEnqueue(IQuadContent _quad, int _priority, int _lease) { if (cbOnTopEnqueue != null) cbOnTopEnqueue(_quad, _priority, _lease); }
        public void onTopDequeue() { if (cbOnTopDequeue != null) cbOnTopDequeue(); }

        public void getArchiv(DateTime _start, int _blockSize, int _blockCount, int[] _keys, int[] _prec,
                              DelegateArchivItemComplete _onItemComplete, DelegateArchivComplete _onComplete)
        {
            // The request is handed to the host unchanged. Results arrive later through
            // _onItemComplete, and the end is signalled by _onComplete.
            if (cbGetArchiv != null) cbGetArchiv(_start, _blockSize, _blockCount, _keys, _prec, _onItemComplete, _onComplete);
        }

        public void getMsgArchiv(int _key, int _count, DelegateMsgArchivComplete _onComplete)
        {
            if (cbGetMsgArchiv != null) cbGetMsgArchiv(_key, _count, _onComplete);
        }

        public void getCamArchiv(int _key, DelegateCamArchivComplete _onComplete)
        {
            if (cbGetCamArchiv != null) cbGetCamArchiv(_key, _onComplete);
        }

        public Uri buildCamArchivPicUrl(int _archKey, int _picKey)
        {
            // Returns null when the host has set no builder, so callers must handle a null Uri.
            return cbBuildCamArchivPicUrl != null ? cbBuildCamArchivPicUrl(_archKey, _picKey) : null;
        }
        #endregion
    }
}
