/*
 * Draws list rows for PenDocument items. Each row is tall enough for a 24-pixel status icon or two
 * lines of text, and shows the icon, the bold name, then the status followed by the message. When
 * bound to a PenDocumentStorage, the list sets itself as that storage's SynchronizingObject.
 */
namespace PenPusher
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Draws each document with an icon for its status, its name on the first line and its status
    /// and message on the second.
    /// </summary>
    public class ImageListBox : ListBox
    {
        private const int IconSize = 24;

        protected override void OnDataSourceChanged(EventArgs e)
        {
            // Only a PenDocumentStorage source is given this control; any other data source is
            // bound unchanged.
            PenDocumentStorage storage = this.DataSource as PenDocumentStorage;
            if (storage != null)
            {
                storage.SynchronizingObject = this;
            }
            base.OnDataSourceChanged(e);
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            // With a 13-pixel font: max(24, 26) + 6 = 32 pixels per row.
            e.ItemHeight = Math.Max(IconSize, 2 * this.Font.Height) + 6;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            // An index outside the items, such as -1, or an item that is not a document gets only
            // the background and the focus rectangle.
            PenDocument document = e.Index >= 0 && e.Index < this.Items.Count ? this.Items[e.Index] as PenDocument : null;
            if (document != null)
            {
                Rectangle bounds = e.Bounds;
                e.Graphics.DrawIcon(StatusIcon(document.Status), new Rectangle(bounds.X + 3, bounds.Y + 3, IconSize, IconSize));
                // Text starts 8 pixels past the icon width, which leaves room for the 3-pixel icon
                // inset.
                int textX = bounds.X + IconSize + 8;
                using (Font bold = new Font(e.Font, FontStyle.Bold))
                using (Brush brush = new SolidBrush(e.ForeColor))
                {
                    e.Graphics.DrawString(document.Name, bold, brush, textX, bounds.Y + 3);
                    e.Graphics.DrawString(document.Status + "  " + document.Message, e.Font, brush, textX, bounds.Y + 3 + e.Font.Height);
                }
            }
            e.DrawFocusRectangle();
        }

        /// <summary>
        /// Each known status has its own system icon; any other value gets the question icon.
        /// </summary>
        private static Icon StatusIcon(PenDocument.DocumentStatus status)
        {
            switch (status)
            {
                case PenDocument.DocumentStatus.Sending:
                    return SystemIcons.Shield;
                case PenDocument.DocumentStatus.OK:
                    return SystemIcons.Information;
                case PenDocument.DocumentStatus.Failed:
                    return SystemIcons.Error;
                case PenDocument.DocumentStatus.Deleted:
                    return SystemIcons.Warning;
                default:
                    return SystemIcons.Question;
            }
        }
    }
}
