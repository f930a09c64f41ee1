// Stand-in for the product's utilities (CommonUtils): the product's message box. A small modal
// form with the message, an OK button, and the Information or Error icon (kept in Tag, drawn at the left).
using System.Drawing;
using System.Windows.Forms;

namespace CommonUtils
{
    public static class MsgBox
    {
        public static DialogResult Show(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            using (Form box = new Form())
            {
                box.Text = Application.ProductName;
                box.Tag = icon;
                box.FormBorderStyle = FormBorderStyle.FixedDialog;
                box.StartPosition = FormStartPosition.CenterParent;
                box.MinimizeBox = box.MaximizeBox = box.ShowInTaskbar = false;
                box.ClientSize = new Size(360, 120);

                Icon picture = icon == MessageBoxIcon.Error ? SystemIcons.Error : SystemIcons.Information;
                box.Controls.Add(new PictureBox { Image = picture.ToBitmap(), Location = new Point(12, 16), Size = new Size(32, 32) });
                box.Controls.Add(new Label { Name = "lblText", Text = text, Location = new Point(56, 16), Size = new Size(292, 56) });

                Button ok = new Button { Text = DialogResult.OK.ToString(), DialogResult = DialogResult.OK, Size = new Size(80, 26) };
                ok.Location = new Point(box.ClientSize.Width - 88, 84);
                box.Controls.Add(ok);
                box.AcceptButton = ok;
                return box.ShowDialog();
            }
        }
    }
}
