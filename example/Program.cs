/*
 * Builds a window that holds one AT_Cmd panel over a five-command table and wires it to a
 * SimModule. The panel sends lines through the module's TxString and reads replies through its
 * RxLine. Cmd packs each table row into an at_cmd_info. AddButton lays the buttons along the top
 * row, and each one calls a public panel method: query, set, execute, save to a file, or load a
 * file line by line. The select-all check box and the unselect button are given to the panel
 * through its fields, and PanelTests shows the panel then handles them itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using A600_4G_01_debugger;
using Stubs;

namespace Example
{
    /// <summary>
    /// Does the host program's part: one AT_Cmd panel wired to the stand-in module, with the
    /// select-all controls and buttons that drive the panel's public calls.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Every command gets the same ("OK", "ERROR") list for all three response arguments and
        /// 1000 for each of the three timeouts. Every command also gets class "base", the class the
        /// panel is built with at 71; PanelTests shows that a command whose class does not include
        /// the panel's class gets no box.
        /// </summary>
        static AT_Cmd.at_cmd_info Cmd(string name, string funs, string intro, string[] names, string[] types,
            string[][] para, string[] def)
        {
            string[] rsp = new string[] { "OK", "ERROR" };
            return new AT_Cmd.at_cmd_info(name, funs, names, types, "base", intro,
                rsp, rsp, rsp, 1000, 1000, 1000, para, def, null, true, true);
        }

        /// <summary>
        /// Every button sits at y 10 and is 75 wide, so callers step x by at least 80 to keep them
        /// from overlapping. A null click adds no handler.
        /// </summary>
        static Button AddButton(Form form, string text, int x, EventHandler click)
        {
            Button bt = new Button();
            bt.Text = text;
            bt.Location = new Point(x, 10);
            bt.Width = 75;
            bt.Click += click;
            form.Controls.Add(bt);
            return bt;
        }

        /// <summary>
        /// WinForms, and the Save and Open file dialogs in particular, need a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            string[] none = new string[0];
            // Within each row, the names, types, options and defaults arrays have one entry per
            // parameter. cmdBox gives a "sel" parameter a drop-down of its options and any other
            // type a text box. REBOOT has funs "exe" and no parameters.
            AT_Cmd.at_cmd_info[] cmds = new AT_Cmd.at_cmd_info[]
            {
                Cmd("UART", "inq set", "Serial port", new string[] { "Baud", "Data bits", "Stop bits", "Parity" },
                    new string[] { "sel", "sel", "sel", "sel" },
                    new string[][] { new string[] { "9600", "115200" }, new string[] { "7", "8" }, new string[] { "1", "2" }, new string[] { "NONE", "ODD", "EVEN" } },
                    new string[] { "9600", "8", "1", "NONE" }),
                Cmd("APN", "inq set", "Access point", new string[] { "APN", "User", "Password" },
                    new string[] { "str", "str", "str" }, new string[][] { none, none, none }, new string[] { "internet", "", "" }),
                Cmd("SOCK", "inq set", "Socket", new string[] { "Protocol", "Host", "Port" },
                    new string[] { "sel", "str", "val" }, new string[][] { new string[] { "TCP", "UDP" }, none, none },
                    new string[] { "TCP", "localhost", "8000" }),
                Cmd("HEART", "inq set", "Heartbeat", new string[] { "Data", "Period" },
                    new string[] { "hex", "val" }, new string[][] { none, none }, new string[] { "00", "60" }),
                Cmd("REBOOT", "exe", "Restart", none, none, new string[0][], none),
            };
            // The keys must match the command names, because SimModule answers ERROR for any name
            // it lacks. "str" values are held quoted, as the module prints them. They differ from
            // the table defaults (for example 115200 against 9600), so a Query shows the module's
            // values in place of the defaults.
            SimModule sim = new SimModule(new Dictionary<string, string>
            {
                { "UART", "115200,8,1,NONE" },
                { "APN", "\"cmnet\",\"user\",\"pass\"" },
                { "SOCK", "UDP,\"localhost\",9000" },
                { "HEART", "AA55,30" },
                { "REBOOT", "" },
            });

            Application.EnableVisualStyles();
            Form form = new Form();
            form.Text = "AT commands";
            // Lets the window scroll when the stacked boxes grow past its 600 px height.
            form.AutoScroll = true;
            form.ClientSize = new Size(600, 600);

            // The panel starts at y 45, below the button row.
            AT_Cmd panel = new AT_Cmd(cmds, null, sim.TxString, sim.RxLine, "base");
            panel.Location = new Point(0, 45);
            panel.Width = 580;
            form.Controls.Add(panel);

            CheckBox chk = new CheckBox();
            chk.Text = "Select all";
            chk.Location = new Point(10, 12);
            form.Controls.Add(chk);
            // Per PanelTests, checking this box checks every visible command box, and unchecking
            // any box clears it again.
            panel.chkSelectAll = chk;
            // No click handler is given here; the panel acts on the button once it is assigned.
            panel.btUnSelectAll = AddButton(form, "Unselect all", 120, null);

            // The "" argument is the text sent before "AT+"; DeviceTests shows it passed through
            // as "pwd" in "pwdAT+APN=?".
            AddButton(form, "Query", 200, delegate(object sender, EventArgs e) { panel.showCheckedParas_Inq(""); });
            AddButton(form, "Set", 280, delegate(object sender, EventArgs e) { panel.showCheckedParas_Set(""); });
            AddButton(form, "Execute", 360, delegate(object sender, EventArgs e) { panel.showCheckedParas_Exe(); });
            AddButton(form, "Save", 440, delegate(object sender, EventArgs e)
            {
                SaveFileDialog dlg = new SaveFileDialog();
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Per PanelTests, this is one "AT+NAME=values\r\n" line for each settable
                    // command, joined into a single text.
                    File.WriteAllText(dlg.FileName, panel.AllParasSave());
                }
            });
            AddButton(form, "Load", 520, delegate(object sender, EventArgs e)
            {
                OpenFileDialog dlg = new OpenFileDialog();
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // ReadAllLines strips the line ends, so each line gets "\r\n" back before
                    // ParaLoadToBox, which takes one "AT+" line per call. Its result ("OK", "ERR",
                    // "formetERR" or null) is ignored here.
                    foreach (string line in File.ReadAllLines(dlg.FileName))
                    {
                        panel.ParaLoadToBox(line + "\r\n");
                    }
                }
            });

            Application.Run(form);
        }
    }
}
