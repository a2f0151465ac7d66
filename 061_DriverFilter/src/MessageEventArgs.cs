/*
 * Passes one MessageBuffer to handlers; Message() returns the same instance given to the
 * constructor.
 */
using System;


internal sealed class MessageEventArgs : EventArgs
{
    public MessageEventArgs(MessageBuffer message)
    {
        mMessage = message;
    }

    // Methods.
    public MessageBuffer Message()
    {
        return this.mMessage;
    }

    // Members.
    MessageBuffer mMessage;
}
