using System;

static partial class DriverPort
{
    /// <summary>
    /// Hands each message the port receives to the dispatcher, on the port's listener thread.
    /// </summary>
    private static void HandleMessage(object sender, MessageEventArgs e)
    {
        PacketDispatcher.Process(e.Message());
    }
}
