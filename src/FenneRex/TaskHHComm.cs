/*
 * Runs the host side of a serial exchange over a MyComPort, framing outgoing text as '$', the text
 * and CR LF. Replies are read either as text records by TakeAsciiInput, until an ACK or NAK
 * arrives, or as binary records by ReadOneRecord. Both read loops poll in 50 ms steps and stop
 * once the shared deadline from SetSurrondingTimeout passes; received data pushes it 3 seconds
 * ahead. Until a nonzero timeout is set, waits have no deadline.
 */
using System;
using System.Threading;


namespace FenneRex
{
    public class TaskHHComm
    {
        public const string ACK = "ACK";
        public const string NAK = "ACK";
        public const string ABORT_REC = "ABORT";
        public const int MINIMUM_DELAY = 50;
        protected string mstrHandheldID;
        protected string mstrUserID;
        protected string mstrSerialNumber;
        protected string mstrModelType;
        protected MyComPort mobjPort;
        /// <summary>
        /// Point after which Delay reports a timeout; it is checked only while
        /// mintSurrondingTimeoutSecs is above zero.
        /// </summary>
        private DateTime mdtSurrondingTimeout;
        private int mintSurrondingTimeoutSecs;

        private const string COMM_START_CHAR = "$";
        private const char COMM_START_CHR = '$';
        private const int COMM_IDLE_DELAY = 3;

        public TaskHHComm(MyComPort comPortIn)
        {
            mobjPort = comPortIn;
            return;
        }

        public string InstrumentSerialNumber
        {
            set
            {
                mstrSerialNumber = value;
                return;
            }
        }

        /// <summary>
        /// Returns a complete record, or an incomplete one when the deadline passes, so callers
        /// test IsComplete. Bytes already queued are consumed before the port is read again.
        /// </summary>
        protected HHAsciiRecord InputAsciiRecord()
        {
            // Get input from the comm port
            bool bStartedInput = false;
            HHAsciiRecord objRec = new HHAsciiRecord();
            while (true)
            {
                // Anything received?
                while (mobjPort.ReceivedBytes.Count > 0)
                {
                    // Something was received...maybe partial record though
                    bStartedInput = true;
                    byte byOneByte = Convert.ToByte(mobjPort.Dequeue());
                    objRec.AddChar(Convert.ToChar(byOneByte));
                    if (objRec.IsComplete)
                    {
                        // Successful reception
                        SetSurrondingTimeout(COMM_IDLE_DELAY);
                        return (objRec);
                    }
                }
                // Receiving through port but not complete record yet. Give a little longer 
                // before timing out.
                if (bStartedInput)
                {
                    // The flag is cleared so that an idle pass does not extend the deadline again;
                    // only new bytes do.
                    SetSurrondingTimeout(COMM_IDLE_DELAY);
                    bStartedInput = false;
                }
                if (!MinimumDelay())
                {
                    break;
                }
                mobjPort.ReadBytes();
            }
            return (objRec);
        }

        /// <summary>
        /// Stops on the first incomplete record, which means a timeout, or just after an ACK or NAK
        /// record, which is kept. An empty list means nothing complete arrived in time.
        /// </summary>
        public MyList TakeAsciiInput()
        {
            // This method gets AsciiRecords. Multiple records could be present in 
            //  the receiving stream.
            MyList arList = new MyList();
            HHAsciiRecord objRec;
            while (true)
            {
                objRec = InputAsciiRecord();
                if (!objRec.IsComplete)
                {
                    break;
                }
                arList.Add(objRec);

                // Dont send for more if this was an ACK or NAK record
                if (objRec.IsNak || objRec.IsAck)
                {
                    break;
                }
            }
            return (arList);
        }

        /// <summary>
        /// Sends the command at most twice: without an ACK record, the deadline is reset and the
        /// command is resent, and the second list is returned as is.
        /// </summary>
        protected MyList TakeAsciiInputWithRetry(string strCmd, int intTimeoutSecs)
        {
            // First we input the list of records received
            SetSurrondingTimeout(intTimeoutSecs);
            this.SendCommand(strCmd);
            MyList arList = this.TakeAsciiInput();


            // If NO acknowledge record there, send the command again
            if (!arList.ContainsAckRecord)
            {
                SetSurrondingTimeout(intTimeoutSecs);
                SendCommand(strCmd);
                arList = TakeAsciiInput();
            }

            // Return what we got
            return arList;
        }

        /// <summary>
        /// Skips bytes until '$', then reads a length byte, that many payload bytes, a checksum
        /// byte and two closing bytes that are not checked. Any read that hits the deadline returns
        /// null; a checksum mismatch still returns the record, with IsValid false.
        /// </summary>
        protected HHFileRecord ReadOneRecord()
        {
            // First the start char of '$'
            HHFileRecord objRecord = null;
            do
            {
                byte[] abyBytes = ReadBytes(1);
                if (abyBytes == null)
                    {
                    break;
                    }
                // Since we are reading for the start byte, a record type of not having
                // starting character ($) is aplace to also have inactivity timeout.
                SetSurrondingTimeout(COMM_IDLE_DELAY);
                if (abyBytes[0] == Convert.ToByte(COMM_START_CHR))
                {
                    objRecord = new HHFileRecord();
                    break;
                }
            }
            while (true);

            // Only the start-byte loop refreshes the deadline, so the rest of the frame must
            // arrive within about 3 seconds of the '$'.
            if (objRecord == null)
            {
                return null;
            }

            // Next get the length--1 byte
            byte[] abyBytes1 = ReadBytes(1);
            if (abyBytes1 == null)
            {
                return null;
            }
            objRecord.Length = abyBytes1[0];

            // Next read all bytes of the payload as specified by the length
            abyBytes1 = ReadBytes(objRecord.Length);
            if (abyBytes1 == null)
            {
                return null;
            }
            // A length of 0 gives an empty payload, since DequeueBytes(0) returns an empty array.
            objRecord.RawPayLoad = abyBytes1;


            // Now get the checksum byte
            abyBytes1 = ReadBytes(1);
            if (abyBytes1 == null)
            {
                return null;
            }
            objRecord.Checksum = abyBytes1[0];

            // Now the end of record 2 byte delimiter
            abyBytes1 = ReadBytes(2);
            if (abyBytes1 == null)
            {
                return null;
            }

            // Validate the checksum
            objRecord.Validate();
            return objRecord;
        }

        /// <summary>
        /// Flushes first so that stale queued bytes are not taken as the reply; SendString skips
        /// the flush.
        /// </summary>
        public void SendCommand(string strCmd)
        {
            mobjPort.FlushPort();
            mobjPort.WriteString(COMM_START_CHAR + strCmd + "\r\n");
            return;
        }

        public void SendString(string strString)
        {
            mobjPort.WriteString(COMM_START_CHAR + strString + "\r\n");
            return;
        }

        protected void SendACK()
        {
            SendString(ACK);
            return;
        }

        protected void SendNAK()
        {
            SendString("NAK");
            return;
        }

        protected void SendAbort()
        {
            SendString(TaskHHComm.ABORT_REC);
            return;
        }

        public void SendBytes(byte[] abyBytes)
        {
            mobjPort.WriteString(TaskHHComm.COMM_START_CHAR);
            mobjPort.WriteBytes(abyBytes);
            mobjPort.WriteString("\r\n");
            return;
        }

        /// <summary>
        /// Pulls from the port between 50 ms waits until intCount bytes are queued. It returns null
        /// once the deadline passes and keeps waiting when no deadline is set.
        /// </summary>
        private byte[] ReadBytes(int intCount)
        {
            // Block to it read
            while (true)
            {
                byte[] abyBytes = mobjPort.DequeueBytes(intCount);
                if (abyBytes != null)
                {
                    return (abyBytes);
                }
                if (!this.MinimumDelay())
                {
                    return null;
                }
                mobjPort.ReadBytes();
            }
        }

        /// <summary>
        /// Zero disables the check in Delay and leaves the old deadline in place; any other value
        /// sets the deadline that many seconds from now.
        /// </summary>
        public void SetSurrondingTimeout(int intSeconds)
        {
            mintSurrondingTimeoutSecs = intSeconds;
            if (intSeconds == 0)
            {
                return;
            }
            mdtSurrondingTimeout = DateTime.Now;
            mdtSurrondingTimeout = mdtSurrondingTimeout.AddSeconds(
                Convert.ToDouble(intSeconds));
            return;
        }

        /// <summary>
        /// Sleeps in 50 ms steps until the timer expires, then returns true; it returns false once
        /// the deadline has passed. A 0 ms request returns true at once without checking the
        /// deadline.
        /// </summary>
        protected bool Delay(int intMilliseconds)
        {
            if (intMilliseconds == 0)
            {
                return (true);
            }

            MyTimer objTimer = new MyTimer();
            objTimer.StartTiming(intMilliseconds);
            while (!objTimer.IsExpired)
            {
                Thread.Sleep(TaskHHComm.MINIMUM_DELAY);
                if (mintSurrondingTimeoutSecs > 0)
                {
                    if (DateTime.Now.CompareTo(mdtSurrondingTimeout) > 0)
                    {
                        return (false);
                    }
                }
            }
            return (true);
        }
        
        protected bool MinimumDelay()
        {
            return Delay(MINIMUM_DELAY);
        }

    }
}
