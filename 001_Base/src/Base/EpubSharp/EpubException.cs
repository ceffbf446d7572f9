/*
 * Exception types for EPUB failures; the parse and write subclasses prefix the caller's message
 * with a fixed label, so the failing stage shows in the message text.
 */
using System;

namespace Base.EpubSharp
{
    public class EpubException : Exception
    {
        public EpubException(string message)
            : base(message)
        { }
    }

    public class EpubParseException : EpubException
    {
        public EpubParseException(string message)
            : base("EPUB parsing error: " + message)
        { }
    }

    public class EpubWriteException : EpubException
    {
        public EpubWriteException(string message)
            : base("EPUB write error: " + message)
        { }
    }
}
