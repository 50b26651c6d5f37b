/*
 * Holds one three-byte pipe message made of a type and two byte parameters. GetMessageBuffer lays
 * them out in that order, and this is the buffer ServerPipe writes.
 */
using System.IO.Pipes;


class PipeMessage
{
    public byte _messageType;
    public byte _wParam;
    public byte _lParam;


    ///////////////////////////////////////////////////////////////////////////
    //
    // Constructor
    //
    ///////////////////////////////////////////////////////////////////////////

    public PipeMessage(byte messageType, byte wParam, byte lParam)
    {
        _messageType = messageType;
        _wParam = wParam;
        _lParam = lParam;
    }


    public byte[] GetMessageBuffer()
    {
        return new byte[] { _messageType, _wParam, _lParam };
    }
}
