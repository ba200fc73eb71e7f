/*
 * Shows the IDs of the attached pens in a list box. The list is rebuilt when the provider is set,
 * when the window handle is created, and on each PensChanged. That event arrives on another
 * thread, so the rebuild is queued onto the control's thread with BeginInvoke.
 */
namespace PenPusher
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Lists the docked pens, kept current as pens are docked and removed.
    /// </summary>
    public class RightPanel : Panel
    {
        private Label pensLabel;
        private ListBox pensListBox;
        private PenProvider penProvider;

        public RightPanel()
        {
            this.InitializeComponent();
        }

        public PenProvider PenProvider
        {
            set
            {
                this.penProvider = value;
                // Each assignment adds another subscription, and the previous provider's
                // subscription is not removed.
                this.penProvider.PensChanged += this.penProvider_PensChanged;
                this.ShowPens();
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            this.ShowPens();
        }

        private void InitializeComponent()
        {
            this.pensLabel = new Label();
            this.pensListBox = new ListBox();
            this.SuspendLayout();
            // 
            // pensLabel
            // 
            this.pensLabel.Dock = DockStyle.Top;
            this.pensLabel.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.pensLabel.Name = "pensLabel";
            this.pensLabel.Padding = new Padding(3);
            this.pensLabel.Size = new Size(197, 22);
            this.pensLabel.Text = "Docked pens";
            // 
            // pensListBox
            // 
            this.pensListBox.BorderStyle = BorderStyle.None;
            this.pensListBox.Dock = DockStyle.Fill;
            this.pensListBox.Name = "pensListBox";
            this.pensListBox.TabIndex = 0;
            // 
            // RightPanel
            // 
            this.Controls.Add(this.pensListBox);
            this.Controls.Add(this.pensLabel);
            this.Name = "RightPanel";
            this.ResumeLayout(false);
        }

        private void penProvider_PensChanged()
        {
            // Before the handle exists, BeginInvoke cannot be used, so the change is skipped here
            // and OnHandleCreated shows the current pens.
            if (this.IsHandleCreated)
            {
                this.BeginInvoke(new MethodInvoker(this.ShowPens));
            }
        }

        private void ShowPens()
        {
            this.pensListBox.Items.Clear();
            if (this.penProvider != null)
            {
                this.pensListBox.Items.AddRange(this.penProvider.AttachedPens.Select(pen => (object)pen.Id).ToArray());
            }
        }
    }
}
