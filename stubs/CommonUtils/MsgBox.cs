// Stand-in for the product's utilities (CommonUtils): the product's message box. A small modal
// form with the message, the buttons asked for, and the icon (kept in Tag, drawn at the left).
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

                Icon picture = icon == MessageBoxIcon.Error ? SystemIcons.Error
                    : icon == MessageBoxIcon.Warning ? SystemIcons.Warning
                    : icon == MessageBoxIcon.Question ? SystemIcons.Question
                    : icon == MessageBoxIcon.Information ? SystemIcons.Information : null;
                if (picture != null)
                    box.Controls.Add(new PictureBox { Image = picture.ToBitmap(), Location = new Point(12, 16), Size = new Size(32, 32) });
                box.Controls.Add(new Label { Name = "lblText", Text = text, Location = new Point(56, 16), Size = new Size(292, 56) });

                DialogResult[] results;
                switch (buttons)
                {
                    case MessageBoxButtons.OKCancel: results = new[] { DialogResult.OK, DialogResult.Cancel }; break;
                    case MessageBoxButtons.YesNo: results = new[] { DialogResult.Yes, DialogResult.No }; break;
                    case MessageBoxButtons.YesNoCancel: results = new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }; break;
                    case MessageBoxButtons.RetryCancel: results = new[] { DialogResult.Retry, DialogResult.Cancel }; break;
                    case MessageBoxButtons.AbortRetryIgnore: results = new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore }; break;
                    default: results = new[] { DialogResult.OK }; break;
                }
                for (int i = 0; i < results.Length; i++)
                {
                    Button button = new Button { Text = results[i].ToString(), DialogResult = results[i], Size = new Size(80, 26) };
                    button.Location = new Point(box.ClientSize.Width - (results.Length - i) * 88, 84);
                    box.Controls.Add(button);
                    if (i == 0)
                        box.AcceptButton = button;
                }
                return box.ShowDialog();
            }
        }
    }
}
