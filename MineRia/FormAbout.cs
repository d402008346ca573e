using System;
using System.Windows.Forms;

namespace MineRia
{
    /// <summary>
    /// The About box: the running program's product name and version.
    /// </summary>
    public class FormAbout : Form
    {
        /// <summary>
        /// A fixed-size dialog centred on its owner. Enter triggers OK through AcceptButton,
        /// closing with DialogResult.OK.
        /// </summary>
        public FormAbout()
        {
            Text = "About " + Application.ProductName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new System.Drawing.Size(320, 120);
            var label = new Label { Name = "labelProduct", AutoSize = true, Left = 12, Top = 12,
                Text = Application.ProductName + Environment.NewLine + "Version " + Application.ProductVersion };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 233, Top = 85 };
            Controls.Add(label);
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
