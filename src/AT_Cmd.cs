/*
 * Shows one editable box per AT command whose category string contains this panel's class_f, and
 * runs those commands over a serial link through send and receive-line delegates supplied by the
 * owner. The command table is fixed at construction. defaultInit builds the boxes, and the arrays
 * cmdboxs, f_show and tf_show stay index-aligned with At_Cmds, holding null boxes for commands
 * outside the class. A 100 ms timer re-lays out the boxes when shift or an f_show flag changes,
 * and attaches the select-all checkbox and unselect button once the owner assigns them. Queries
 * and sets run on a worker thread behind a modal progress dialog and parse replies into the boxes,
 * while the save methods turn box contents into AT lines that ParaLoadToBox can read back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace A600_4G_01_debugger
{
    public class AT_Cmd : UserControl
    {
        /// <summary>
        /// Static description of one AT command: how it is sent, which reply marks success, how
        /// long to wait for it and how its parameters are shown.
        /// </summary>
        public struct at_cmd_info
        {
            public string Name;
            /// <summary>
            /// Checked by substring for "inq", "set" and "exe"; a command is queried in bulk, set
            /// or executed only when the matching word appears.
            /// </summary>
            public string funs;
            /// <summary>
            /// Its length drives the set and save loops, so it must match paratype and para in
            /// length.
            /// </summary>
            public string[] paraNames;
            public string[][] para;//每个参数值的选项

            /// <summary>
            /// The code also handles "str", which is quoted with double quotes when sent and saved;
            /// any other unlisted type is written raw and is never parsed back from a reply.
            /// </summary>
            public string[] paratype;//参数类型 val hex sel

            /// <summary>
            /// Matched by substring against the panel's class_f, so one command can belong to
            /// several panels; for example "uart,net" is picked up by a panel whose class_f is
            /// "net".
            /// </summary>
            public string class_f;
            public string Introduction;
            /// <summary>
            /// Passed to rxLine as end markers; a reply counts as success only if it contains
            /// element 0, so each array used needs at least one entry.
            /// </summary>
            public string[] shouldRsp_inq;
            public string[] shouldRsp_set;
            public string[] shouldRsp_exe;
            /// <summary>
            /// Timeouts handed to rxLine; the query and set dialogs also add them up over the
            /// selected commands for their own timeout.
            /// </summary>
            public int outtime_inq;
            public int outtime_set;
            public int outtime_exe;

            /// <summary>
            /// Initial box values, handed to the box once when it is built.
            /// </summary>
            public string[] defaultPara;


            public delegate object inq_cb_t(string[] sender);
            /// <summary>
            /// Called with the parsed values after a successful query has filled the box; its
            /// return value is ignored.
            /// </summary>
            public inq_cb_t inq_cb;

            /// <summary>
            /// Reported only by getBoxDefShowState; every box still starts visible.
            /// </summary>
            public bool show_f;

            /// <summary>
            /// Required for a command to be included by the Net save methods; other set commands
            /// are reported in a message box and skipped.
            /// </summary>
            public bool iotcfg_f;
            public at_cmd_info(string _Name, string _funs, string[] _paraNames, string[] _paratype,
                string _class_f,
                string _Introduction,
                string[] _shouldRsp_inq, string[] _shouldRsp_set, string[] _shouldRsp_exe,
                int _outtime_inq, int _outtime_set, int _outtime_exe,
                string[][] _para,
                string[] _defaultPara, inq_cb_t _inq_cb, bool _show_f, bool _iotcfg_f
                )
            {
                Name = _Name;
                funs = _funs;
                paraNames = _paraNames;
                para = _para;
                paratype = _paratype;
                class_f = _class_f;
                Introduction = _Introduction;
                shouldRsp_inq = _shouldRsp_inq;
                shouldRsp_set = _shouldRsp_set;
                shouldRsp_exe = _shouldRsp_exe;
                outtime_inq = _outtime_inq;
                outtime_set = _outtime_set;
                outtime_exe = _outtime_exe;
                defaultPara = _defaultPara;
                inq_cb = _inq_cb;
                show_f = _show_f;
                iotcfg_f = _iotcfg_f;
            }
        };

        /// <summary>
        /// Serial link delegates supplied by the owner. rxLine gets the end markers and a timeout,
        /// and its result is searched with IndexOf, so it must not return null.
        /// </summary>
        public delegate void UartTxBytes(byte[] bytes, int cnt);
        public delegate byte[] UartRxBytes(byte[] bytes, int cnt);
        public delegate int UartTxString(string str);
        public delegate string UartRxLine(string[] endflg, int timeout);

        //uart port event
        public UartTxBytes txBytes;
        public UartTxString txString;
        public UartRxLine rxLine;

        /// <summary>
        /// Category filter; every loop skips commands whose class_f does not contain this string.
        /// An empty filter matches every command, because IndexOf of an empty string returns 0.
        /// </summary>
        public string class_f;
        /// <summary>
        /// Left and right margin in pixels. The owner may change it at any time; the timer re-lays
        /// out the boxes when it differs from t_shift, the last applied value.
        /// </summary>
        public int shift = 10;
        int t_shift = 10;
        private at_cmd_info[] At_Cmds;
        /// <summary>
        /// Same index as At_Cmds; entries for commands outside the class are null, so each access
        /// is preceded by the class check.
        /// </summary>
        private cmdBox[] cmdboxs;
        /// <summary>
        /// Wanted visibility per command, set by the owner or by cmdBoxShow and cmdBoxUnShow;
        /// tf_show holds the values last applied to the layout.
        /// </summary>
        public bool[] f_show;
        private bool[] tf_show;
        /// <summary>
        /// Assigned by the owner after construction; the timer attaches their handlers the first
        /// time it sees them non-null.
        /// </summary>
        public CheckBox chkSelectAll = null;
        public Button btUnSelectAll = null;

        /// <summary>
        /// Count of commands in this class, computed once in defaultInit and used to size the
        /// arrays returned by getClassCmdNames and getClassCmdIntroductions.
        /// </summary>
        public int nuClassCmds = 0;

        /// <summary>
        /// Stacks the visible class boxes from y=5 with 2 px gaps, each as wide as the panel minus
        /// both margins, and hides boxes whose f_show is false. With the designer width 389 and
        /// shift 10 each box is 369 px wide. The panel height becomes the last visible box's bottom
        /// plus 2; when no box is visible the height is left as it is.
        /// </summary>
        void AT_Cmd_sizeChanged(object sender, EventArgs e)
        {
            int top = 5;
            int lastn = -1;

            for (int i = 0; i < At_Cmds.Length; i++)
            {
                // Commands outside the class have null boxes, so this check must come before any
                // box is touched.
                if ((At_Cmds[i].class_f.IndexOf(class_f) < 0))
                {
                    continue;
                }
                if (f_show[i] == false)
                {
                    cmdboxs[i].Visible = false;
                    continue;
                }

                lastn = i;
                cmdboxs[i].Visible = true;

                cmdboxs[i].Location = new Point(shift, top);
                cmdboxs[i].Width = this.Width - shift * 2;

                top += cmdboxs[i].Height + 2;
            }
            if (lastn < 0)
            {
                return;
            }

            this.Height = cmdboxs[lastn].Location.Y + cmdboxs[lastn].Height + 2;
        }

        /// <summary>
        /// Only checking acts; unchecking leaves the boxes alone, so when clearing one box clears
        /// this checkbox the other boxes keep their selection.
        /// </summary>
        void chkSelectAll_selectChanged(object sender, EventArgs e)
        {
            if (chkSelectAll.Checked)
            {
                seleteAll();
            }
        }
        /// <summary>
        /// Clears the select-all checkbox as soon as any single box is unchecked.
        /// </summary>
        void cmdboxs_selectChanged(object sender, EventArgs e)
        {
            if ((sender as CheckBox).Checked == false)
            {
                if (chkSelectAll != null)
                {
                    chkSelectAll.Checked = false;
                }
            }
        }
        /// <summary>
        /// Builds the boxes for this class in the same order and with the same 2 px spacing as
        /// AT_Cmd_sizeChanged, and fills them with defaultPara.
        /// </summary>
        void defaultInit()
        {
            int top = 5;
            int lastn = -1;

            // All three arrays are sized to the whole command table so their indexes stay aligned
            // with At_Cmds.
            cmdboxs = new cmdBox[At_Cmds.Length];
            f_show = new bool[At_Cmds.Length];
            tf_show = new bool[At_Cmds.Length];
            //生成命令框
            for (int i = 0; i < At_Cmds.Length; i++)
            {
                // Every command starts visible whatever its show_f; f_show and tf_show start equal
                // so the first timer tick finds nothing to re-lay out.
                f_show[i] = true;
                tf_show[i] = true;
                //根据class来生成
                if ((At_Cmds[i].class_f.IndexOf(class_f) < 0))
                {
                    cmdboxs[i] = null;
                    continue;
                }
                // Counted here so the name and introduction lists can be sized to match.
                nuClassCmds++;
                lastn = i;
                cmdboxs[i] = new cmdBox(At_Cmds[i].Introduction, At_Cmds[i].funs, At_Cmds[i].paraNames, At_Cmds[i].paratype, At_Cmds[i].para);
                cmdboxs[i].Parent = this;

                cmdboxs[i].Location = new Point(shift, top);
                // Uses the panel width set by InitializeComponent, which is why the constructor
                // runs that first.
                cmdboxs[i].Width = this.Width - shift * 2;
                cmdboxs[i].cmdBoxValueInit(At_Cmds[i].defaultPara);

                // Lets an unchecked box clear the select-all checkbox.
                cmdboxs[i].select.CheckedChanged += new EventHandler(cmdboxs_selectChanged);
                top += cmdboxs[i].Height + 2;
            }
            //刷新控件高度
            if (lastn >= 0)
            {
                this.Height = cmdboxs[lastn].Location.Y + cmdboxs[lastn].Height + 2;
            }

            //重绘操作
            this.SizeChanged += new EventHandler(AT_Cmd_sizeChanged);
        }
        /// <summary>
        /// Runs every 100 ms on the UI thread and polls for changes the owner makes by assigning
        /// public fields, since shift, f_show, chkSelectAll and btUnSelectAll raise no events of
        /// their own.
        /// </summary>
        private void shift_changed_tmr_cb(object sender, EventArgs e)
        {
            if (shift != t_shift)
            {
                t_shift = shift;
                AT_Cmd_sizeChanged(sender, e);
            }
            // Each changed f_show flag triggers a full re-layout; several changes in one tick
            // cause several passes, each applying all current flags.
            for (int i = 0; i < At_Cmds.Length; i++)
            {
                if ((At_Cmds[i].class_f.IndexOf(class_f) < 0))
                {
                    cmdboxs[i] = null;
                    continue;
                }
                if (tf_show[i] != f_show[i])
                {
                    tf_show[i] = f_show[i];
                    AT_Cmd_sizeChanged(sender, e);
                }
            }

            // The _null flags make sure each handler is attached once even though the timer keeps
            // ticking.
            if ((chkSelectAll != null) && (chkSelectAll_null))
            {
                chkSelectAll.CheckedChanged += new EventHandler(chkSelectAll_selectChanged);
                chkSelectAll_null = false;
            }
            if ((btUnSelectAll != null) && (btunSelectAll_null))
            {
                btUnSelectAll.Click += new EventHandler(btUnSelectAll_Click);
                btunSelectAll_null = false;
            }
        }
        private void btUnSelectAll_Click(object sender, EventArgs e)
        {
            unSeleteAll();
        }

        /// <summary>
        /// Helper the worker threads call to change dialog and box controls; one instance is shared
        /// by all request methods.
        /// </summary>
        UartControl.ControlUpdate update = new UartControl.ControlUpdate();
        bool chkSelectAll_null = true;
        bool btunSelectAll_null = true;

        /// <summary>
        /// Error text collected by AllParas_Inq. It only grows across calls and is not cleared in
        /// this class, so the caller reads and resets it.
        /// </summary>
        public string err_AllParas = "";

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent must run before defaultInit because box widths come from this.Width.
        /// The delegates are stored afterwards, which works because building the boxes sends
        /// nothing.
        /// </summary>
        public AT_Cmd(at_cmd_info[] cmds, 
            UartTxBytes tb_cb,
            UartTxString ts_cb,
            UartRxLine rl_cb,
            string _class_f)
        {
            InitializeComponent();

            At_Cmds = cmds;
            class_f = _class_f;

            defaultInit();

            txBytes = tb_cb;
            txString = ts_cb;
            rxLine = rl_cb;

            // The timer belongs to components, so Dispose stops it.
            components = new System.ComponentModel.Container();
            System.Windows.Forms.Timer tmr = new System.Windows.Forms.Timer(components);
            tmr.Interval = 100;
            tmr.Tick += new EventHandler(shift_changed_tmr_cb);
            tmr.Start();
        }
        /// <summary>
        /// Looks up show_f by name across the whole table, not only this class; an unknown name
        /// yields true.
        /// </summary>
        public bool getBoxDefShowState(string name)
        {
            for (int i = 0; i < At_Cmds.Length; i++)
            {
                if (name == At_Cmds[i].Name)
                {
                    return At_Cmds[i].show_f;
                }
            }
            return true;
        }
        /// <summary>
        /// Returns the current f_show flag of the first command with that name, or true for an
        /// unknown name; getCmdBoxShowState does the same but returns false for an unknown name.
        /// </summary>
        public bool getBoxNowShowState(string name)
        {
            for (int i = 0; i < At_Cmds.Length; i++)
            {
                if (name == At_Cmds[i].Name)
                {
                    return f_show[i];
                }
            }

            return true;
        }
        /// <summary>
        /// Walks the table with the same class filter defaultInit used, so exactly nuClassCmds
        /// entries are written, in table order.
        /// </summary>
        public string[] getClassCmdNames()
        {
            string[] ret = new string[nuClassCmds];

            int id = 0;
            for (int i = 0; i < At_Cmds.Length; i++)
            {
                if ((At_Cmds[i].class_f.IndexOf(class_f) < 0))
                {
                    continue;
                }
                ret[id++] = At_Cmds[i].Name;
            }
            return ret;
        }
        /// <summary>
        /// Checks the whole table by exact name and ignores class_f, so it is true even for
        /// commands this panel has no box for.
        /// </summary>
        public bool isCmdInThis(string cmd)
        {
            for (int i = 0; i < At_Cmds.Length; i++)
            {
                if (cmd == At_Cmds[i].Name)
                {
                    return true;
                }
            }
            return false;
        }
        public string[] getClassCmdIntroductions()
        {
            string[] ret = new string[nuClassCmds];

            int id = 0;
            for (int i = 0; i < At_Cmds.Length; i++)
            {
                if ((At_Cmds[i].class_f.IndexOf(class_f) < 0))
                {
                    continue;
                }
                ret[id++] = At_Cmds[i].Introduction;
            }
            return ret;
        }

        /// <summary>
        /// Returns a copy of the first matching entry. With no match it returns a default struct
        /// whose Name and arrays are null, so callers check Name before using it.
        /// </summary>
        public at_cmd_info cmdSearch(string cmd)
        {
            for (int i = 0; i < At_Cmds.Length; i++)
            {
                if (At_Cmds[i].Name == cmd)
                {
                    return At_Cmds[i];
                }
            }
            return new at_cmd_info();
        }

        public bool getCmdBoxShowState(string cmd)
        {
            for (int i = 0; i < At_Cmds.Length; i++)
            {
                if (At_Cmds[i].Name == cmd)
                {
                    return f_show[i];
                }
            }
            return false;
        }
        /// <summary>
        /// Only the flag changes here; the timer applies it within one tick. Every entry with that
        /// name is affected, but entries outside the class have no box and are not laid out.
        /// </summary>
        public void cmdBoxUnShow(string cmd)
        {
            for (int i = 0; i < At_Cmds.Length; i++)
            {
                if (At_Cmds[i].Name == cmd)
                {
                    f_show[i] = false;
                }
            }
        }
        public void cmdBoxShow(string cmd)
        {
            for (int i = 0; i < At_Cmds.Length; i++)
            {
                if (At_Cmds[i].Name == cmd)
                {
                    f_show[i] = true;
                }
            }
        }

        /// <summary>
        /// Checks every visible box in this class; hidden boxes keep their state. Setting Checked
        /// to true does not make the box handler clear the select-all checkbox.
        /// </summary>
        public void seleteAll()
        {
            for (int i = 0; i < At_Cmds.Length; i++)
            {
                if ((At_Cmds[i].class_f.IndexOf(class_f) < 0))
                {
                    continue;
                }
                if (f_show[i] == false)
                {
                    continue;
                }
                cmdboxs[i].select.Checked = true;
            }
        }
        /// <summary>
        /// Unchecking each box raises its handler, which also clears the select-all checkbox.
        /// </summary>
        public void unSeleteAll()
        {
            for (int i = 0; i < At_Cmds.Length; i++)
            {
                if ((At_Cmds[i].class_f.IndexOf(class_f) < 0))
                {
                    continue;
                }
                if (f_show[i] == false)
                {
                    continue;
                }
                cmdboxs[i].select.Checked = false;
            }
        }


        //单条解析/设置/执行
        //解析，格式化并用于AT命令内容
        public string[] para_Inq(at_cmd_info cmd, string atpwd)
        {
            // Sends "AT+Name=?" with an optional password prefix, waits for shouldRsp_inq and
            // splits the text after "+Name:" into one string per parameter. Returns null when the
            // command is outside the class, the reply lacks shouldRsp_inq[0] or "+Name:", or a
            // field has no terminator. The last field must be followed by "\r\n\r\nOK\r\n", so the
            // reply is expected as the parameter line, a blank line and OK.
            string[] ret = new String[cmd.paratype.Length];
            string ackParaStr = "";
            if ((cmd.class_f.IndexOf(class_f) < 0))
            {

                return null;
            }

            if ((atpwd == null) || (atpwd == ""))
            {
                // Example: command X with no password sends "AT+X=?\r\n"; with password P it sends
                // "PAT+X=?\r\n".
                txString("AT+" + cmd.Name + "=?\r\n");
            }
            else
            {
                txString(atpwd + "AT+" + cmd.Name + "=?\r\n");
            }
            string rsp = rxLine(cmd.shouldRsp_inq, cmd.outtime_inq);
            // Only element 0 of the expected replies decides success; the whole array goes to
            // rxLine as end markers.
            if (rsp.IndexOf(cmd.shouldRsp_inq[0]) < 0)
            {
                return null;
            }

            if (rsp.IndexOf("+" + cmd.Name + ":") >= 0)
            {
                int k = ("+" + cmd.Name + ":").Length;
                // Everything after the first "+Name:" is kept, including any text after the
                // parameter line.
                ackParaStr = rsp.Substring(rsp.IndexOf("+" + cmd.Name + ":") + k);
            }
            else
            {
                return null;
            }

            // Consumes ackParaStr one field at a time; the loop runs over para while ret is sized
            // by paratype, so both must be the same length. Example with types str,val and
            // "\"abc\",5\r\n\r\nOK\r\n": the quote-comma is at 4, jumpid becomes 3, Substring(1,
            // 3) gives abc and the rest is "5\r\n\r\nOK\r\n"; the val field then ends at index 1
            // and yields 5.
            for (int i = 0; i < cmd.para.Length; i++)
            {
                string next_ackParaStr = "";
                int jumpid = -1;
                ret[i] = null;
                if (cmd.paratype[i] == "str")
                {
                    // A string field that is not the last ends at the first quote followed by a
                    // comma; the last one must end at a quote right before the closing block.
                    // jumpid is moved back one so Substring(1, jumpid) drops both quotes.
                    if ((ackParaStr.IndexOf("\",") >= 0) && (i != (cmd.para.Length - 1)))
                    {
                        jumpid = ackParaStr.IndexOf("\",");
                        next_ackParaStr = ackParaStr.Substring(jumpid + 2);
                        jumpid--;
                    }
                    else if (ackParaStr.IndexOf("\"\r\n\r\nOK\r\n") >= 0)
                    {
                        jumpid = ackParaStr.IndexOf("\"\r\n\r\nOK\r\n");
                        // The remainder starts at the closing block's first \r\n, so a later field
                        // can still find a terminator.
                        next_ackParaStr = ackParaStr.Substring(jumpid + 1);
                        jumpid--;
                    }
                    if (jumpid < 0)
                    {
                        return null;
                    }

                    ret[i] = ackParaStr.Substring(1, jumpid);
                    ackParaStr = next_ackParaStr;
                }
                else
                {
                    // Unquoted fields end at the next comma, or, for the last field, at the
                    // closing block, which the remainder keeps whole.
                    if ((ackParaStr.IndexOf(",") >= 0) && (i != (cmd.para.Length - 1)))
                    {
                        jumpid = ackParaStr.IndexOf(",");
                        next_ackParaStr = ackParaStr.Substring(jumpid + 1);
                    }
                    else if (ackParaStr.IndexOf("\r\n\r\nOK\r\n") >= 0)
                    {
                        jumpid = ackParaStr.IndexOf("\r\n\r\nOK\r\n");
                        next_ackParaStr = ackParaStr.Substring(jumpid);
                    }
                    if (jumpid < 0)
                        return null;
                    //选值参数
                    if (cmd.paratype[i] == "sel")
                    {
                        for (int j = 0; j < cmd.para[i].Length; j++)
                        {
                            // A select value matches only when an option fills the whole field, so
                            // option "1" does not match the field "10". If no option matches, the
                            // entry stays null.
                            if ((ackParaStr.IndexOf(cmd.para[i][j]) == 0) &&
                                ((ackParaStr.Substring(cmd.para[i][j].Length)[0] == ',')
                                || (ackParaStr.Substring(cmd.para[i][j].Length)).IndexOf("\r\n") == 0))
                            {
                                ret[i] = cmd.para[i][j];
                                ackParaStr = next_ackParaStr;
                                break;
                            }
                        }
                    }
                    if (cmd.paratype[i] == "val" || cmd.paratype[i] == "hex")
                    {
                        // Value and hex fields are returned as raw text up to the terminator, with
                        // no numeric conversion.
                        ret[i] = ackParaStr.Substring(0, jumpid);
                        ackParaStr = next_ackParaStr;
                    }
                }
            }

            return ret;
        }


        //All( single thread or multithread )
        public void showCheckedParas_Inq(string atpwd)
        {
            // Queries every checked, visible box in this class on a worker thread while a modal
            // progress dialog runs, then shows the collected errors in a message box. This first
            // pass counts those boxes and adds up their outtime_inq as the dialog's timeout; the
            // worker repeats the same filter, so cnt equals the number of commands it tries.
            int stateTimeout = 0;
            string err = "";
            int cnt = 0, tcnt = 0;
            for (int i = 0; i < At_Cmds.Length; i++)
            {
                if ((At_Cmds[i].class_f.IndexOf(class_f) < 0))
                {
                    continue;
                }
                if (cmdboxs[i].select.Checked == false)
                {
                    continue;
                }
                if (cmdboxs[i].Visible == false)
                {
                    continue;
                }

                cnt++;
                stateTimeout += At_Cmds[i].outtime_inq;
            }

            DialogForm stateform = new DialogForm(stateTimeout);
            stateform.title.Text = "Progress of Parameter Querying";
            stateform.progress.Value = 0;

            // The worker spins until the dialog has a window handle, which ShowDialog below
            // creates only after the thread has started; controls without a handle cannot be
            // updated by Invoke.
            Thread th = new Thread(delegate()
            {
                //加载参数
                do
                {

                }
                while (stateform.IsHandleCreated == false);

                for (int i = 0; i < At_Cmds.Length; i++)
                {
                    if ((At_Cmds[i].class_f.IndexOf(class_f) < 0))
                    {
                        continue;
                    }
                    if (cmdboxs[i].select.Checked == false)
                    {
                        continue;
                    }
                    if (cmdboxs[i].Visible == false)
                    {
                        continue;
                    }
                    update.UpdateText(stateform.stateText, "Querying " + At_Cmds[i].Name + " ...");

                    // Unlike AllParas_Inq this does not check funs for "inq"; any checked, visible
                    // command is queried.
                    string[] paras = para_Inq(At_Cmds[i], atpwd);
                    if (paras == null)
                    {
                        err += "Query " + At_Cmds[i].Introduction + " failed;\r\n";
                    }
                    else
                    {
                        //解析
                        for (int j = 0; j < At_Cmds[i].paratype.Length; j++)
                        {
                            // An empty field is recorded as an error but still written to the box.
                            if (paras[j] == "")
                            {
                                update.UpdateText(stateform.stateText, "Query " + At_Cmds[i].Name + " failed！");
                                err += "The " + (j + 1).ToString() + " parameter of " + At_Cmds[i].Name + " is empty;\r\n";
                            }

                            // The box's paratype selects the target: the select control Cpara for
                            // "sel", otherwise the text control Tpara, which gets a vertical
                            // scrollbar when the value spans lines.
                            if (cmdboxs[i].paratype[j] == "sel")
                            {
                                update.UpdateText(cmdboxs[i].Cpara[j], paras[j]);
                            }
                            else
                            {
                                if (paras[j].IndexOf("\r\n") >= 0)
                                {
                                    update.scrollBarEn(cmdboxs[i].Tpara[j], ScrollBars.Vertical);
                                }
                                update.UpdateText(cmdboxs[i].Tpara[j], paras[j]);
                            }
                        }

                        if (At_Cmds[i].inq_cb != null)
                        {
                            At_Cmds[i].inq_cb(paras);
                        }
                        update.UpdateText(stateform.stateText, "Query " + At_Cmds[i].Name + " successful！");
                        // Progress is successes over selected commands: with 3 selected, the
                        // second success gives 200 / 3 = 66. Failures do not advance it, so the
                        // bar can stop short of 100.
                        update.ProgressUpdate(stateform.progress, (++tcnt * 100) / cnt);
                    }
                }
                // Leaves the last status visible briefly before the dialog is closed.
                Thread.Sleep(500);

                update.FormClose(stateform);
            });
            // Set as the dialog's before-close callback: a bar still at 0 adds a no-response note,
            // and the worker is aborted. err is shared with the worker through the closure, so the
            // message box below sees text from both.
            stateform.bfclose_cb = delegate()
            {
                if (stateform.progress.Value == 0)
                {
                    err += "No Responding\r\n";
                }

                th.Abort();
                Thread.Sleep(100);
            };

            // A background thread does not keep the process alive if the query is still running.
            th.IsBackground = true;
            th.Start();
            // Blocks until the dialog closes; only then is err checked and shown.
            stateform.ShowDialog();

            //是否需要搜集出参数信息
            if (err != "")
            {
                err += "If you have questions,Please see the reception log！";

                if (MessageBox.Show(err, "Querying tips") == DialogResult.OK)
                {
                }
            }
        }
        /// <summary>
        /// Queries every command in this class whose funs contains "inq", whatever its selection or
        /// visibility, updating a dialog and counters the caller owns. tcnt goes in and comes back
        /// out so a caller can chain calls across panels on one progress bar, passing a cnt that
        /// totals all of them. Failures are added to err_AllParas instead of being shown.
        /// </summary>
        public int AllParas_Inq(DialogForm stateform,
            int tcnt, int cnt, string atpwd
            )
        {
            for (int i = 0; i < At_Cmds.Length; i++)
            {
                if ((At_Cmds[i].class_f.IndexOf(class_f) < 0))
                {
                    continue;
                }

                if (At_Cmds[i].funs.IndexOf("inq") < 0)
                {
                    continue;
                }
                update.UpdateText(stateform.stateText, "Querying " + At_Cmds[i].Name + " ...");

                string[] paras = para_Inq(At_Cmds[i], atpwd);
                if (paras == null)
                {
                    update.UpdateText(stateform.stateText, "Query " + At_Cmds[i].Name + " failed！");
                    err_AllParas += "Query " + At_Cmds[i].Introduction + " failed；\r\n";
                }
                else
                {
                    //解析
                    for (int j = 0; j < At_Cmds[i].paratype.Length; j++)
                    {
                        if (paras[j] == "")
                        {
                            err_AllParas += "The " + (j + 1).ToString() + " parameter of " + At_Cmds[i].Name + " is empty;\r\n";
                        }
                        if (cmdboxs[i].paratype[j] == "sel")
                        {
                            update.UpdateText(cmdboxs[i].Cpara[j], paras[j]);
                        }
                        else
                        {
                            if (paras[j].IndexOf("\r\n") >= 0)
                            {
                                update.scrollBarEn(cmdboxs[i].Tpara[j], ScrollBars.Vertical);
                            }
                            update.UpdateText(cmdboxs[i].Tpara[j], paras[j]);
                        }
                    }

                    if (At_Cmds[i].inq_cb != null)
                    {
                        At_Cmds[i].inq_cb(paras);
                    }

                    update.UpdateText(stateform.stateText, "Query " + At_Cmds[i].Name + " successful！");
                    // cnt is the divisor here, so the caller's total must be non-zero whenever a
                    // query can succeed.
                    update.ProgressUpdate(stateform.progress, (++tcnt * 100) / cnt);
                }
            }
            return tcnt;
        }

        //set
        public bool para_Set(at_cmd_info cmd, string[] paras, string atpwd)
        {
            // Builds "AT+Name=" plus the parameters, sends it and reports whether the reply
            // contains shouldRsp_set[0]. String values are wrapped in quotes, the rest are sent as
            // given, with commas between them and \r\n after the last. Example: types str,val with
            // values abc and 5 give "AT+X=\"abc\",5\r\n". paras needs at least as many entries as
            // paratype.
            string txstr = "AT+" + cmd.Name + "=";

            if ((atpwd == null) || (atpwd == ""))
            {
                txstr = "AT+" + cmd.Name + "=";
            }
            else
            {
                txstr = atpwd + "AT+" + cmd.Name + "=";
            }
            for (int i = 0; i < cmd.paratype.Length; i++)
            {
                if (cmd.paratype[i] == "str")
                {
                    txstr += "\"" + paras[i] + "\"";
                }
                else
                {
                    txstr += paras[i];
                }
                // With no parameters the loop does not run, so nothing follows the '='.
                if (i != (cmd.paratype.Length - 1))
                {
                    txstr += ",";
                }
                else
                {
                    txstr += "\r\n";
                }
            }
            txString(txstr);
            string rsp = rxLine(cmd.shouldRsp_set, cmd.outtime_set);
            if (rsp.IndexOf(cmd.shouldRsp_set[0]) >= 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        //All( single thread or multithread )
        public void showCheckedParas_Set(string atpwd)
        {
            // Sets every checked, visible box in this class whose funs contains "set", on a worker
            // thread behind a modal progress dialog, then lists failures in a message box. The
            // total counted here is taken before the "set" filter, so checked boxes without a set
            // function lower the final percentage.
            int stateTimeout = 0;

            string err = "";
            int cnt = 0, tcnt = 0;
            for (int i = 0; i < At_Cmds.Length; i++)
            {
                if ((At_Cmds[i].class_f.IndexOf(class_f) < 0))
                {
                    continue;
                }
                if (cmdboxs[i].select.Checked == false)
                {
                    continue;
                }
                if (cmdboxs[i].Visible == false)
                {
                    continue;
                }
                cnt++;
                stateTimeout += At_Cmds[i].outtime_set;
            }
            DialogForm stateform = new DialogForm(stateTimeout);

            stateform.title.Text = "Progress of Parameter Setting";
            stateform.progress.Value = 0;


            // Box values are copied on the UI thread before the worker starts, so the worker sends
            // these strings and does not read the parameter controls. Rows for skipped commands
            // stay null.
            string[][] parasStr = new string[At_Cmds.Length][];
            for (int i = 0; i < At_Cmds.Length; i++)
            {
                if ((At_Cmds[i].class_f.IndexOf(class_f) < 0))
                {
                    continue;
                }
                if (cmdboxs[i].select.Checked == false)
                {
                    continue;
                }

                if (cmdboxs[i].Visible == false)
                {
                    continue;
                }
                parasStr[i] = new string[At_Cmds[i].paraNames.Length];
                //读取参数
                for (int j = 0; j < At_Cmds[i].paraNames.Length; j++)
                {
                    if (At_Cmds[i].paratype[j] == "sel")
                    {
                        parasStr[i][j] = cmdboxs[i].Cpara[j].Text;
                    }
                    else
                    {
                        parasStr[i][j] = cmdboxs[i].Tpara[j].Text;
                    }
                }
            }


            // Waits for the dialog's window handle, as the query path does.
            Thread th = new Thread(delegate()
            {
                do
                {
                }
                while (stateform.IsHandleCreated == false);

                //发起全部配置
                for (int i = 0; i < At_Cmds.Length; i++)
                {
                    if ((At_Cmds[i].class_f.IndexOf(class_f) < 0))
                    {
                        continue;
                    }

                    if (cmdboxs[i].select.Checked == false)
                    {
                        continue;
                    }

                    if (cmdboxs[i].Visible == false)
                    {
                        continue;
                    }
                    if (At_Cmds[i].funs.IndexOf("set") < 0)
                    {
                        continue;
                    }
                    update.UpdateText(stateform.stateText, "Setting " + At_Cmds[i].Name + " ...");

                    bool s = para_Set(At_Cmds[i], parasStr[i], atpwd);
                    if (s == false)
                    {
                        update.UpdateText(stateform.stateText, "Set " + At_Cmds[i].Name + " failed！");
                        err += At_Cmds[i].Introduction + " Set failed；\r\n";
                    }
                    else
                    {
                        update.UpdateText(stateform.stateText, "Set " + At_Cmds[i].Name + " successful！");
                        update.ProgressUpdate(stateform.progress, (++tcnt * 100) / cnt);
                    }
                }

                Thread.Sleep(1000);
                update.FormClose(stateform);
            });
            // Same close handling as the query path: no progress adds a no-response note, and the
            // worker is aborted.
            stateform.bfclose_cb = delegate()
            {
                if (stateform.progress.Value == 0)
                {
                    err += "No Responding\r\n";
                }
                th.Abort();
                Thread.Sleep(100);
            };

            th.Start();
            stateform.ShowDialog();

            //是否需要搜集出参数信息
            if (err != "")
            {
                err += "If you have questions,Please see the reception log！";

                if (MessageBox.Show(err, "Setting tips") == DialogResult.OK)
                {
                }
            }
        }

        //exe
        public bool cmd_Exe(at_cmd_info cmd)
        {
            // Sends "AT+Name\r\n" with no password prefix and no parameters, and succeeds when the
            // reply contains shouldRsp_exe[0]; a command without "exe" in funs returns false
            // without sending.
            string txstr = "AT+" + cmd.Name + "\r\n";
            if (cmd.funs.IndexOf("exe") < 0)
            {
                return false;
            }

            txString(txstr);
            string rsp = rxLine(cmd.shouldRsp_exe, cmd.outtime_exe);
            if (rsp.IndexOf(cmd.shouldRsp_exe[0]) >= 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public void showCheckedParas_Exe()
        {
            // Runs each checked, visible box in this class whose box funs contains "exe", one
            // after another on the calling thread with no progress dialog, so the caller blocks
            // for up to the sum of their outtime_exe values. Failures are gathered into one
            // message box.
            string err = "";
            for (int i = 0; i < At_Cmds.Length; i++)
            {
                if ((At_Cmds[i].class_f.IndexOf(class_f) < 0))
                {
                    continue;
                }
                if (cmdboxs[i].select.Checked == false)
                {
                    continue;
                }

                if (cmdboxs[i].Visible == false)
                {
                    continue;
                }
                if (cmdboxs[i].funs.IndexOf("exe") < 0)
                {
                    continue;
                }

                bool s = cmd_Exe(At_Cmds[i]);
                if (s == false)
                {
                    err += At_Cmds[i].Introduction + " 执行失败；\r\n";
                    continue;
                }
            }

            if (err != "")
            {
                err += "如有疑问可以查看串口接收日志！";

                if (MessageBox.Show(err, "执行失败提示") == DialogResult.OK)
                {
                }
            }
        }


        /// <summary>
        /// Builds one line per command in this class with "set" in funs, from the current box
        /// contents, whatever the selection or visibility. Lines use the para_Set format without
        /// password, trailing \r\n included, so ParaLoadToBox can read each one back; select values
        /// are unquoted and string values quoted.
        /// </summary>
        public string AllParasSave()
        {

            string ret = "";
            for (int i = 0; i < At_Cmds.Length; i++)
            {
                if ((At_Cmds[i].class_f.IndexOf(class_f) < 0))
                {
                    continue;
                }
                if (At_Cmds[i].funs.IndexOf("set") < 0)
                {
                    continue;
                }

                ret += "AT+" + At_Cmds[i].Name + "=";
                for (int j = 0; j < At_Cmds[i].paraNames.Length; j++)
                {
                    if (At_Cmds[i].paratype[j] == "sel")
                    {
                        ret += cmdboxs[i].Cpara[j].Text;
                    }
                    else
                    {
                        if (At_Cmds[i].paratype[j] == "str")
                        {
                            ret += "\"" + cmdboxs[i].Tpara[j].Text + "\"";
                        }
                        else
                        {
                            ret += cmdboxs[i].Tpara[j].Text;
                        }
                    }
                    if (j != (At_Cmds[i].paraNames.Length - 1))
                    {
                        ret += ",";
                    }
                    else
                    {
                        ret += "\r\n";
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Same lines as AllParasSave, one list entry per command, but only for commands with
        /// iotcfg_f; each other set command shows a message box and is left out.
        /// </summary>
        public List<string> AllParasSaveNet()
        {
            List<string> ret = new List<string>();
            for (int i = 0; i < At_Cmds.Length; i++)
            {
                if ((At_Cmds[i].class_f.IndexOf(class_f) < 0))
                {
                    continue;
                }
                if (At_Cmds[i].funs.IndexOf("set") < 0)
                {
                    continue;
                }

                if (!At_Cmds[i].iotcfg_f)
                {
                    MessageBox.Show(At_Cmds[i].Introduction + " " + At_Cmds[i].Name + " does not support network configuration！");
                    continue;
                }

                string uartstr = "AT+" + At_Cmds[i].Name + "=";
                for (int j = 0; j < At_Cmds[i].paraNames.Length; j++)
                {
                    if (At_Cmds[i].paratype[j] == "sel")
                    {
                        uartstr += cmdboxs[i].Cpara[j].Text;
                    }
                    else
                    {
                        if (At_Cmds[i].paratype[j] == "str")
                        {
                            uartstr += "\"" + cmdboxs[i].Tpara[j].Text + "\"";
                        }
                        else
                        {
                            uartstr += cmdboxs[i].Tpara[j].Text;
                        }
                    }
                    if (j != (At_Cmds[i].paraNames.Length - 1))
                    {
                        uartstr += ",";
                    }
                    else
                    {
                        uartstr += "\r\n";
                    }
                }
                ret.Add(uartstr);
            }
            return ret;
        }

        /// <summary>
        /// Same as AllParasSave but limited to checked boxes whose f_show is true.
        /// </summary>
        public string AllCheckedParasSave()
        {
            string ret = "";
            for (int i = 0; i < At_Cmds.Length; i++)
            {
                if ((At_Cmds[i].class_f.IndexOf(class_f) < 0))
                {
                    continue;
                }
                if (cmdboxs[i].select.Checked == false)
                {
                    continue;
                }
                if (At_Cmds[i].funs.IndexOf("set") < 0)
                {
                    continue;
                }

                if (f_show[i] == false)
                {
                    continue;
                }

                ret += "AT+" + At_Cmds[i].Name + "=";
                for (int j = 0; j < At_Cmds[i].paraNames.Length; j++)
                {
                    if (At_Cmds[i].paratype[j] == "sel")
                    {
                        ret += cmdboxs[i].Cpara[j].Text;
                    }
                    else
                    {
                        if (At_Cmds[i].paratype[j] == "str")
                        {
                            ret += "\"" + cmdboxs[i].Tpara[j].Text + "\"";
                        }
                        else
                        {
                            ret += cmdboxs[i].Tpara[j].Text;
                        }
                    }
                    if (j != (At_Cmds[i].paraNames.Length - 1))
                    {
                        ret += ",";
                    }
                    else
                    {
                        ret += "\r\n";
                    }
                }
            }
            return ret;
        }
        public List<string> AllCheckedParasSaveNet()
        {
            List<string> ret = new List<string>();
            for (int i = 0; i < At_Cmds.Length; i++)
            {
                if ((At_Cmds[i].class_f.IndexOf(class_f) < 0))
                {
                    continue;
                }
                if (cmdboxs[i].select.Checked == false)
                {
                    continue;
                }
                if (At_Cmds[i].funs.IndexOf("set") < 0)
                {
                    continue;
                }
                // This message comes before the f_show check, so a hidden checked box without
                // iotcfg_f still shows it.
                if (!At_Cmds[i].iotcfg_f)
                {
                    MessageBox.Show(At_Cmds[i].Introduction + " " + At_Cmds[i].Name + " does not support network configuration！");
                    continue;
                }

                if (f_show[i] == false)
                {
                    continue;
                }

                string uartstr = "AT+" + At_Cmds[i].Name + "=";
                for (int j = 0; j < At_Cmds[i].paraNames.Length; j++)
                {
                    if (At_Cmds[i].paratype[j] == "sel")
                    {
                        uartstr += cmdboxs[i].Cpara[j].Text;
                    }
                    else
                    {
                        if (At_Cmds[i].paratype[j] == "str")
                        {
                            uartstr += "\"" + cmdboxs[i].Tpara[j].Text + "\"";
                        }
                        else
                        {
                            uartstr += cmdboxs[i].Tpara[j].Text;
                        }
                    }
                    if (j != (At_Cmds[i].paraNames.Length - 1))
                    {
                        uartstr += ",";
                    }
                    else
                    {
                        uartstr += "\r\n";
                    }
                }
                ret.Add(uartstr);
            }
            return ret;
        }

        /// <summary>
        /// Parses one saved line "AT+Name=..." back into the matching box of this class. Returns
        /// "OK" when a command matched and its fields parsed, "formetERR" when the line does not
        /// start with "AT+", null when a matched command's fields cannot be parsed, and "ERR" when
        /// no class command matches.
        /// </summary>
        public string ParaLoadToBox(string cmdstr)
        {
            string loadRes = "ERR";

            if (cmdstr.IndexOf("AT+") == 0)
            {
                string atcmdform = "";
                for (int i = 0; i < At_Cmds.Length; i++)
                {
                    if ((At_Cmds[i].class_f.IndexOf(class_f) < 0))
                    {
                        continue;
                    }


                    //查询对应编号
                    if (cmdstr.IndexOf("AT+" + At_Cmds[i].Name + "=") == 0)
                    {

                        // The match includes the '=', so a name that is a prefix of another name
                        // cannot claim the longer command's line.
                        int k = ("AT+" + At_Cmds[i].Name + "=").Length;
                        atcmdform = cmdstr.Substring(cmdstr.IndexOf("AT+" + At_Cmds[i].Name + "=") + k);
                    }
                    else
                    {
                        continue;
                    }


                    //解析
                    string[] res_sub_paras = new string[At_Cmds[i].paratype.Length];


                    {
                        // Appending "\r\nOK\r\n" lets the field rules from para_Inq apply, but the
                        // line must already end with \r\n to form "\r\n\r\nOK\r\n". For example
                        // "AT+X=\"abc\",5\r\n" leaves "\"abc\",5\r\n", which becomes
                        // "\"abc\",5\r\n\r\nOK\r\n" and yields abc and 5; without the trailing
                        // \r\n the last field has no terminator and null is returned.
                        string uartstr = atcmdform + "\r\nOK\r\n";

                        for (int j = 0; j < At_Cmds[i].para.Length; j++)
                        {
                            string next_atcmdform = "";
                            int jumpid = -1;
                            res_sub_paras[j] = null;
                            if (At_Cmds[i].paratype[j] == "str")
                            {
                                if ((uartstr.IndexOf("\",") >= 0) && (j != (At_Cmds[i].para.Length - 1)))
                                {
                                    jumpid = uartstr.IndexOf("\",");
                                    next_atcmdform = uartstr.Substring(jumpid + 2);
                                    jumpid--;
                                }
                                else if (uartstr.IndexOf("\"\r\n\r\nOK\r\n") >= 0)
                                {
                                    jumpid = uartstr.IndexOf("\"\r\n\r\nOK\r\n");
                                    next_atcmdform = uartstr.Substring(jumpid + 1);
                                    jumpid--;
                                }
                                if (jumpid < 0)
                                {
                                    loadRes = "formetERR";
                                    return null;
                                }

                                res_sub_paras[j] = uartstr.Substring(1, jumpid);
                                uartstr = next_atcmdform;
                            }
                            else
                            {
                                if ((uartstr.IndexOf(",") >= 0) && (j != (At_Cmds[i].para.Length - 1)))
                                {
                                    jumpid = uartstr.IndexOf(",");
                                    next_atcmdform = uartstr.Substring(jumpid + 1);
                                }
                                else if (uartstr.IndexOf("\r\n\r\nOK\r\n") >= 0)
                                {
                                    jumpid = uartstr.IndexOf("\r\n\r\nOK\r\n");
                                    next_atcmdform = uartstr.Substring(jumpid);
                                }
                                if (jumpid < 0)
                                {
                                    loadRes = "formetERR";
                                    return null;
                                }
                                //选值参数
                                if (At_Cmds[i].paratype[j] == "sel")
                                {
                                    for (int k = 0; k < At_Cmds[i].para[j].Length; k++)
                                    {
                                        if ((uartstr.IndexOf(At_Cmds[i].para[j][k]) == 0) &&
                                            ((uartstr.Substring(At_Cmds[i].para[j][k].Length)[0] == ',')
                                            || (uartstr.Substring(At_Cmds[i].para[j][k].Length)).IndexOf("\r\n") == 0))
                                        {
                                            res_sub_paras[j] = At_Cmds[i].para[j][k];
                                            uartstr = next_atcmdform;
                                            break;
                                        }
                                    }
                                }
                                if (At_Cmds[i].paratype[j] == "val" || At_Cmds[i].paratype[j] == "hex")
                                {
                                    res_sub_paras[j] = uartstr.Substring(0, jumpid);
                                    uartstr = next_atcmdform;
                                }
                            }
                        }
                    }
                    //值提取


                    for (int j = 0; j < At_Cmds[i].paratype.Length; j++)
                    {

                        // Parsed values go through the same helper as the query path, into Cpara
                        // or Tpara by type.
                        if (cmdboxs[i].paratype[j] == "sel")
                        {
                            update.UpdateText(cmdboxs[i].Cpara[j], res_sub_paras[j]);
                        }
                        else
                        {
                            if (res_sub_paras[j].IndexOf("\r\n") >= 0)
                            {
                                update.scrollBarEn(cmdboxs[i].Tpara[j], ScrollBars.Vertical);
                            }
                            update.UpdateText(cmdboxs[i].Tpara[j], res_sub_paras[j]);
                        }
                    }

                    // The loop goes on after a match, so a later entry with the same name also
                    // loads.
                    loadRes = "OK";
                }
            }
            else
            {
                loadRes = "formetERR";
            }
            return loadRes;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer defaults; the 389 px width is what defaultInit uses for the first box widths,
        /// before the owner resizes the panel.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "AT_Cmd";
            this.Size = new System.Drawing.Size(389, 203);
            this.ResumeLayout(false);
        }
    }
}
