/*
 * Tests AT_Cmd's module traffic against a SimModule. The panel sends through TxString, and the
 * module records each line in Received and answers from the values dictionary. The tests keep a
 * reference to that same dictionary, so they can read what a set stored. They can also remove a
 * key so that the module answers ERROR for that command. xUnit builds a fresh instance for each
 * test, so the values, the table and the panel start unchanged every time.
 */
using System.Collections.Generic;
using System.Threading;
using A600_4G_01_debugger;
using Stubs;
using UartControl;
using Xunit;

namespace Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// SimModule stores this dictionary object itself, so changes made on either side are
        /// visible to the other. UART has three fields to match Table's three-parameter UART.
        /// </summary>
        Dictionary<string, string> values = new Dictionary<string, string>
        {
            { "UART", "115200,7,EVEN" },
            { "APN", "\"iot\",\"me\"" },
            { "HEART", "FF00,2" },
            { "REBOOT", "" },
        };
        AT_Cmd.at_cmd_info[] cmds = Table.Cmds();
        SimModule sim;
        AT_Cmd panel;

        public DeviceTests()
        {
            sim = new SimModule(values);
            // With class "base" the boxes are UART, APN, HEART and REBOOT, at indices 0 to 3.
            panel = new AT_Cmd(cmds, null, sim.TxString, sim.RxLine, "base");
        }

        [Fact]
        public void ParaInqParsesEachTypeOfField()
        {
            Assert.Equal(new[] { "115200", "7", "EVEN" }, panel.para_Inq(panel.cmdSearch("UART"), ""));
            Assert.Equal(new[] { "FF00", "2" }, panel.para_Inq(panel.cmdSearch("HEART"), ""));
            Assert.Equal(new[] { "iot", "me" }, panel.para_Inq(panel.cmdSearch("APN"), "pwd"));
            // The third line sent, an inquiry: the "pwd" prefix, then "AT+", the name and "=?".
            Assert.Equal("pwdAT+APN=?\r\n", sim.Received[2]);

            values.Remove("UART");
            // An ERROR answer gives null rather than an array.
            Assert.Null(panel.para_Inq(panel.cmdSearch("UART"), ""));
        }

        [Fact]
        public void ShowCheckedParasInqFillsCheckedBoxes()
        {
            string[] got = null;
            // The callback is set on the table entry the panel was built from, and it receives the
            // parsed inquiry values.
            cmds[0].inq_cb = delegate(string[] sender) { got = sender; return null; };
            Table.Box(panel, 0).select.Checked = true;
            Table.Box(panel, 1).select.Checked = true;

            panel.showCheckedParas_Inq("");

            Assert.Equal("115200", Table.Box(panel, 0).Cpara[0].Text);
            Assert.Equal("EVEN", Table.Box(panel, 0).Cpara[2].Text);
            Assert.Equal("iot", Table.Box(panel, 1).Tpara[0].Text);
            // HEART was not checked, so its box keeps the default AB01.
            Assert.Equal("AB01", Table.Box(panel, 2).Tpara[0].Text);
            Assert.Equal(new[] { "115200", "7", "EVEN" }, got);
        }

        [Fact]
        public void AllParasInqFillsEveryInqCommandAndCountsOn()
        {
            values.Remove("HEART");
            // A timeout of 0 starts no timer, so only the worker's FormClose closes the dialog.
            DialogForm form = new DialogForm(0);
            int tcnt = 0;
            Thread th = new Thread(delegate()
            {
                // Before the handle exists InvokeRequired is false, so FormClose would close the
                // form on this thread instead of through Invoke.
                while (!form.IsHandleCreated)
                {
                }
                tcnt = panel.AllParas_Inq(form, 3, 10, "");
                new ControlUpdate().FormClose(form);
            });
            th.Start();
            form.ShowDialog();
            th.Join();

            Assert.Equal(5, tcnt);
            Assert.Equal(50, form.progress.Value);
            Assert.Equal("7", Table.Box(panel, 0).Tpara[1].Text);
            Assert.Equal("me", Table.Box(panel, 1).Tpara[1].Text);
            // HEART was removed from the module, so its inquiry fails and err_AllParas names it by
            // its Introduction.
            Assert.Contains("HEART intro", panel.err_AllParas);
        }

        [Fact]
        public void ParaSetSendsTheLineAndTheModuleTakesIt()
        {
            // The "str" values go out quoted, and SimModule stores the text after "=" unchanged.
            Assert.True(panel.para_Set(panel.cmdSearch("APN"), new[] { "a", "b" }, "pwd"));
            Assert.Equal("pwdAT+APN=\"a\",\"b\"\r\n", sim.Received[0]);
            Assert.Equal("\"a\",\"b\"", values["APN"]);

            values.Remove("UART");
            // An ERROR answer makes para_Set return false.
            Assert.False(panel.para_Set(panel.cmdSearch("UART"), new[] { "9600", "8", "NONE" }, ""));
        }

        [Fact]
        public void ShowCheckedParasSetSendsOnlyCheckedBoxes()
        {
            Table.Box(panel, 0).select.Checked = true;
            Table.Box(panel, 0).Cpara[0].Text = "9600";
            Table.Box(panel, 2).Tpara[0].Text = "0000";

            panel.showCheckedParas_Set("");

            // Only the checked UART is sent: 9600 from the edited drop-down, 8 and NONE from its
            // defaults. HEART's edit to 0000 is not sent because its box is unchecked.
            Assert.Equal("9600,8,NONE", values["UART"]);
            Assert.Equal("FF00,2", values["HEART"]);
        }

        [Fact]
        public void ExeSendsOnlyCommandsWithExe()
        {
            Table.Box(panel, 0).select.Checked = true;
            Table.Box(panel, 3).select.Checked = true;

            panel.showCheckedParas_Exe();
            // UART is checked but its funs has no "exe", so only REBOOT's line goes out.
            Assert.Equal(new[] { "AT+REBOOT\r\n" }, sim.Received);

            Assert.False(panel.cmd_Exe(panel.cmdSearch("UART")));
            Assert.True(panel.cmd_Exe(panel.cmdSearch("REBOOT")));
            // One REBOOT from 492 plus one from 496; the UART call sent nothing.
            Assert.Equal(2, sim.Received.Count);
        }
    }
}
