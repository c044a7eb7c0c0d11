/*
 * An ArrayList with two extras: a conversion to a byte array, which requires every item to be a
 * boxed byte, and a check for any HHAsciiRecord that is an ACK, which skips items of other types.
 */
using System.Collections;

namespace FenneRex
{
    public class MyList : ArrayList
    {
        public byte[] ToByteArray()
        {
            return ((byte[])ToArray(typeof(byte)));
        }

        public bool ContainsAckRecord
        {
            get
            {
                foreach (object objItem in this)
                {
                    HHAsciiRecord objRec = objItem as HHAsciiRecord;
                    if (objRec != null && objRec.IsAck)
                    {
                        return (true);
                    }
                }
                return (false);
            }
        }
    }
}
