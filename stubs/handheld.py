#!/usr/bin/env python3
# Stand-in for the FenneRex handheld instrument at the far end of the serial cable (a device, not rebuilt here).
# It opens a pseudo-terminal pair, prints the name of the port to give MyComPort as its first line, then
# answers each frame that arrives (the bytes up to and including CR LF) by sending the same bytes back,
# followed by $ACK CR LF unless the frame was $ACK, $NAK or $ABORT. It runs until it is stopped.
# A binary packet with CR LF inside its payload is taken as two frames, and so answered in two pieces.
import os
import pty
import tty

NO_ANSWER = (b'$ACK\r\n', b'$NAK\r\n', b'$ABORT\r\n')

master, port = pty.openpty()
tty.setraw(port)
print(os.ttyname(port), flush=True)

pending = b''
while True:
    pending += os.read(master, 1024)
    while b'\r\n' in pending:
        end = pending.index(b'\r\n') + 2
        frame, pending = pending[:end], pending[end:]
        os.write(master, frame if frame in NO_ANSWER else frame + b'$ACK\r\n')
