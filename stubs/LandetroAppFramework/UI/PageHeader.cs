// Stand-in for the management console's framework (LandetroAppFramework): the header of a page,
// its image on the left and its Text as the title.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LandetroAppFramework.UI
{
    public class PageHeader : UserControl
    {
        private Image imageMain;
        private Font titleFont = new Font("Microsoft Sans Serif", 14F);
        private Color titleColor = SystemColors.ControlText;

        public PageHeader()
        {
            this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }

        public Image ImageMain
        {
            get { return this.imageMain; }
            set { this.imageMain = value; this.Invalidate(); }
        }

        public Font TitleFont
        {
            get { return this.titleFont; }
            set { this.titleFont = value; this.Invalidate(); }
        }

        public Color TitleColor
        {
            get { return this.titleColor; }
            set { this.titleColor = value; this.Invalidate(); }
        }

        public Font DescriptionFont { get; set; }

        [Browsable(true)]
        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; this.Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int left = 8;
            if (this.imageMain != null)
            {
                e.Graphics.DrawImage(this.imageMain, left, (this.Height - this.imageMain.Height) / 2, this.imageMain.Width, this.imageMain.Height);
                left += this.imageMain.Width + 8;
            }
            TextRenderer.DrawText(e.Graphics, this.Text, this.titleFont, new Rectangle(left, 0, this.Width - left, this.Height),
                this.titleColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
        }
    }
}
