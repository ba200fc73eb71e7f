/*
 * A window whose list box fills the client area and is loaded once, in the constructor, from the
 * document's History entries.
 */
namespace PenPusher
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Lists a document's status and message changes with their times.
    /// </summary>
    public class HistoryForm : Form
    {
        private ListBox historyListBox;

        public HistoryForm(PenDocument document)
        {
            this.InitializeComponent();
            this.Text = "History - " + document.Name;
            this.historyListBox.Items.AddRange(document.History);
        }

        private void InitializeComponent()
        {
            this.historyListBox = new ListBox();
            this.SuspendLayout();
            // 
            // historyListBox
            // 
            this.historyListBox.Dock = DockStyle.Fill;
            this.historyListBox.HorizontalScrollbar = true;
            this.historyListBox.Name = "historyListBox";
            this.historyListBox.TabIndex = 0;
            // 
            // HistoryForm
            // 
            this.ClientSize = new Size(480, 240);
            this.Controls.Add(this.historyListBox);
            this.Name = "HistoryForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.ResumeLayout(false);
        }
    }
}
