/*
 * Drives TaskHHComm against the script-run handheld over the fixture's port. The tests cover
 * opening ports, command replies that end in an ACK, input that stops at a NAK or at a timeout,
 * and a downloaded packet that comes back as a record with its checksum checked. Each test opens
 * its own MyComPort on the shared port name and closes it before its final asserts.
 */
using FenneRex;
using Xunit;

namespace FenneRex.Tests
{
    [Collection("Handheld")]
    public class TaskHHCommTests
    {
        private const int TIMEOUT_SECS = 5;
        private readonly HandheldFixture mobjHandheld;

        public TaskHHCommTests(HandheldFixture objHandheld)
        {
            mobjHandheld = objHandheld;
        }

        /// <summary>
        /// Wraps ReadOneRecord and SendNAK so the tests can call them on a task object.
        /// </summary>
        private class TaskReadRecord : TaskHHComm
        {
            public TaskReadRecord(MyComPort comPortIn) : base(comPortIn)
            {
            }

            public HHFileRecord ReadRecord()
            {
                return (ReadOneRecord());
            }

            public void RejectRecord()
            {
                SendNAK();
            }
        }

        private TaskReadRecord OpenTask(MyComPort objPort)
        {
            Assert.True(objPort.InitializePort());
            objPort.FlushPort();  // what an earlier test left unread
            TaskReadRecord objTask = new TaskReadRecord(objPort);
            // Sets the limit that the reads below wait for; the ABORT step depends on it running
            // out.
            objTask.SetSurrondingTimeout(TIMEOUT_SECS);
            return (objTask);
        }

        [Fact]
        public void InitializePortOpensAnExistingPortOnly()
        {
            MyComPort objPort = new MyComPort(mobjHandheld.PortName);
            Assert.True(objPort.InitializePort());
            Assert.True(objPort.IsOpen);
            objPort.ClosePort();
            Assert.False(objPort.IsOpen);

            // A name that no device has makes InitializePort return false instead of throwing.
            Assert.False(new MyComPort("/dev/no-such-port").InitializePort());
        }

        [Fact]
        public void CommandRepliesEndWithTheAck()
        {
            MyComPort objPort = new MyComPort(mobjHandheld.PortName);
            TaskHHComm objTask = OpenTask(objPort);
            objTask.SendCommand("IDENT");
            MyList arList = objTask.TakeAsciiInput();
            objPort.ClosePort();

            // The handheld answers with exactly two records: the command text, then the ACK.
            Assert.Equal(2, arList.Count);
            Assert.Equal("IDENT", ((HHAsciiRecord)arList[0]).Text);
            Assert.True(((HHAsciiRecord)arList[1]).IsAck);
            Assert.True(arList.ContainsAckRecord);
        }

        [Fact]
        public void InputEndsAtANakOrWhenTheHandheldFallsSilent()
        {
            MyComPort objPort = new MyComPort(mobjHandheld.PortName);
            TaskReadRecord objTask = OpenTask(objPort);
            // The first input stops at the NAK record and leaves the reply to MORE unread in the
            // port.
            objTask.RejectRecord();
            objTask.SendString("MORE");
            MyList arList = objTask.TakeAsciiInput();
            Assert.Single(arList);
            Assert.True(((HHAsciiRecord)arList[0]).IsNak);
            Assert.False(arList.ContainsAckRecord);

            // The records after the NAK wait for the next input
            arList = objTask.TakeAsciiInput();
            // Only the first record is checked by text, and ContainsAckRecord confirms that an ACK
            // arrived in the same input.
            Assert.Equal("MORE", ((HHAsciiRecord)arList[0]).Text);
            Assert.True(arList.ContainsAckRecord);

            // No ACK follows an ABORT: the input ends on the timeout
            objTask.SendString(TaskHHComm.ABORT_REC);
            // Because no ACK or NAK ends this input, TakeAsciiInput returns only after waiting out
            // the timeout, so this step is slow.
            arList = objTask.TakeAsciiInput();
            objPort.ClosePort();
            Assert.Single(arList);
            Assert.Equal(TaskHHComm.ABORT_REC, ((HHAsciiRecord)arList[0]).Text);
        }

        [Fact]
        public void DownloadedPacketComesBackThroughReadOneRecordWithItsChecksumChecked()
        {
            MyComPort objPort = new MyComPort(mobjHandheld.PortName);
            TaskReadRecord objTask = OpenTask(objPort);
            BinaryData objData = new BinaryData();
            objData.AddBinary(new byte[] { 0xF0, 0x20, 0x05 });
            byte[] abyPacket = objData.PackagedForDownload();

            objTask.SendBytes(abyPacket);
            // The packet 03 F0 20 05 18 is parsed back into a record with length 3 and the same
            // three payload bytes.
            HHFileRecord objRecord = objTask.ReadRecord();
            Assert.True(objRecord.IsValid);
            Assert.Equal(3, objRecord.Length);
            Assert.Equal(new byte[] { 0xF0, 0x20, 0x05 }, objRecord.PayLoad.ToByteArray());
            // The handheld follows a valid record with an ACK.
            Assert.True(objTask.TakeAsciiInput().ContainsAckRecord);

            // Raising the checksum from 0x18 to 0x19 makes the record invalid, yet its payload
            // still reads back unchanged.
            abyPacket[abyPacket.Length - 1]++;
            objTask.SendBytes(abyPacket);
            objRecord = objTask.ReadRecord();
            objPort.ClosePort();
            Assert.False(objRecord.IsValid);
            Assert.Equal(new byte[] { 0xF0, 0x20, 0x05 }, objRecord.PayLoad.ToByteArray());
        }
    }
}
