/*
 * Tests AT_Cmd with null send and receive delegates, so only building, show and hide, selection,
 * lookup and save or load are exercised. Table supplies a five-command table in which SOCK is the
 * only command outside class "base". It also has helpers that reach the panel's boxes and pump the
 * message loop. Parallel test runs are turned off for the whole assembly, so these tests and
 * DeviceTests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using A600_4G_01_debugger;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public static class Table
    {
        /// <summary>
        /// The Introduction is the name plus " intro", the timeouts are 3000, and show is passed
        /// through. getBoxDefShowState reports that flag, so APN, built with false, reads false.
        /// </summary>
        static AT_Cmd.at_cmd_info Cmd(string name, string funs, string class_f, string[] names, string[] types,
            string[][] para, string[] def, bool show)
        {
            string[] rsp = new[] { "OK", "ERROR" };
            return new AT_Cmd.at_cmd_info(name, funs, names, types, class_f, name + " intro",
                rsp, rsp, rsp, 3000, 3000, 3000, para, def, null, show, true);
        }

        /// <summary>
        /// UART, APN, HEART and REBOOT are of class "base"; SOCK is of "net" only.
        /// </summary>
        public static AT_Cmd.at_cmd_info[] Cmds()
        {
            string[] none = new string[0];
            // HEART's class "base,net" includes base, so it gets a box; SOCK's "net" does not.
            return new[]
            {
                Cmd("UART", "inq set", "base", new[] { "baud", "bits", "parity" }, new[] { "sel", "val", "sel" },
                    new[] { new[] { "9600", "115200" }, none, new[] { "NONE", "EVEN" } }, new[] { "9600", "8", "NONE" }, true),
                Cmd("APN", "inq set", "base", new[] { "apn", "user" }, new[] { "str", "str" },
                    new[] { none, none }, new[] { "cmnet", "u" }, false),
                Cmd("SOCK", "inq set", "net", new[] { "host", "port" }, new[] { "str", "val" },
                    new[] { none, none }, new[] { "localhost", "80" }, true),
                Cmd("HEART", "inq set", "base,net", new[] { "data", "mode" }, new[] { "hex", "sel" },
                    new[] { none, new[] { "1", "2" } }, new[] { "AB01", "1" }, true),
                Cmd("REBOOT", "exe", "base", none, none, new string[0][], none, true),
            };
        }

        /// <summary>
        /// Casts the panel's nth control, which assumes Controls holds only the command boxes in
        /// table order. Index 2 is therefore HEART, because SOCK is skipped.
        /// </summary>
        public static cmdBox Box(AT_Cmd panel, int n)
        {
            return (cmdBox)panel.Controls[n];
        }

        /// <summary>
        /// Pumps the message loop until done holds, so the panel's 100 ms timer can tick.
        /// </summary>
        public static void Pump(Func<bool> done)
        {
            // Gives up after 5 seconds, and the final assert then fails the test.
            DateTime end = DateTime.Now.AddSeconds(5);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done());
        }
    }

    public class PanelTests
    {
        /// <summary>
        /// A new panel for each test, with class "base".
        /// </summary>
        AT_Cmd panel = new AT_Cmd(Table.Cmds(), null, null, null, "base");

        [Fact]
        public void BuildsOneBoxPerClassCommandStackedInTableOrder()
        {
            Assert.Equal(4, panel.Controls.Count);
            Assert.Equal(4, panel.nuClassCmds);
            // Only the four commands of class base, in table order.
            Assert.Equal(new[] { "UART", "APN", "HEART", "REBOOT" }, panel.getClassCmdNames());
            Assert.Equal(new[] { "UART intro", "APN intro", "HEART intro", "REBOOT intro" }, panel.getClassCmdIntroductions());
            // The boxes stack from top 5 with a gap of 2, and the panel's Height ends 2 below the
            // last box.
            int top = 5;
            for (int n = 0; n < 4; n++)
            {
                Assert.Equal(top, Table.Box(panel, n).Top);
                top += Table.Box(panel, n).Height + 2;
            }
            Assert.Equal(top, panel.Height);
            Assert.Equal("115200", Table.Box(panel, 0).Cpara[0].Items[1]);
            Assert.Equal("9600", Table.Box(panel, 0).Cpara[0].Text);
            // UART's second parameter is "val", so it sits in Tpara[1] and Cpara[1] is never
            // created.
            Assert.Equal("8", Table.Box(panel, 0).Tpara[1].Text);
            Assert.Equal("cmnet", Table.Box(panel, 1).Tpara[0].Text);
            Assert.Equal("HEART intro", Table.Box(panel, 2).select.Text);
        }

        [Fact]
        public void HidingABoxMovesTheNextUpAndShowingBringsItBack()
        {
            cmdBox apn = Table.Box(panel, 1), heart = Table.Box(panel, 2);
            int apnTop = apn.Top, heartTop = heart.Top, height = panel.Height;

            // The state changes at once, but the boxes are laid out again on the panel's timer, so
            // the test pumps the loop until APN is hidden.
            panel.cmdBoxUnShow("APN");
            Assert.False(panel.getCmdBoxShowState("APN"));
            Assert.False(panel.getBoxNowShowState("APN"));
            Table.Pump(() => !apn.Visible);
            Assert.Equal(apnTop, heart.Top);
            // The panel shrinks by APN's height plus its gap of 2.
            Assert.Equal(height - apn.Height - 2, panel.Height);

            panel.cmdBoxShow("APN");
            Table.Pump(() => apn.Visible);
            Assert.Equal(heartTop, heart.Top);
            Assert.Equal(height, panel.Height);
            Assert.True(panel.getBoxNowShowState("APN"));

            // The default state comes from the table's show flag, not from whether the box is
            // showing now.
            Assert.False(panel.getBoxDefShowState("APN"));
            Assert.True(panel.getBoxDefShowState("UART"));
            // For an unknown name, getCmdBoxShowState reads false and both other getters read
            // true.
            Assert.False(panel.getCmdBoxShowState("NOPE"));
            Assert.True(panel.getBoxNowShowState("NOPE"));
            Assert.True(panel.getBoxDefShowState("NOPE"));

            // Once the panel is disposed its timer no longer lays the boxes out.
            panel.Dispose();
            // After Dispose the timer lays out nothing more, so APN stays visible.
            panel.cmdBoxUnShow("APN");
            for (int n = 0; n < 30; n++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(apn.Visible);
        }

        [Fact]
        public void SelectAllChecksVisibleBoxesAndUnselectClearsThem()
        {
            CheckBox chk = new CheckBox();
            Button bt = new Button();
            panel.chkSelectAll = chk;
            panel.btUnSelectAll = bt;
            panel.cmdBoxUnShow("HEART");
            // HEART is hidden before select-all is checked.
            Table.Pump(() => !Table.Box(panel, 2).Visible);

            chk.Checked = true;
            Assert.True(Table.Box(panel, 0).select.Checked);
            Assert.True(Table.Box(panel, 3).select.Checked);
            // Hidden boxes are not checked by select-all.
            Assert.False(Table.Box(panel, 2).select.Checked);

            Table.Box(panel, 1).select.Checked = false;
            // Clearing any box clears select-all, but the other boxes stay checked.
            Assert.False(chk.Checked);
            Assert.True(Table.Box(panel, 0).select.Checked);

            bt.PerformClick();
            Assert.False(Table.Box(panel, 0).select.Checked);
            Assert.False(Table.Box(panel, 3).select.Checked);
        }

        [Fact]
        public void LooksUpCommandsByName()
        {
            Assert.Equal("APN intro", panel.cmdSearch("APN").Introduction);
            // An unknown name returns an entry whose Name is null, not a null entry.
            Assert.Null(panel.cmdSearch("NOPE").Name);
            // True for SOCK although it has no box, so isCmdInThis finds names that have no box in
            // this panel.
            Assert.True(panel.isCmdInThis("SOCK"));
            Assert.False(panel.isCmdInThis("NOPE"));
        }

        [Fact]
        public void SavesSettableCommandsAsAtLines()
        {
            // Only commands with "set" are saved: REBOOT is exe-only and SOCK has no box. "str"
            // values are quoted, while "sel", "val" and "hex" values are bare.
            string[] lines = { "AT+UART=9600,8,NONE\r\n", "AT+APN=\"cmnet\",\"u\"\r\n", "AT+HEART=AB01,1\r\n" };
            Assert.Equal(string.Concat(lines), panel.AllParasSave());
            Assert.Equal(lines, panel.AllParasSaveNet());

            // REBOOT is checked but cannot be set, so only APN's line is saved.
            Table.Box(panel, 1).select.Checked = true;
            Table.Box(panel, 3).select.Checked = true;
            Table.Box(panel, 1).Tpara[1].Text = "me";
            Assert.Equal("AT+APN=\"cmnet\",\"me\"\r\n", panel.AllCheckedParasSave());
            Assert.Equal(new List<string> { "AT+APN=\"cmnet\",\"me\"\r\n" }, panel.AllCheckedParasSaveNet());
        }

        [Fact]
        public void LoadsASavedLineIntoAnotherPanel()
        {
            Table.Box(panel, 0).Cpara[0].Text = "115200";
            Table.Box(panel, 0).Tpara[1].Text = "7";
            // The first saved line is UART's, carrying the 115200 and 7 just typed, and the "\n"
            // removed by Split is added back.
            string line = panel.AllParasSave().Split('\n')[0] + "\n";
            AT_Cmd other = new AT_Cmd(Table.Cmds(), null, null, null, "base");

            Assert.Equal("OK", other.ParaLoadToBox(line));
            Assert.Equal("115200", Table.Box(other, 0).Cpara[0].Text);
            Assert.Equal("7", Table.Box(other, 0).Tpara[1].Text);

            // A line without "AT+" gives "formetERR", a command outside this panel gives "ERR",
            // and an unclosed quote gives null.
            Assert.Equal("formetERR", other.ParaLoadToBox("UART=9600,8,NONE\r\n"));
            Assert.Equal("ERR", other.ParaLoadToBox("AT+SOCK=\"h\",1\r\n"));
            Assert.Null(other.ParaLoadToBox("AT+APN=\"cmnet\r\n"));
            Assert.Equal("OK", other.ParaLoadToBox("AT+HEART=CD02,10\r\n"));
            Assert.Equal("CD02", Table.Box(other, 2).Tpara[0].Text);
            // 10 is not among HEART's mode options ("1", "2"); the test only checks that the box
            // no longer shows the default 1.
            Assert.NotEqual("1", Table.Box(other, 2).Cpara[1].Text);
        }
    }
}
