/*
 * The constructor copies Settings.Default into the controls. OK copies them back, saves, and sets
 * DialogResult so the dialog closes. Cancel carries DialogResult.Cancel and closes the dialog
 * without touching the settings. AddRow places the controls on the server and PenPusher tabs in
 * fixed rows. The pens tab is filled only when PenProvider is assigned and does not follow later
 * docking.
 */
namespace PenPusher
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    using PenPusher.Properties;

    /// <summary>
    /// Edits the saved settings: OK saves them, Cancel leaves them as they were.
    /// </summary>
    public class SettingsForm : Form
    {
        /// <summary>
        /// The members are in the order of the tabs, as the value is used as the tab index.
        /// </summary>
        public enum Tab
        {
            ServerSettings,
            PenSettings,
            PenPusherSettings
        }

        private TabControl settingsTabControl;
        private TabPage serverSettingsTabPage;
        private TabPage penSettingsTabPage;
        private TabPage penPusherSettingsTabPage;
        private TextBox hubAddressTextBox;
        private NumericUpDown hubPortNumericUpDown;
        private TextBox emailAddressTextBox;
        private TextBox phoneNumberTextBox;
        private CheckBox proxyEnabledCheckBox;
        private ComboBox proxyTypeComboBox;
        private TextBox proxyHostTextBox;
        private NumericUpDown proxyPortNumericUpDown;
        private TextBox proxyUsernameTextBox;
        private TextBox proxyPasswordTextBox;
        private ListBox pensListBox;
        private CheckBox hideWhenMinimizedCheckBox;
        private NumericUpDown removeAfterSecondsNumericUpDown;
        private Button okButton;
        private Button cancelButton;

        public SettingsForm()
        {
            // InitializeComponent must run first, since it sets the NumericUpDown maximums that
            // the assignments below must fit within.
            this.InitializeComponent();
            Settings settings = Settings.Default;
            this.hubAddressTextBox.Text = settings.HubAddress;
            // The stored value must lie within 0 to 65535, or the Value assignment throws.
            this.hubPortNumericUpDown.Value = settings.HubPort;
            this.emailAddressTextBox.Text = settings.EmailAddress;
            this.phoneNumberTextBox.Text = settings.PhoneNumber;
            this.proxyEnabledCheckBox.Checked = settings.ProxyEnabled;
            // Selects the matching entry among SOCKS5, SOCKS4a and SOCKS4 in the drop-down list.
            this.proxyTypeComboBox.Text = settings.ProxyType;
            this.proxyHostTextBox.Text = settings.ProxyHost;
            this.proxyPortNumericUpDown.Value = settings.ProxyPort;
            this.proxyUsernameTextBox.Text = settings.ProxyUsername;
            this.proxyPasswordTextBox.Text = settings.ProxyPassword;
            this.hideWhenMinimizedCheckBox.Checked = settings.HideWhenMinimized;
            this.removeAfterSecondsNumericUpDown.Value = settings.RemoveAfterSeconds;
        }

        public TabControl SettingsTabControl
        {
            get { return this.settingsTabControl; }
        }

        public PenPusherGUI PenPusherGUI { get; set; }

        /// <summary>
        /// Fills the pen tab with the docked pens and their revisions.
        /// </summary>
        public PenProvider PenProvider
        {
            set
            {
                this.pensListBox.Items.Clear();
                // Each item reads as the pen ID, a colon, then its Revisions value.
                this.pensListBox.Items.AddRange(value.AttachedPens.Select(pen => (object)(pen.Id + ": " + pen.Revisions)).ToArray());
            }
        }

        private void InitializeComponent()
        {
            this.settingsTabControl = new TabControl();
            this.serverSettingsTabPage = new TabPage();
            this.penSettingsTabPage = new TabPage();
            this.penPusherSettingsTabPage = new TabPage();
            this.hubAddressTextBox = new TextBox();
            this.hubPortNumericUpDown = new NumericUpDown();
            this.emailAddressTextBox = new TextBox();
            this.phoneNumberTextBox = new TextBox();
            this.proxyEnabledCheckBox = new CheckBox();
            this.proxyTypeComboBox = new ComboBox();
            this.proxyHostTextBox = new TextBox();
            this.proxyPortNumericUpDown = new NumericUpDown();
            this.proxyUsernameTextBox = new TextBox();
            this.proxyPasswordTextBox = new TextBox();
            this.pensListBox = new ListBox();
            this.hideWhenMinimizedCheckBox = new CheckBox();
            this.removeAfterSecondsNumericUpDown = new NumericUpDown();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();
            // 
            // settingsTabControl
            // 
            this.settingsTabControl.Controls.Add(this.serverSettingsTabPage);
            this.settingsTabControl.Controls.Add(this.penSettingsTabPage);
            this.settingsTabControl.Controls.Add(this.penPusherSettingsTabPage);
            this.settingsTabControl.Location = new Point(8, 8);
            this.settingsTabControl.Name = "settingsTabControl";
            this.settingsTabControl.Size = new Size(420, 330);
            // 
            // serverSettingsTabPage
            // 
            this.serverSettingsTabPage.Name = "serverSettingsTabPage";
            this.serverSettingsTabPage.Text = "Server";
            AddRow(this.serverSettingsTabPage, 0, "Hub address", this.hubAddressTextBox);
            AddRow(this.serverSettingsTabPage, 1, "Hub port", this.hubPortNumericUpDown);
            AddRow(this.serverSettingsTabPage, 2, "E-mail address", this.emailAddressTextBox);
            AddRow(this.serverSettingsTabPage, 3, "Phone number", this.phoneNumberTextBox);
            AddRow(this.serverSettingsTabPage, 4, "", this.proxyEnabledCheckBox);
            AddRow(this.serverSettingsTabPage, 5, "Proxy type", this.proxyTypeComboBox);
            AddRow(this.serverSettingsTabPage, 6, "Proxy host", this.proxyHostTextBox);
            AddRow(this.serverSettingsTabPage, 7, "Proxy port", this.proxyPortNumericUpDown);
            AddRow(this.serverSettingsTabPage, 8, "Proxy username", this.proxyUsernameTextBox);
            AddRow(this.serverSettingsTabPage, 9, "Proxy password", this.proxyPasswordTextBox);
            this.hubPortNumericUpDown.Maximum = 65535;
            this.proxyEnabledCheckBox.Text = "Connect through a SOCKS proxy";
            this.proxyTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.proxyTypeComboBox.Items.AddRange(new object[] { "SOCKS5", "SOCKS4a", "SOCKS4" });
            this.proxyPortNumericUpDown.Maximum = 65535;
            this.proxyPasswordTextBox.PasswordChar = '*';
            // 
            // penSettingsTabPage
            // 
            this.penSettingsTabPage.Controls.Add(this.pensListBox);
            this.penSettingsTabPage.Name = "penSettingsTabPage";
            this.penSettingsTabPage.Text = "Pens";
            this.pensListBox.Dock = DockStyle.Fill;
            this.pensListBox.HorizontalScrollbar = true;
            this.pensListBox.Name = "pensListBox";
            // 
            // penPusherSettingsTabPage
            // 
            this.penPusherSettingsTabPage.Name = "penPusherSettingsTabPage";
            this.penPusherSettingsTabPage.Text = "PenPusher";
            AddRow(this.penPusherSettingsTabPage, 0, "", this.hideWhenMinimizedCheckBox);
            AddRow(this.penPusherSettingsTabPage, 1, "Remove after (seconds)", this.removeAfterSecondsNumericUpDown);
            this.hideWhenMinimizedCheckBox.Text = "Hide when minimized";
            this.removeAfterSecondsNumericUpDown.Maximum = int.MaxValue;
            // 
            // okButton
            // 
            this.okButton.Location = new Point(272, 346);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.Text = "OK";
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(353, 346);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.Text = "Cancel";
            // 
            // SettingsForm
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(436, 378);
            this.Controls.Add(this.settingsTabControl);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.ShowInTaskbar = false;
            this.Text = "Settings";
            this.ResumeLayout(false);
        }

        private static void AddRow(TabPage page, int row, string label, Control control)
        {
            // Rows are 28 pixels apart: row 0 is at y = 12 and row 3 at y = 96, and each label
            // sits 3 pixels lower to line up with its control.
            int y = 12 + row * 28;
            if (label != "")
            {
                page.Controls.Add(new Label { Text = label, Location = new Point(8, y + 3), Size = new Size(200, 20) });
            }
            // An unlabelled control, such as a check box, starts at x = 8 and is 390 wide. A
            // labelled one starts at x = 212 and is 190 wide.
            control.Location = new Point(label == "" ? 8 : 212, y);
            control.Size = new Size(label == "" ? 390 : 190, 20);
            page.Controls.Add(control);
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            Settings settings = Settings.Default;
            settings.HubAddress = this.hubAddressTextBox.Text.Trim();
            // The cast cannot overflow because the control's maximum is 65535.
            settings.HubPort = (int)this.hubPortNumericUpDown.Value;
            settings.EmailAddress = this.emailAddressTextBox.Text.Trim();
            settings.PhoneNumber = this.phoneNumberTextBox.Text.Trim();
            settings.ProxyEnabled = this.proxyEnabledCheckBox.Checked;
            // Proxy type, username and password are stored as given, without trimming, so any
            // spaces in the credentials are kept.
            settings.ProxyType = this.proxyTypeComboBox.Text;
            settings.ProxyHost = this.proxyHostTextBox.Text.Trim();
            settings.ProxyPort = (int)this.proxyPortNumericUpDown.Value;
            settings.ProxyUsername = this.proxyUsernameTextBox.Text;
            settings.ProxyPassword = this.proxyPasswordTextBox.Text;
            settings.HideWhenMinimized = this.hideWhenMinimizedCheckBox.Checked;
            // The maximum was set to int.MaxValue, so the decimal always fits in an int.
            settings.RemoveAfterSeconds = (int)this.removeAfterSecondsNumericUpDown.Value;
            settings.Save();
            // The OK button has no DialogResult of its own, so the settings are saved before this
            // assignment closes the modal dialog.
            this.DialogResult = DialogResult.OK;
        }
    }
}
