/*
 * Exception that carries only a message, which is passed to the base Exception.
 */
using System;

namespace PenPusher.PGCProvider
{
    class NoSuchPenException : Exception
    {
        public NoSuchPenException(string message) : base(message)
        { }
    }
}
