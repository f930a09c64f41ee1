// Stand-in for the product's utilities (CommonUtils): helpers for list views, here the sort
// mark in a column header. A WinForms header cannot show images from a second image list, so
// the mark is an arrow after the column's text: image 0 ascending, 1 descending.
using System.Windows.Forms;

namespace CommonUtils
{
    public static class ListViewUtils
    {
        private static readonly string[] marks = { " \u25B2", " \u25BC" };

        /// <summary>Makes the list's header clickable for sorting; imageList holds the sort marks.</summary>
        public static void Initialize(ListView listView, ImageList imageList)
        {
            listView.HeaderStyle = ColumnHeaderStyle.Clickable;
        }

        public static void ClearHeaderImages(ListView listView)
        {
            foreach (ColumnHeader column in listView.Columns)
                foreach (string mark in marks)
                    if (column.Text.EndsWith(mark))
                        column.Text = column.Text.Substring(0, column.Text.Length - mark.Length);
        }

        public static void SetHeaderImage(ColumnHeader column, int imageIndex)
        {
            column.Text = column.Text + marks[imageIndex];
        }
    }
}
