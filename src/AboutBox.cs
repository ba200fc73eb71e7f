/*
 * A fixed-size dialog that shows the product name, version and description from the executing
 * assembly's attributes in three labels. The OK button is also the accept button, so Enter closes
 * the dialog with DialogResult.OK.
 */
namespace PenPusher
{
    using System.Drawing;
    using System.Reflection;
    using System.Windows.Forms;

    /// <summary>
    /// The product name, version and description of the assembly.
    /// </summary>
    public class AboutBox : Form
    {
        private Label productNameLabel;
        private Label versionLabel;
        private Label descriptionLabel;
        private Button okButton;

        public AboutBox()
        {
            // InitializeComponent must run first, because it creates the labels that the following
            // lines fill in.
            this.InitializeComponent();
            Assembly assembly = Assembly.GetExecutingAssembly();
            string product = ((AssemblyProductAttribute)assembly.GetCustomAttribute(typeof(AssemblyProductAttribute))).Product;
            this.Text = "About " + product;
            this.productNameLabel.Text = product;
            this.versionLabel.Text = "Version " + assembly.GetName().Version;
            this.descriptionLabel.Text = ((AssemblyDescriptionAttribute)assembly.GetCustomAttribute(typeof(AssemblyDescriptionAttribute))).Description;
        }

        private void InitializeComponent()
        {
            this.productNameLabel = new Label();
            this.versionLabel = new Label();
            this.descriptionLabel = new Label();
            this.okButton = new Button();
            this.SuspendLayout();
            // 
            // productNameLabel
            // 
            this.productNameLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold);
            this.productNameLabel.Location = new Point(12, 12);
            this.productNameLabel.Name = "productNameLabel";
            this.productNameLabel.Size = new Size(340, 24);
            // 
            // versionLabel
            // 
            this.versionLabel.Location = new Point(12, 42);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new Size(340, 20);
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Location = new Point(12, 68);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new Size(340, 40);
            // 
            // okButton
            // 
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(277, 116);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "OK";
            // 
            // AboutBox
            // 
            this.AcceptButton = this.okButton;
            this.ClientSize = new Size(364, 151);
            this.Controls.Add(this.productNameLabel);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
