using System;

namespace de.welvavia.config_lib
{
    /// <summary> The program's log: Msg for what was done (standard output), Error for faults (error output). </summary>
    public class CLog
    {
        public static readonly CLog Msg = new CLog(false);
        public static readonly CLog Error = new CLog(true);

        private bool myError;

        private CLog(bool _error)
        {
            myError = _error;
        }

        public void Log(string _msg)
        {
            if (myError)
                Console.Error.WriteLine("ERROR " + _msg);
            else
                Console.WriteLine(_msg);
        }
    }
}
