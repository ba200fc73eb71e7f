namespace PenPusher.ApcAPI
{
    /// <summary>
    /// The return codes of the pen library.
    /// </summary>
    internal enum APC_Retval
    {
        OK = 0,
        NOSUCHPEN = 1,
        NOSUCHPAGE = 2,
        PAGETRANSACTIONALREADYSTARTED = 3
    }
}
