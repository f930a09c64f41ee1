// Stand-in for the management console's framework (LandetroAppFramework): the dashboard that
// holds a page's panels in columns of equal width; the panels of a column share its height.
using System.Windows.Forms;

namespace LandetroAppFramework.UI
{
    public class DashboardControl : UserControl
    {
        private readonly TableLayoutPanel columns;

        public DashboardControl()
        {
            this.columns = new TableLayoutPanel();
            this.columns.Dock = DockStyle.Fill;
            this.columns.RowCount = 1;
            this.columns.ColumnCount = 0;
            this.columns.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.Controls.Add(this.columns);
        }

        /// <summary>Places the panel at the bottom of the column (0 is the leftmost).</summary>
        public void AddPanel(int column, DashboardPanel panel)
        {
            while (this.columns.ColumnCount <= column)
            {
                TableLayoutPanel newColumn = new TableLayoutPanel();
                newColumn.Dock = DockStyle.Fill;
                newColumn.ColumnCount = 1;
                newColumn.RowCount = 0;
                this.columns.ColumnCount++;
                this.columns.Controls.Add(newColumn, this.columns.ColumnCount - 1, 0);
            }
            this.columns.ColumnStyles.Clear();
            for (int i = 0; i < this.columns.ColumnCount; i++)
                this.columns.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / this.columns.ColumnCount));

            TableLayoutPanel target = (TableLayoutPanel)this.columns.GetControlFromPosition(column, 0);
            target.RowCount++;
            target.RowStyles.Clear();
            for (int i = 0; i < target.RowCount; i++)
                target.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / target.RowCount));
            panel.Dock = DockStyle.Fill;
            target.Controls.Add(panel, 0, target.RowCount - 1);
        }
    }
}
