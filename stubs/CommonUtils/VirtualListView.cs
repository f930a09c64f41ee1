// Stand-in for the product's utilities (CommonUtils): a ListView in virtual mode that asks its
// owner for each row it shows, cell by cell, through QueryItemText and QueryItemImage.
using System.Windows.Forms;

namespace CommonUtils
{
    public delegate void QueryItemTextHandler(int item, int subItem, out string text);

    public delegate void QueryItemImageHandler(int item, int subItem, out int imageIndex);

    public class VirtualListView : ListView
    {
        public event QueryItemTextHandler QueryItemText;
        public event QueryItemImageHandler QueryItemImage;

        protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs e)
        {
            ListViewItem row = new ListViewItem();
            for (int column = 0; column < this.Columns.Count; column++)
            {
                string text = "";
                if (this.QueryItemText != null)
                    this.QueryItemText(e.ItemIndex, column, out text);
                if (column == 0)
                    row.Text = text;
                else
                    row.SubItems.Add(text);
            }
            int imageIndex = -1;
            if (this.QueryItemImage != null)
                this.QueryItemImage(e.ItemIndex, 0, out imageIndex);
            row.ImageIndex = imageIndex;
            e.Item = row;
            base.OnRetrieveVirtualItem(e);
        }
    }
}
