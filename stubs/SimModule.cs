// Stand-in for the serial port and the 4G module behind it: these machines have no module, so this
// class keeps the module's parameter values and answers AT command lines the way the panel reads
// them. Its TxString and RxLine are handed to AT_Cmd as UartTxString and UartRxLine.
using System.Collections.Generic;
using System.Threading;

namespace Stubs
{
    public class SimModule
    {
        /// <summary>
        /// Every line written to the module, in order.
        /// </summary>
        public List<string> Received = new List<string>();
        /// <summary>
        /// Command name to parameter text as the module prints it, e.g. "UART" to 115200,8,1,NONE.
        /// </summary>
        Dictionary<string, string> values;
        string pending = "";

        public SimModule(Dictionary<string, string> values)
        {
            this.values = values;
        }

        /// <summary>
        /// Takes one line and prepares its answer. Text before "AT+" (an atpwd) is not checked.
        /// </summary>
        public int TxString(string str)
        {
            Received.Add(str);
            string line = str.Substring(str.IndexOf("AT+") + 3).TrimEnd('\r', '\n');
            string name = line;
            int eq = line.IndexOf('=');
            if (eq >= 0)
            {
                name = line.Substring(0, eq);
            }
            if (!values.ContainsKey(name))
            {
                pending += "\r\nERROR\r\n";
            }
            else if (line.EndsWith("=?"))
            {
                pending += "\r\n+" + name + ":" + values[name] + "\r\n\r\nOK\r\n";
            }
            else
            {
                if (eq >= 0)
                {
                    values[name] = line.Substring(eq + 1);
                }
                pending += "\r\nOK\r\n";
            }
            return str.Length;
        }

        /// <summary>
        /// Returns the whole pending answer when one of endflg is in it; otherwise waits timeout
        /// ms first and returns what there is ("" when nothing).
        /// </summary>
        public string RxLine(string[] endflg, int timeout)
        {
            bool found = false;
            foreach (string flg in endflg)
            {
                found |= pending.IndexOf(flg) >= 0;
            }
            if (!found)
            {
                Thread.Sleep(timeout);
            }
            string ret = pending;
            pending = "";
            return ret;
        }
    }
}
