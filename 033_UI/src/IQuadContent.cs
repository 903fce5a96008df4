/*
 * Contract for a content module: it is initialized with an id and title, receives project,
 * user-defined and design data as byte arrays, runs on a Canvas, is shown at a position and
 * cleared, and is notified of broadcasts, aborts, halts and configuration state.
 */
using System;
using System.Windows.Controls;

namespace dalnetix
{
    public interface IQuadContent
    {
        int _id { get; set; }
        string _title { get; set; }

        void init(int _id, string _title);
        void onProjectData(Byte[] _data);
        void onUserDefData(Byte[] _data);
        void onDesignData(Byte[] _data);

        void run(Canvas _display);
        void show(int _pos);
        void clear();

        void onBroadcast(string _key, string _value);
        void onAbortAction();
        void onHaltPlugin();
        void onSetConfigState(bool _state);
    }
}
