namespace PenPusher.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The images and icons of Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("PenPusher.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static Bitmap logo_on
        {
            get { return (Bitmap)ResourceManager.GetObject("logo_on", Culture); }
        }

        internal static Bitmap logo_off
        {
            get { return (Bitmap)ResourceManager.GetObject("logo_off", Culture); }
        }

        internal static Bitmap penpusherlogo
        {
            get { return (Bitmap)ResourceManager.GetObject("penpusherlogo", Culture); }
        }

        internal static Icon penpushericon
        {
            get { return (Icon)ResourceManager.GetObject("penpushericon", Culture); }
        }

        internal static Icon attentionicon
        {
            get { return (Icon)ResourceManager.GetObject("attentionicon", Culture); }
        }
    }
}
