using System.Drawing;
using System.Windows.Forms;

namespace A600_4G_01_debugger
{
    /// <summary>
    /// The box of one AT command: a check box captioned with its Introduction, then one row per
    /// parameter with a label showing its name. A "sel" parameter gets a ComboBox of its options
    /// in Cpara, the others ("str", "val", "hex") a TextBox in Tpara. The Height fits all rows;
    /// the Width is set by AT_Cmd.
    /// </summary>
    public class cmdBox : UserControl
    {
        public CheckBox select;
        public string funs;
        public string[] paratype;
        public ComboBox[] Cpara;
        public TextBox[] Tpara;

        public cmdBox(string Introduction, string funs, string[] paraNames, string[] paratype, string[][] para)
        {
            this.funs = funs;
            this.paratype = paratype;
            Cpara = new ComboBox[paratype.Length];
            Tpara = new TextBox[paratype.Length];

            select = new CheckBox();
            select.Text = Introduction;
            select.Location = new Point(3, 3);
            select.Width = 300;
            this.Controls.Add(select);

            int top = select.Bottom + 3;
            for (int j = 0; j < paratype.Length; j++)
            {
                Label name = new Label();
                name.Text = paraNames[j];
                name.Location = new Point(20, top + 3);
                name.Width = 100;
                this.Controls.Add(name);

                Control box;
                if (paratype[j] == "sel")
                {
                    Cpara[j] = new ComboBox();
                    Cpara[j].DropDownStyle = ComboBoxStyle.DropDownList;
                    Cpara[j].Items.AddRange(para[j]);
                    box = Cpara[j];
                }
                else
                {
                    Tpara[j] = new TextBox();
                    box = Tpara[j];
                }
                box.Location = new Point(125, top);
                box.Width = this.Width - 130;
                box.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                this.Controls.Add(box);
                top = box.Bottom + 3;
            }
            this.Height = top;
        }

        public void cmdBoxValueInit(string[] values)
        {
            for (int j = 0; j < paratype.Length; j++)
            {
                if (paratype[j] == "sel")
                {
                    Cpara[j].Text = values[j];
                }
                else
                {
                    Tpara[j].Text = values[j];
                }
            }
        }
    }
}
