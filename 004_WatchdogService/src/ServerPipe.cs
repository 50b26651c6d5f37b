/*
 * Sends PipeMessage buffers one way to a single client over the named pipe serviceToTrayPipe. The
 * constructor creates the pipe and starts a background thread that waits for a client; when a
 * client connects, that thread sends whatever was queued in the meantime. Send writes directly
 * while connected, and otherwise queues the message and makes sure a waiting thread is running.
 * Queue access is guarded by a lock on the queue itself.
 */
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Collections.Generic;


class ServerPipe
{
    private NamedPipeServerStream _pipeServer;

    // Waiting for connection...
    bool _waitingForConnection = false;

    // Msg queue
    const int MAX_MESSAGES_TO_QUE_COUNT = 10;
    Queue<PipeMessage> _pipeMessageQueue = new Queue<PipeMessage>();


    ///////////////////////////////////////////////////////////////////////////
    //
    // Constructor
    //
    ///////////////////////////////////////////////////////////////////////////

    public ServerPipe()
    {
        _pipeServer = new NamedPipeServerStream("serviceToTrayPipe", PipeDirection.Out);     
        WaitForConnection();
    }



#region Pipe connection handling

    private void WaitForConnection()
    {
        if (!_waitingForConnection)
        {
            // Set before the thread starts, so a Send right after this starts no second thread.
            _waitingForConnection = true;
            Thread _thread = new Thread(new ThreadStart(WaitForConnectionThread));
            // A background thread: waiting for a tray does not keep the process alive.
            _thread.IsBackground = true;
            _thread.Start();
        }
    }


    void WaitForConnectionThread()
    {
        while (true)
        {
            try
            {
                _pipeServer.WaitForConnection();
                break;
            }
            catch (IOException)
            {
                // Disconnect drops the broken connection so WaitForConnection can be called again,
                // and the one-second pause keeps a repeating error from spinning the loop.
                _pipeServer.Disconnect();
                Thread.Sleep(1000);
            }
        }

        // Cleared before draining the queue, so a queued send that fails below can start a new
        // waiting thread.
        _waitingForConnection = false;
        SendQueuedMessages();
    }

#endregion


#region Sending pipe msgs (with msg queing)

    public bool Send(PipeMessage message)
    {
        return Send(message, true);
    }


    private bool Send(PipeMessage message, bool queueMessageIfBusy)
    {
        if (_pipeServer.IsConnected)
        {
            try
            {
                // Writes exactly the three bytes from GetMessageBuffer.
                _pipeServer.Write(message.GetMessageBuffer(), 0, 3);
                return true;
            }
            catch (IOException)
            {
                // The client left after the IsConnected check: the message is handled below like
                // one sent while no client is connected.
            }
        }

        if (queueMessageIfBusy)
        {
            lock (_pipeMessageQueue)
            {
                // The oldest message is dropped only when more than 10 are already queued, so the
                // queue holds at most 11 after this enqueue.
                if (_pipeMessageQueue.Count > MAX_MESSAGES_TO_QUE_COUNT)
                {
                    _pipeMessageQueue.Dequeue();
                }

                _pipeMessageQueue.Enqueue(message);
            }
        }

        if (!_waitingForConnection)
        {
            WaitForConnection();
        }

        return false;
    }


    private void SendQueuedMessages()
    {
        lock (_pipeMessageQueue)
        {
            while (_pipeMessageQueue.Count > 0)
            {
                PipeMessage _message = _pipeMessageQueue.Dequeue();
                
                if (_message != null)
                {
                    // Queueing is off here. If it were on, a failed send would put the message
                    // back into the queue being drained, and this loop would not end while no
                    // client is connected.
                    Send(_message, false);
                }
            }
        }
    }


#endregion

}
