/*
 * Turns one multicast text message made of ampersand-separated key=value pairs into a
 * MieleMessage. Known keys fill the matching fields, and numeric fields fall back to zero when
 * they do not parse. The presence of an action key marks the message as needing a refresh, and the
 * presence of a typeAtr key marks it as needing a notification.
 */
using System;
using System.Net.Sockets;
using Selsatia.QuadClient.Framework.Net;

namespace Selsatia.QuadClient.Plugins.Miele.Net
{
    public sealed class MieleMulticastReceiver : MulticastReceiver<MieleMessage>
    {
        #region Constructors
        public MieleMulticastReceiver()
        { }
        #endregion

        #region Methods
        public override MieleMessage Parse(string message)
        {
            MieleMessage miele = null;

            // id=22017.10036&type=22017&action=MieleProgramId&value=120&group=Programstart
            // id=22017.10036&type=22017&typeAtr=MieleStoerung&svar=0&value=0&group=ALARM
            // id=1652215&type=MieleHausgeraeteAufZeitSchalten&action=0&value=144&group=
            string[] infos = message.Split(new char[] { '&' });
            // String.Split always returns at least one element, so this test always passes. Any
            // non-null message therefore yields a MieleMessage, even one with no recognised keys;
            // a null message already fails at Split.
            if (infos.Length > 0)
            {
                miele = new MieleMessage();
                foreach (string info in infos)
                {
                    // Only the first two pieces are used, so a value containing '=' is cut at that
                    // character, and a piece without '=' is skipped. Keys are matched
                    // case-sensitively, and unknown keys are ignored.
                    string[] splitted = info.Split(new char[] { '=' });
                    if (splitted.Length > 1)
                    {
                        string key = splitted[0];
                        string value = splitted[1];

                        switch (key)
                        {
                            case "id":
                                // Keeps the part after the first dot: "22017.10036" gives 10036.
                                // An id with no dot, such as "1652215", or a non-numeric part
                                // gives 0.
                                string[] ids = value.Split(new char[] { '.' });
                                int id = 0;

                                if (ids.Length > 1)
                                {
                                    int.TryParse(ids[1], out id);
                                }

                                miele.ID = id;
                                break;
                            case "type":
                                miele.Type = value;
                                break;
                            case "action":
                                miele.Action = value;
                                // A value from Split is never null, so any action key, even an
                                // empty "action=", sets RequiresRefresh.
                                miele.RequiresRefresh = miele.Action != null;
                                break;
                            case "svar":
                                miele.Property = value;
                                break;
                            case "value":
                                long val = 0;
                                // TryParse leaves 0 on failure, so "value=" gives 0; the first
                                // sample above yields Value 120.
                                long.TryParse(value, out val);

                                miele.Value = val;
                                break;
                            case "group":
                                miele.Group = value;
                                break;
                            case "typeAtr":
                                miele.Attribute = value;
                                // As with action, any typeAtr key sets RequiresNotification. For
                                // the second sample this gives Attribute "MieleStoerung" and
                                // Property "0".
                                miele.RequiresNotification = miele.Attribute != null;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            return miele;
        }
        #endregion
    }
}
