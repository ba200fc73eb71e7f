/*
 * Holds four revision strings reported for a pen (hardware, application, parameter and
 * customization) and formats them as one labelled line for display or logging.
 */
using System.Windows.Forms;


namespace PenPusher.ApcAPI
{
    public struct PenRevisions
    {
        public string Hardware { get; private set; }
        public string ApplicationSoftware { get; private set; }
        public string ParameterSoftware { get; private set; }
        public string CustomizationSoftware { get; private set; }

        /// <summary>
        /// The chained this() call zero-initializes the struct first, which C# requires before a
        /// struct constructor may assign auto-implemented properties through their setters.
        /// </summary>
        public PenRevisions(string hardware, string applicationSoftware, string parameterSoftware, string customizationSoftware) : this()
        {
            Hardware = hardware;
            ApplicationSoftware = applicationSoftware;
            ParameterSoftware = parameterSoftware;
            CustomizationSoftware = customizationSoftware;
        }

        /// <summary>
        /// Null values show as empty text after their labels, since string.Format writes nothing
        /// for a null argument.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Hardware: {0}, ApplicationSoftware: {1}, ParameterSoftware: {2}, CustomizationSoftware: {3}", Hardware, ApplicationSoftware, ParameterSoftware, CustomizationSoftware);
        }
    }


   
}
