/*
 * Turns string identifiers into integer IDs while keeping a running sequence ahead of every
 * numeric ID seen.
 */
using System;

namespace de.welvavia.config_framework.Core.Util
{
    public static class ItemUtils
    {
        public static int GetCommonID(string identifier, ref int sequence)
        {
            int id;
            // With sequence 5, "12" returns 12 and sets sequence to 13, "3" returns 3 and leaves
            // it at 5, and "abc" returns 5 and advances it to 6. Repeated IDs are not detected.
            if (Int32.TryParse(identifier, out id))
            {
                if (id >= sequence)
                {
                    sequence = id + 1;
                }
            }
            else
            {
                id = sequence++;
            }

            return id;
        }
    }
}
