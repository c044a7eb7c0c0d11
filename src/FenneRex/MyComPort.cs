/*
 * Wraps a serial port with fixed settings and a software receive queue. ReadBytes pulls bytes one
 * at a time into an ArrayList until a read comes back empty or fails, and callers take them off
 * the front with Dequeue or DequeueBytes. FlushPort drains the port and discards everything
 * queued. Write errors are swallowed, so a failed send is not reported.
 */
using System.IO.Ports;
using System.Collections;
using System;

namespace FenneRex
{
    public class MyComPort : SerialPort
    {
        private string mstrSaddleVID;
        private string mstrSaddlePID;
        private string mstrSaddleSerialNumber;
        /// <summary>
        /// Queue of boxed bytes: ReadBytes appends at the end and the Dequeue methods remove from
        /// index 0.
        /// </summary>
        ArrayList mobjRecvdBytes = new ArrayList();
        private string mstrComPortName = "";


        public MyComPort( string strPortName): base()
        {
            mstrComPortName = strPortName;
        }
   
        //-----------------------
        //	MyComPort
        // Properties
        public string ComPortName
        {
            get
            {
                return mstrComPortName;
            }
        }
        public string SaddleVID
        {
            get
            {
                return mstrSaddleVID;
            }
            set
            {
                mstrSaddleVID = value;
            }
        }

        public string SaddlePID
        {
            get
            {
                return mstrSaddlePID;
            }
            set
            {
                mstrSaddlePID = value;
            }
        }

        public string SaddleSerialNumber
        {
            get
            {
                return mstrSaddleSerialNumber;
            }
            set
            {
                mstrSaddleSerialNumber = value;
            }
        }

        public ArrayList ReceivedBytes
        {
            get
            {
                return mobjRecvdBytes;
            }
        }

        // Methods

        public void FlushPort()
        {
            // Reading first empties the port's own buffer, so the Clear discards both stale port
            // data and bytes already queued.
            ReadBytes();
            mobjRecvdBytes.Clear();
        }


        /// <summary>
        /// With the 10 ms ReadTimeout, SerialPort.Read throws TimeoutException once the line goes
        /// quiet, ReadByte turns that into false, and the loop ends. It collects whatever arrives
        /// until a gap of about 10 ms.
        /// </summary>
        public void ReadBytes()
        {
            byte byOneByte;
            while (ReadByte(out byOneByte) == true)
            {
                mobjRecvdBytes.Add(byOneByte);
            }
        }

        public void WriteString(string strString)
        {

            try
            {
                Write(strString);
            }
            catch (Exception e)
            {
                // do nothing
            }
        }

        public void WriteBytes(byte[] abyBytes)
        {
            try
            {
                Write(abyBytes, 0, abyBytes.Length);
            }
            catch (Exception e)
            {
                //do nothing
            }
        }

        /// <summary>
        /// Returns false instead of throwing when a setting or Open fails, for example for a
        /// nonexistent or busy port name.
        /// </summary>
        public bool InitializePort()
        {
            // Initialize my program-specific stuff
            try
            {
                this.PortName = mstrComPortName;
                this.BaudRate = 57600;
                this.Parity = Parity.None;
                this.DataBits = 8;
                this.StopBits = StopBits.One;
                this.ReadTimeout = 10;
                this.WriteTimeout = 1000;
                this.Handshake = Handshake.None;
                this.ReadBufferSize = 1000;
                this.WriteBufferSize = 1000;

                // Open the port
                this.Open();
                return (true);
            }
            catch
            {
                return (false);
            }
        }

        public void ClosePort()
        {
            if (IsOpen)
            {
                Close();
            }
        }

        /// <summary>
        /// Returns the byte boxed as object, or null when the queue is empty.
        /// </summary>
        public object Dequeue()
        {
            if (mobjRecvdBytes.Count == 0)
            {
                return (null);
            }

            object objByte = mobjRecvdBytes[0];
            mobjRecvdBytes.RemoveAt(0);
            return (objByte);
        }

        /// <summary>
        /// All or nothing: it returns null without removing anything when fewer than intCount bytes
        /// are queued; a count of 0 yields an empty array.
        /// </summary>
        public byte[] DequeueBytes(int intCount)
        {
            if (mobjRecvdBytes.Count < intCount)
            {
                return (null);
            }
            byte[] abyReturn = new byte[intCount];
            for (int i = 0; i < intCount; i++)
            {
                object objByte = mobjRecvdBytes[0];
                mobjRecvdBytes.RemoveAt(0);
                abyReturn[i] = (byte)objByte;
            }
            return (abyReturn);
        }

        /// <summary>
        /// Any exception from Read, including a timeout, is reported as false with a zero byte.
        /// </summary>
        private bool ReadByte(out byte byAByte)
        {
            try
            {
                // NOTE: I cannot get reading a byte directly from com port to work, so going
                // that route
                byte[] abyBytes = new byte[1];
                int intBytesRead = Read(abyBytes, 0, 1);
                byAByte = abyBytes[0];
                return (intBytesRead > 0);
            }
            catch
            {
                byAByte = 0;
                return false;
            }
        }

    }
}
