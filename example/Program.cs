/*
 * Opens the serial port named by the first argument and returns 1 if it cannot be opened,
 * otherwise runs one exchange with the handheld, closes the port and returns 0. The exchange sends
 * IDENT and prints each reply record, then downloads a packaged settings block. It then reads one
 * record back and decodes its payload in the same field order that SettingsData writes: a
 * fixed-width name, then a channel byte.
 */
using System;
using FenneRex;

namespace FenneRex.Example
{
    // Talks to the handheld on the serial port named by the argument, as a caller of this library does.
    public class Program
    {
        public static int Main(string[] args)
        {
            MyComPort objPort = new MyComPort(args[0]);
            if (!objPort.InitializePort())
            {
                Console.Error.WriteLine("Cannot open the port " + args[0]);
                return (1);
            }
            new TaskExample(objPort).Run();
            objPort.ClosePort();
            return (0);
        }
    }

    public class TaskExample : TaskHHComm
    {
        private const int TIMEOUT_SECS = 5;

        public TaskExample(MyComPort comPortIn) : base(comPortIn)
        {
        }

        public void Run()
        {
            foreach (HHAsciiRecord objRec in TakeAsciiInputWithRetry("IDENT", TIMEOUT_SECS))
            {
                Console.WriteLine("Reply: " + objRec.Text);
            }

            // Packaging puts a length byte before the fields and a checksum byte after them, which
            // is the layout that ReadOneRecord parses on the way back.
            byte[] abyPacket = new SettingsData("FR-1000", 3).PackagedForDownload();
            SendBytes(abyPacket);
            Console.WriteLine("Downloaded " + abyPacket.Length + " bytes");

            // A null result means no record arrived, so the decoding below must not run.
            HHFileRecord objRecord = ReadOneRecord();
            if (objRecord == null)
            {
                Console.WriteLine("No record from the handheld");
                return;
            }
            Console.WriteLine("Record: IsValid " + objRecord.IsValid + ", Length " + objRecord.Length);
            BinaryData objAnswer = new BinaryData();
            // The reads must follow the order of the AddString and AddByte calls in SettingsData,
            // because each Get call consumes the bytes that come next.
            objAnswer.AddBinary(objRecord.PayLoad.ToByteArray());
            Console.WriteLine("Name " + objAnswer.GetAsciiString(SettingsData.NAME_LENGTH) + ", channel " + objAnswer.GetByte());
        }
    }

    public class SettingsData : BinaryData
    {
        public const int NAME_LENGTH = 8;

        /// <summary>
        /// The field order and the width given by NAME_LENGTH here form the layout that Run's
        /// reader depends on.
        /// </summary>
        public SettingsData(string strName, byte byChannel)
        {
            AddString(strName, NAME_LENGTH);
            AddByte(byChannel);
        }
    }
}
