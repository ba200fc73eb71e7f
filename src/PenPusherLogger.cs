namespace PenPusher
{
    using Common.Logging;

    /// <summary>
    /// The one logger that the program's parts share; App.config says where it writes.
    /// </summary>
    internal static class PenPusherLogger
    {
        public static readonly ILog Logger = LogManager.GetLogger("PenPusher");
    }
}
