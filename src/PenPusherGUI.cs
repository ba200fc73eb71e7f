/*
 * Main window that lists stored pen documents, lets the user resend, delete or view the history of
 * selected ones, opens the settings and about dialogs, and shows hub connection and "APCS" service
 * state. The storage, hub communicator and pen provider arrive through write-only properties,
 * which bind the list and subscribe to their events. Both timers start enabled inside
 * InitializeComponent, and the one-second tick reads hubCommunicator, so HubCommunicator has to be
 * set before the first tick. Closing the window normally only hides it to the tray; the Quit items
 * and non-user close reasons really exit, after confirmation if work is still going on.
 */
namespace PenPusher
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using PenPusher.Hub;
    using PenPusher.Properties;
    using Common.Logging;
    using System.ServiceProcess;
    public class PenPusherGUI : Form
    {
        /// <summary>
        /// Owns the timers, image lists, context menus and tray icon created in
        /// InitializeComponent, so they are disposed together in Dispose.
        /// </summary>
        private IContainer components;
        private Panel flowLayoutPanel1;
        private Panel panel1;
        private PictureBox pictureBox1;
        private ImageList tabImages;
        private NotifyIcon systemTrayNotifyIcon;
        private ContextMenuStrip penDocumentListContextMenuStrip;
        private ToolStripMenuItem resendToolStripMenuItem;
        private MenuStrip mainMenuStrip;
        private ImageListBox penDocumentsListBox;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem quitToolStripMenuItem;
        private ToolStripMenuItem editToolStripMenuItem;
        private ToolStripMenuItem penSettingsToolStripMenuItem;
        private ToolStripMenuItem serverSettingsToolStripMenuItem;
        private StatusStrip statusStrip1;
        private SplitContainer splitContainer1;
        private ContextMenuStrip systemTrayContextMenuStrip;
        private ToolStripMenuItem quitStripMenuItem;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private ToolStripMenuItem historyToolStripMenuItem;
        private ServiceController apcsServiceController;
        private Label noDocumentsInListLabel;
        private ToolStripMenuItem penPusherSettingsToolStripMenuItem;
        private RightPanel rightPanel1;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.Timer connectionStatusTimer;
        private ImageList connectionStatusImageList;
        private BlendPanel connectionStatusBlendPanel;
        private ToolStripStatusLabel apcsStatusLabel;
        private ToolStripProgressBar penActivityProgressBar;
        private System.Windows.Forms.Timer apcsStatusCheckTimer;

        /// <summary>
        /// These three collaborators are set only through the property setters below, never in the
        /// constructor.
        /// </summary>
        private IHubCommunicator hubCommunicator;
        private PenProvider penProvider;
        private PenDocumentStorage penDocumentStorage;

        string tempDestinationPath;
        ILog logger = PenPusherLogger.Logger;

        /// <summary>
        /// Created once and reused by the service check timer on every tick rather than converted
        /// each time.
        /// </summary>
        private Bitmap warningImage = SystemIcons.Warning.ToBitmap();
        private Bitmap errorImage = SystemIcons.Error.ToBitmap();

        public PenPusherGUI()
        {
            // Builds and wires every control; both timers are already enabled when this returns.
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // Only the components container is disposed here; child controls in Controls are
            // disposed by the base Form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Context menu handlers look items up by their Name strings, so renaming an item here
        /// breaks them. Both Quit items share one Click handler. The "no documents" label is added
        /// to Panel1 before the list box, so it sits in front of it when visible.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PenPusherGUI));
            this.penDocumentListContextMenuStrip = new ContextMenuStrip(this.components);
            this.resendToolStripMenuItem = new ToolStripMenuItem();
            this.deleteToolStripMenuItem = new ToolStripMenuItem();
            this.historyToolStripMenuItem = new ToolStripMenuItem();
            this.tabImages = new ImageList(this.components);
            this.flowLayoutPanel1 = new Panel();
            this.splitContainer1 = new SplitContainer();
            this.noDocumentsInListLabel = new Label();
            this.penDocumentsListBox = new ImageListBox();
            this.panel1 = new Panel();
            this.connectionStatusBlendPanel = new BlendPanel();
            this.pictureBox1 = new PictureBox();
            this.rightPanel1 = new RightPanel();
            this.statusStrip1 = new StatusStrip();
            this.apcsStatusLabel = new ToolStripStatusLabel();
            this.penActivityProgressBar = new ToolStripProgressBar();
            this.mainMenuStrip = new MenuStrip();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.quitToolStripMenuItem = new ToolStripMenuItem();
            this.editToolStripMenuItem = new ToolStripMenuItem();
            this.serverSettingsToolStripMenuItem = new ToolStripMenuItem();
            this.penSettingsToolStripMenuItem = new ToolStripMenuItem();
            this.penPusherSettingsToolStripMenuItem = new ToolStripMenuItem();
            this.helpToolStripMenuItem = new ToolStripMenuItem();
            this.aboutToolStripMenuItem = new ToolStripMenuItem();
            this.systemTrayNotifyIcon = new NotifyIcon(this.components);
            this.systemTrayContextMenuStrip = new ContextMenuStrip(this.components);
            this.quitStripMenuItem = new ToolStripMenuItem();
            this.apcsServiceController = new ServiceController();
            this.connectionStatusTimer = new System.Windows.Forms.Timer(this.components);
            this.connectionStatusImageList = new ImageList(this.components);
            this.apcsStatusCheckTimer = new System.Windows.Forms.Timer(this.components);
            this.penDocumentListContextMenuStrip.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.statusStrip1.SuspendLayout();
            this.mainMenuStrip.SuspendLayout();
            this.systemTrayContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // penDocumentListContextMenuStrip
            // 
            this.penDocumentListContextMenuStrip.Items.AddRange(new ToolStripItem[] {
                this.resendToolStripMenuItem,
                this.deleteToolStripMenuItem,
                this.historyToolStripMenuItem});
            this.penDocumentListContextMenuStrip.Name = "contextMenuStrip1";
            this.penDocumentListContextMenuStrip.Size = new Size(122, 70);
            this.penDocumentListContextMenuStrip.Opening += new CancelEventHandler(this.penDocumentListContextMenuStrip_Opening);
            this.penDocumentListContextMenuStrip.ItemClicked += new ToolStripItemClickedEventHandler(this.penDocumentListContextMenuStrip_ItemClicked);
            // 
            // resendToolStripMenuItem
            // 
            this.resendToolStripMenuItem.Name = "resendToolStripMenuItem";
            this.resendToolStripMenuItem.Size = new Size(121, 22);
            this.resendToolStripMenuItem.Text = "Resend";
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new Size(121, 22);
            this.deleteToolStripMenuItem.Text = "Delete";
            // 
            // historyToolStripMenuItem
            // 
            this.historyToolStripMenuItem.Name = "historyToolStripMenuItem";
            this.historyToolStripMenuItem.Size = new Size(121, 22);
            this.historyToolStripMenuItem.Text = "History";
            // 
            // tabImages
            // 
            this.tabImages.ImageStream = ((ImageListStreamer)(resources.GetObject("tabImages.ImageStream")));
            this.tabImages.TransparentColor = Color.Transparent;
            this.tabImages.Images.SetKeyName(0, "hire me.png");
            this.tabImages.Images.SetKeyName(1, "author-24.png");
            this.tabImages.Images.SetKeyName(2, "Transfer.png");
            this.tabImages.Images.SetKeyName(3, "Service.png");
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.splitContainer1);
            this.flowLayoutPanel1.Controls.Add(this.statusStrip1);
            this.flowLayoutPanel1.Controls.Add(this.mainMenuStrip);
            this.flowLayoutPanel1.Dock = DockStyle.Fill;
            this.flowLayoutPanel1.Location = new Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new Size(692, 623);
            this.flowLayoutPanel1.TabIndex = 1;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.FixedPanel = FixedPanel.Panel2;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new Point(0, 24);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.noDocumentsInListLabel);
            this.splitContainer1.Panel1.Controls.Add(this.penDocumentsListBox);
            this.splitContainer1.Panel1.Controls.Add(this.panel1);
            this.splitContainer1.Panel2.BackgroundImageLayout = ImageLayout.Stretch;
            this.splitContainer1.Panel2.Controls.Add(this.rightPanel1);
            this.splitContainer1.Size = new Size(692, 577);
            this.splitContainer1.SplitterDistance = 491;
            this.splitContainer1.TabIndex = 4;
            // 
            // noDocumentsInListLabel
            // 
            this.noDocumentsInListLabel.BackColor = Color.Transparent;
            this.noDocumentsInListLabel.Dock = DockStyle.Fill;
            this.noDocumentsInListLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.noDocumentsInListLabel.ForeColor = SystemColors.InactiveCaption;
            this.noDocumentsInListLabel.Location = new Point(0, 38);
            this.noDocumentsInListLabel.Margin = new Padding(5);
            this.noDocumentsInListLabel.Name = "noDocumentsInListLabel";
            this.noDocumentsInListLabel.Size = new Size(491, 539);
            this.noDocumentsInListLabel.TabIndex = 3;
            this.noDocumentsInListLabel.Text = "No documents in list";
            this.noDocumentsInListLabel.TextAlign = ContentAlignment.MiddleCenter;
            this.noDocumentsInListLabel.Visible = false;
            // 
            // penDocumentsListBox
            // 
            this.penDocumentsListBox.ContextMenuStrip = this.penDocumentListContextMenuStrip;
            this.penDocumentsListBox.Dock = DockStyle.Fill;
            this.penDocumentsListBox.DrawMode = DrawMode.OwnerDrawVariable;
            this.penDocumentsListBox.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.penDocumentsListBox.FormattingEnabled = true;
            this.penDocumentsListBox.ItemHeight = 14;
            this.penDocumentsListBox.Location = new Point(0, 38);
            this.penDocumentsListBox.Name = "penDocumentsListBox";
            this.penDocumentsListBox.SelectionMode = SelectionMode.MultiExtended;
            this.penDocumentsListBox.Size = new Size(491, 539);
            this.penDocumentsListBox.TabIndex = 2;
            this.penDocumentsListBox.KeyUp += new KeyEventHandler(this.penDocumentsListBox_KeyUp);
            this.penDocumentsListBox.MouseDown += new MouseEventHandler(this.penDocumentsListBox_MouseDown);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.connectionStatusBlendPanel);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new Point(0, 0);
            this.panel1.MinimumSize = new Size(0, 38);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(491, 38);
            this.panel1.TabIndex = 0;
            // 
            // connectionStatusBlendPanel
            // 
            this.connectionStatusBlendPanel.Blend = 0F;
            this.connectionStatusBlendPanel.Image1 = Properties.Resources.logo_on;
            this.connectionStatusBlendPanel.Image2 = Properties.Resources.logo_off;
            this.connectionStatusBlendPanel.Location = new Point(9, 6);
            this.connectionStatusBlendPanel.Name = "connectionStatusBlendPanel";
            this.connectionStatusBlendPanel.Size = new Size(25, 25);
            this.connectionStatusBlendPanel.TabIndex = 3;
            this.connectionStatusBlendPanel.Click += new EventHandler(this.connectionStatusBlendPanel_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = Properties.Resources.penpusherlogo;
            this.pictureBox1.Location = new Point(33, 6);
            this.pictureBox1.Margin = new Padding(0, 0, 0, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(105, 25);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // rightPanel1
            // 
            this.rightPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.rightPanel1.Dock = DockStyle.Fill;
            this.rightPanel1.Location = new Point(0, 0);
            this.rightPanel1.Name = "rightPanel1";
            this.rightPanel1.Size = new Size(197, 577);
            this.rightPanel1.TabIndex = 0;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new ToolStripItem[] {
                this.apcsStatusLabel,
                this.penActivityProgressBar});
            this.statusStrip1.Location = new Point(0, 601);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(692, 22);
            this.statusStrip1.TabIndex = 3;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // apcsStatusLabel
            // 
            this.apcsStatusLabel.Name = "apcsStatusLabel";
            this.apcsStatusLabel.Size = new Size(109, 17);
            this.apcsStatusLabel.Text = "toolStripStatusLabel1";
            this.apcsStatusLabel.Visible = false;
            // 
            // penActivityProgressBar
            // 
            this.penActivityProgressBar.ForeColor = Color.FromArgb(19, 125, 146);
            this.penActivityProgressBar.Name = "penActivityProgressBar";
            this.penActivityProgressBar.Size = new Size(100, 16);
            this.penActivityProgressBar.Style = ProgressBarStyle.Marquee;
            this.penActivityProgressBar.Visible = false;
            // 
            // mainMenuStrip
            // 
            this.mainMenuStrip.BackColor = SystemColors.Menu;
            this.mainMenuStrip.Items.AddRange(new ToolStripItem[] {
                this.fileToolStripMenuItem,
                this.editToolStripMenuItem,
                this.helpToolStripMenuItem});
            this.mainMenuStrip.Location = new Point(0, 0);
            this.mainMenuStrip.Name = "mainMenuStrip";
            this.mainMenuStrip.RenderMode = ToolStripRenderMode.System;
            this.mainMenuStrip.Size = new Size(692, 24);
            this.mainMenuStrip.TabIndex = 1;
            this.mainMenuStrip.Text = "Main menu";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.quitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new Size(35, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // quitToolStripMenuItem
            // 
            this.quitToolStripMenuItem.Name = "quitToolStripMenuItem";
            this.quitToolStripMenuItem.Size = new Size(105, 22);
            this.quitToolStripMenuItem.Text = "Quit";
            this.quitToolStripMenuItem.Click += new EventHandler(this.quitStripMenuItem_Click);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.serverSettingsToolStripMenuItem,
                this.penSettingsToolStripMenuItem,
                this.penPusherSettingsToolStripMenuItem});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new Size(37, 20);
            this.editToolStripMenuItem.Text = "Edit";
            // 
            // serverSettingsToolStripMenuItem
            // 
            this.serverSettingsToolStripMenuItem.Name = "serverSettingsToolStripMenuItem";
            this.serverSettingsToolStripMenuItem.Size = new Size(177, 22);
            this.serverSettingsToolStripMenuItem.Text = "Server settings";
            this.serverSettingsToolStripMenuItem.Click += new EventHandler(this.serverSettingsToolStripMenuItem_Click);
            // 
            // penSettingsToolStripMenuItem
            // 
            this.penSettingsToolStripMenuItem.Name = "penSettingsToolStripMenuItem";
            this.penSettingsToolStripMenuItem.Size = new Size(177, 22);
            this.penSettingsToolStripMenuItem.Text = "Pen settings";
            this.penSettingsToolStripMenuItem.Click += new EventHandler(this.penSettingsToolStripMenuItem_Click);
            // 
            // penPusherSettingsToolStripMenuItem
            // 
            this.penPusherSettingsToolStripMenuItem.Name = "penPusherSettingsToolStripMenuItem";
            this.penPusherSettingsToolStripMenuItem.Size = new Size(177, 22);
            this.penPusherSettingsToolStripMenuItem.Text = "PenPusher settings";
            this.penPusherSettingsToolStripMenuItem.Click += new EventHandler(this.penPusherSettingsToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new Size(40, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new Size(114, 22);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // systemTrayNotifyIcon
            // 
            this.systemTrayNotifyIcon.ContextMenuStrip = this.systemTrayContextMenuStrip;
            this.systemTrayNotifyIcon.Icon = ((Icon)(resources.GetObject("systemTrayNotifyIcon.Icon")));
            this.systemTrayNotifyIcon.Text = "PenPusherPC";
            this.systemTrayNotifyIcon.Visible = true;
            this.systemTrayNotifyIcon.Click += new EventHandler(this.systemTrayNotifyIcon_Click);
            // 
            // systemTrayContextMenuStrip
            // 
            this.systemTrayContextMenuStrip.Items.AddRange(new ToolStripItem[] {
                this.quitStripMenuItem});
            this.systemTrayContextMenuStrip.Name = "systemTrayContextMenuStrip";
            this.systemTrayContextMenuStrip.Size = new Size(106, 26);
            // 
            // quitStripMenuItem
            // 
            this.quitStripMenuItem.Name = "quitStripMenuItem";
            this.quitStripMenuItem.Size = new Size(105, 22);
            this.quitStripMenuItem.Text = "Quit";
            this.quitStripMenuItem.Click += new EventHandler(this.quitStripMenuItem_Click);
            // 
            // apcsServiceController
            // 
            this.apcsServiceController.ServiceName = "APCS";
            // 
            // connectionStatusTimer
            // 
            this.connectionStatusTimer.Enabled = true;
            this.connectionStatusTimer.Interval = 1000;
            this.connectionStatusTimer.Tick += new EventHandler(this.connectionStatusTimer_Tick);
            // 
            // connectionStatusImageList
            // 
            this.connectionStatusImageList.ImageStream = ((ImageListStreamer)(resources.GetObject("connectionStatusImageList.ImageStream")));
            this.connectionStatusImageList.TransparentColor = Color.Transparent;
            this.connectionStatusImageList.Images.SetKeyName(0, "logo_on.png");
            this.connectionStatusImageList.Images.SetKeyName(1, "logo_off.png");
            // 
            // apcsStatusCheckTimer
            // 
            this.apcsStatusCheckTimer.Enabled = true;
            this.apcsStatusCheckTimer.Interval = 5000;
            this.apcsStatusCheckTimer.Tick += new EventHandler(this.apcsStatusCheckTimer_Tick);
            // 
            // PenPusherGUI
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(692, 623);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.mainMenuStrip;
            this.MinimumSize = new Size(700, 650);
            this.Name = "PenPusherGUI";
            this.Text = "PenPusher";
            this.FormClosing += new FormClosingEventHandler(this.PenPusherGUI_FormClosing);
            this.Shown += new EventHandler(this.PenPusherGUI_Shown);
            this.Resize += new EventHandler(this.PenPusherGUI_Resize);
            this.penDocumentListContextMenuStrip.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.mainMenuStrip.ResumeLayout(false);
            this.mainMenuStrip.PerformLayout();
            this.systemTrayContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Binds the list box directly to the storage and shows the empty-list label when the
        /// storage holds zero documents.
        /// </summary>
        public PenDocumentStorage PenDocumentStorage
        {
            set
            {
                penDocumentStorage = value;
                penDocumentsListBox.DataSource = penDocumentStorage;
                noDocumentsInListLabel.Visible = penDocumentStorage.Count == 0;
                penDocumentStorage.ListChanged += penDocumentsDataSource_ListChanged;
            }
        }

        /// <summary>
        /// Keeps the empty-list label in step with every add or remove in the storage.
        /// </summary>
        private void penDocumentsDataSource_ListChanged(object sender, ListChangedEventArgs e)
        {
            noDocumentsInListLabel.Visible = penDocumentStorage.Count == 0;
        }

        /// <summary>
        /// Subscribes to status and popup events; status changes are only logged, the icon is
        /// updated by polling in connectionStatusTimer_Tick.
        /// </summary>
        public IHubCommunicator HubCommunicator
        {
            set
            {
                hubCommunicator = value;
                hubCommunicator.StatusChanged += hubCommunicator_StatusChanged;
                hubCommunicator.PopupMessageReceived += hubCommunicator_PopupMessageReceived;
            }
        }

        /// <summary>
        /// Shares the same provider with the right panel and the settings form.
        /// </summary>
        public PenProvider PenProvider
        {
            set
            {
                penProvider = value;
                penProvider.PenActivityBegan += penProvider_PenActivityBegan;
                penProvider.PenActivityEnded += penProvider_PenActivityEnded;
                rightPanel1.PenProvider = penProvider;
            }
        }

        /// <summary>
        /// BeginInvoke posts the change to the UI thread without blocking the thread that raised
        /// the event.
        /// </summary>
        private void penProvider_PenActivityEnded()
        {
            this.BeginInvoke(new MethodInvoker(() =>
            {
                // Hiding the bar also tells ShouldExit that pen activity has finished.
                penActivityProgressBar.Visible = false;
            }));
        }

        private void penProvider_PenActivityBegan()
        {
            this.BeginInvoke(new MethodInvoker(() =>
            {
                penActivityProgressBar.Visible = true;
            }));
        }

        private void hubCommunicator_PopupMessageReceived(object sender, HubEvent e)
        {
            CenterWinDialog.ShowMessageBox(this, e.Message, e.Title);
        }

        private void hubCommunicator_StatusChanged(object sender, HubEvent e)
        {
            logger.Debug("Hub status changed. Is now connected: " + ((IHubCommunicator)sender).Connected);
        }

        private enum ConnectionImage
        {
            Online,
            Offline
        }

        readonly int BallonTipTimeout = 2500;
        /// <summary>
        /// Safe to call from any thread: off the UI thread it re-posts itself via BeginInvoke and
        /// returns. The balloon title is the assembly name, a space, then its version, shown for
        /// 2500 ms.
        /// </summary>
        public void ShowSystemTrayNotification(string tipText, ToolTipIcon icon)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(() => ShowSystemTrayNotification(tipText, icon)));
                return;
            }
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            systemTrayNotifyIcon.ShowBalloonTip(BallonTipTimeout,
                        Assembly.GetExecutingAssembly().GetName().Name + " " + version,
                        tipText, icon);
        }


        private void hubPortTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Lets only digits and backspace (char 8) through; any other key is marked handled and
            // dropped.
            e.Handled = !char.IsDigit(e.KeyChar) && !(e.KeyChar == 8);
        }

        /// <summary>
        /// Backspace and Delete both delete the current selection.
        /// </summary>
        private void penDocumentsListBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete)
            {
                DeleteDocuments(GetSelectedDocuments());
            }
        }

        /// <summary>
        /// Asks for confirmation only when more than one document is selected; one document is
        /// deleted without asking, and an empty array does nothing. Documents that cannot be
        /// deleted or are no longer in storage are skipped. BeginUpdate/EndUpdate keeps the list
        /// from repainting after each removal.
        /// </summary>
        private void DeleteDocuments(PenDocument[] selectedDocuments)
        {
            if (selectedDocuments.Length > 1)
            {
                DialogResult result = CenterWinDialog.ShowMessageBox(this,
                    "Do you really want to delete the " + selectedDocuments.Length + " selected documents?",
                    "Confirm delete documents", MessageBoxButtons.YesNo);
                if (result != DialogResult.Yes)
                {
                    return;
                }
            }

            penDocumentsListBox.BeginUpdate();
            foreach (PenDocument doc in selectedDocuments)
            {
                if (doc.CanBeDeleted && penDocumentStorage.Contains(doc))
                {
                    penDocumentStorage.Remove(doc);
                }
            }
            penDocumentsListBox.EndUpdate();
        }

        public DialogResult ShowErrorMessageBox(string text, string caption)
        {
            // Uses the Hand icon so the box shows as an error.
            return CenterWinDialog.ShowMessageBox(this, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// On right-click over a row that is not selected, selection is cleared and moved to that
        /// row, so the context menu acts on it. Right-clicking a row already in a multi-selection
        /// keeps the whole set; clicking empty space (index -1) leaves the selection unchanged.
        /// </summary>
        private void penDocumentsListBox_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                Point clickedPoint = new Point(e.X, e.Y);
                int index = penDocumentsListBox.IndexFromPoint(clickedPoint);
                if (index > -1 && !penDocumentsListBox.SelectedIndices.Contains(index))
                {
                    logger.Debug("About to select index " + index + " . Selected items:" + penDocumentsListBox.SelectedIndices.Count);
                    penDocumentsListBox.SelectedIndex = -1;
                    penDocumentsListBox.SelectedIndex = index;
                    logger.Trace(penDocumentsListBox.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Dispatches on the clicked item's Name. Resend skips documents with CanBeResent false;
        /// History opens one modeless window per selected document.
        /// </summary>
        private void penDocumentListContextMenuStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            PenDocument[] selectedItems = GetSelectedDocuments();

            if (e.ClickedItem.Name == "resendToolStripMenuItem")
            {
                foreach (PenDocument document in selectedItems)
                {
                    if (document.CanBeResent)
                    {
                        logger.Debug("Resending: " + document);
                        document.Resend();
                    }
                }
            }
            else if (e.ClickedItem.Name == "deleteToolStripMenuItem")
            {
                DeleteDocuments(selectedItems);
            }
            else if (e.ClickedItem.Name == "historyToolStripMenuItem")
            {
                foreach (PenDocument document in selectedItems)
                {
                    HistoryForm historyForm = new HistoryForm(document);
                    historyForm.Show(this);
                    // Set after Show so it overrides the form's own start position, placing each
                    // window 50 px right and down from the main window.
                    historyForm.Location = new Point(this.Location.X + 50, this.Location.Y + 50);
                }
            }
        }

        /// <summary>
        /// Resend and Delete start disabled and are enabled if at least one selected document
        /// allows them, so with nothing selected both stay off. History is never disabled.
        /// </summary>
        private void penDocumentListContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            ContextMenuStrip menuStrip = (ContextMenuStrip)sender;
            menuStrip.Items["resendToolStripMenuItem"].Enabled = false;
            menuStrip.Items["deleteToolStripMenuItem"].Enabled = false;

            PenDocument[] selectedDocuments = GetSelectedDocuments();
            foreach (PenDocument document in selectedDocuments)
            {
                if (document.CanBeResent)
                    menuStrip.Items["resendToolStripMenuItem"].Enabled = true;
                if (document.CanBeDeleted)
                    menuStrip.Items["deleteToolStripMenuItem"].Enabled = true;
            }
        }

        /// <summary>
        /// Copies the selection into a fixed array so DeleteDocuments can remove items from the
        /// bound storage while looping without the live selection changing under it.
        /// </summary>
        private PenDocument[] GetSelectedDocuments()
        {
            PenDocument[] selectedItems = new PenDocument[penDocumentsListBox.SelectedIndices.Count];
            penDocumentsListBox.SelectedItems.CopyTo(selectedItems, 0);
            return selectedItems;
        }

        private void serverSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            showSettingsForm(SettingsForm.Tab.ServerSettings);
        }

        private void penSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            showSettingsForm(SettingsForm.Tab.PenSettings);
        }

        private void penPusherSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            showSettingsForm(SettingsForm.Tab.PenPusherSettings);
        }

        /// <summary>
        /// The enum value is cast straight to the tab index, so Tab's member order must match the
        /// tab order. Shown modally, centred on this window.
        /// </summary>
        private void showSettingsForm(SettingsForm.Tab tab)
        {
            SettingsForm settingsForm = new SettingsForm
            {
                PenPusherGUI = this,
                PenProvider = penProvider,
                StartPosition = FormStartPosition.CenterParent
            };
            settingsForm.SettingsTabControl.SelectedIndex = (int)tab;
            settingsForm.ShowDialog(this);
        }

        /// <summary>
        /// Set by the Quit items just before Close so ShouldExit can tell a real quit from clicking
        /// the window's close button.
        /// </summary>
        private bool fileExit = false;

        private void PenPusherGUI_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A plain user close cancels the close and hides the window, leaving the app in the
            // tray.
            if (!ShouldExit(e.CloseReason))
            {
                this.Hide();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Exits on Quit or any close reason other than UserClosing, such as Windows shutdown. If
        /// the activity bar is shown or storage has documents still sending, the user must confirm;
        /// answering No keeps running. The finally block resets fileExit, so a declined quit does
        /// not turn the next close-button click into an exit.
        /// </summary>
        private bool ShouldExit(CloseReason reason)
        {
            try
            {
                if (fileExit || (reason != CloseReason.UserClosing))
                {
                    if (penActivityProgressBar.Available || penDocumentStorage.HasSendingDocuments())
                    {
                        DialogResult result = CenterWinDialog.ShowMessageBox(this,
                            "PenPusher is working. Are you sure you want to quit?",
                            "Confirm quit", MessageBoxButtons.YesNo);
                        if (result == DialogResult.No)
                        {
                            return false;
                        }
                    }
                    return true;
                }

                return false;
            }
            finally
            {
                fileExit = false;
            }
        }

        /// <summary>
        /// Handles both File &gt; Quit and the tray menu's Quit.
        /// </summary>
        private void quitStripMenuItem_Click(object sender, EventArgs e)
        {
            fileExit = true;
            Close();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AboutBox box = new AboutBox();
            box.ShowDialog(this);
        }

        /// <summary>
        /// Brings the window back after it was hidden by closing or minimizing.
        /// </summary>
        private void systemTrayNotifyIcon_Click(object sender, EventArgs e)
        {
            this.Show();
            this.WindowState = FormWindowState.Normal;
        }

        private void PenPusherGUI_Resize(object sender, EventArgs e)
        {
            // Hides only when the HideWhenMinimized setting is on; otherwise the window stays
            // minimized on the taskbar.
            if (Properties.Settings.Default.HideWhenMinimized && this.WindowState == FormWindowState.Minimized)
            {
                this.Hide();
            }
        }

        private void PenPusherGUI_Shown(object sender, EventArgs e)
        {
            // If hub address, email or phone number is empty, opens Server settings on first show
            // so the user can fill them in.
            if (string.IsNullOrEmpty(Settings.Default.HubAddress) ||
                string.IsNullOrEmpty(Settings.Default.EmailAddress) ||
                string.IsNullOrEmpty(Settings.Default.PhoneNumber))
            {
                showSettingsForm(SettingsForm.Tab.ServerSettings);
            }
        }

        /// <summary>
        /// Toggles between 0 and 1 each tick while disconnected: from 0 it becomes 1 (normal icon),
        /// from 1 it becomes 0 (attention icon), so the tray icon blinks on a two-second cycle. It
        /// is not reset on reconnect.
        /// </summary>
        int currentStatusImageIndex = 0;
        private void connectionStatusTimer_Tick(object sender, EventArgs e)
        {
            // Both flags must be true to count as online; either one false starts the blend
            // animation and the blinking.
            if (hubCommunicator.ConnectionAvailable && hubCommunicator.Connected)
            {
                connectionStatusBlendPanel.Animate = false;
                systemTrayNotifyIcon.Icon = Properties.Resources.penpushericon;
            }
            else
            {
                connectionStatusBlendPanel.Animate = true;

                currentStatusImageIndex = (currentStatusImageIndex + 1) % 2;

                if (currentStatusImageIndex == 0)
                {
                    systemTrayNotifyIcon.Icon = Properties.Resources.attentionicon;
                }
                else
                {
                    systemTrayNotifyIcon.Icon = Properties.Resources.penpushericon;
                }
            }
        }

        private void connectionStatusBlendPanel_Click(object sender, EventArgs e)
        {
            // Manual reconnect; clicking while connected does nothing.
            if (!hubCommunicator.Connected)
            {
                hubCommunicator.Connect();
            }
        }

        private void apcsStatusCheckTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Refresh is needed because ServiceController caches the last status it read.
                apcsServiceController.Refresh();
                // Stopped, paused and any pending state all count as not running and show the
                // warning.
                if (apcsServiceController.Status != ServiceControllerStatus.Running)
                {
                    apcsStatusLabel.Image = warningImage;
                    apcsStatusLabel.Visible = true;
                    apcsStatusLabel.Text = "Anoto Digital Pen USB Service is not running. PenPusher will not be able to detect docked pens until the service is running.";
                }
                else
                {
                    apcsStatusLabel.Image = null;
                    apcsStatusLabel.Visible = false;
                    apcsStatusLabel.Text = "";
                }
            }
            catch (InvalidOperationException)
            {
                apcsStatusLabel.Image = errorImage;
                apcsStatusLabel.Visible = true;
                apcsStatusLabel.Text = "Anoto Digital Pen USB Service is not installed. PenPusher will not be able to detect docked pens until the service is installed and running.";
            }

        }
    }
}
