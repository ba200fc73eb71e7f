/*
 * Drives two Windows Forms windows without showing them, reaching private members through
 * reflection. The settings form's OK handler must save a trimmed hub address, and the main
 * window's exit check must ask for confirmation while a pen is being read and then honour a No
 * answer.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using PenPusher;
using PenPusher.Properties;
using Xunit;

namespace PenPusherPC.Tests
{
    public class SettingsTests : TestEnvironment
    {
        [Fact]
        public void OkSavesTheTypedSettings()
        {
            Settings.Default.HubAddress = "";
            using (SettingsForm form = new SettingsForm { PenProvider = new PenProvider() })
            {
                ((TextBox)typeof(SettingsForm).GetField("hubAddressTextBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Text = " 127.0.0.1 ";
                Assert.Equal(3, form.SettingsTabControl.TabPages.Count);
                // Typing into the box must not change the setting before OK is clicked.
                Assert.Equal("", Settings.Default.HubAddress);

                typeof(SettingsForm).GetMethod("okButton_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });

                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
            // Reload rereads the saved store, so this shows OK persisted the value with the typed
            // spaces trimmed.
            Settings.Default.Reload();
            Assert.Equal("127.0.0.1", Settings.Default.HubAddress);
        }

        [Fact]
        public void QuitWhileAPenIsReadAsksFirstWhenTheWindowIsHidden()
        {
            PenProvider pens = new PenProvider();
            using (PenPusherGUI gui = new PenPusherGUI { PenDocumentStorage = Storage, HubCommunicator = new DocumentTests.FakeHub(), PenProvider = pens })
            using (Timer answer = new Timer { Interval = 100 })
            {
                // Reading Handle creates the window without showing it, which gives the
                // hidden-window case.
                IntPtr handle = gui.Handle;
                pens.OnPenActivityBegan();
                // Pumps pending messages so the GUI has handled the pen activity before the exit
                // check.
                Application.DoEvents();
                string asked = null;
                // A Windows Forms timer ticks on the UI thread, so it runs inside the confirm
                // box's modal loop, answers the first form other than the GUI with No and records
                // its title.
                answer.Tick += (sender, e) =>
                {
                    foreach (Form box in Application.OpenForms)
                    {
                        if (box != gui)
                        {
                            asked = box.Text;
                            box.DialogResult = DialogResult.No;
                            break;
                        }
                    }
                };
                answer.Start();

                // The call blocks in the confirm box until the timer answers it.
                object exit = typeof(PenPusherGUI).GetMethod("ShouldExit", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(gui, new object[] { CloseReason.WindowsShutDown });

                Storage.SynchronizingObject = null;
                Assert.Equal("Confirm quit", asked);
                Assert.Equal(false, exit);
            }
        }
    }
}
