/*
 * Holds a growable byte buffer that is either filled with the Add methods and framed by
 * PackagedForDownload, or loaded with AddBinary and read front to back by the Get methods. All
 * readers share one read index, and UnprocessedBytes is the buffer length minus that index.
 * GetEnum, GetInt16, GetInt, the two string readers and GetFloat catch their own failures, set the
 * corrupt flag and return 0 or an empty string. A failed parse therefore shows up in IsCorrupt
 * rather than as an exception.
 */
using System;


namespace FenneRex
{
    public class BinaryData
    {
        /// <summary>
        /// Set to true by any reader whose catch block runs; nothing in this class resets it.
        /// </summary>
        protected bool mbIsCorrupt;
        protected int mintNumbRecords;
        /// <summary>
        /// Position of the next unread byte in marlBinary, shared by every Get method.
        /// </summary>
        private int mintReadOutIndex = 0;

        protected MyList marlBinary = new MyList();

        public BinaryData()
        { 
        }

        public virtual void ParseBinary()
        {
        }

        public MyList TheData
        {
            get
            {
                return marlBinary;
            }
        }

        public int NumbRecords
        {
            get
            {
                return mintNumbRecords;
            }
        }


        public int UnprocessedBytes
        {
            get
            {
                return marlBinary.Count - mintReadOutIndex;
            }
        }

        /// <summary>
        /// Byte addition wraps, so this is the sum modulo 256; for example 200 + 100 gives 44.
        /// </summary>
        public byte GetCheckSum()
        {
            try
            {
                byte bySum = 0;
                foreach (byte by in TheData)
                {
                    bySum += by;
                }
                return bySum;
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Folds the length into the sum the same way HHFileRecord.Validate adds its Length byte.
        /// Convert.ToByte throws for a length outside 0..255, and this overload does not catch it.
        /// </summary>
        public byte GetCheckSum(int intLength)
        {
            byte bySum = GetCheckSum();
            bySum += Convert.ToByte(intLength);
            return bySum;
        }

        public bool IsCorrupt
        {
            get
            {
                return mbIsCorrupt;
            }
        }

        public int GetCount
        {
            get
            {
                return marlBinary.Count;
            }
        }

        /// <summary>
        /// Returns up to intSize bytes and never null. With 10 bytes and the index at 8, a request
        /// for 5 clamps the guard to 10 and yields 2 bytes.
        /// </summary>
        public MyList GetBinary(int intSize)
        {
            MyList arReturn = new MyList();
            int intGuard =
                Math.Min(intSize + mintReadOutIndex, marlBinary.Count);
            while (mintReadOutIndex < intGuard)
                {
                arReturn.Add((byte)marlBinary[mintReadOutIndex]);
                mintReadOutIndex++;
                }
            return arReturn;
        }
        
        /// <summary>
        /// All or nothing: when fewer than intSize bytes remain it returns null and leaves the read
        /// index where it was.
        /// </summary>
        public byte[] GetBytes(int intSize)
        {
            if (mintReadOutIndex + intSize > marlBinary.Count)
                {
                return null;
                }
            byte[] arReturn = new byte[intSize];
            for (int i = 0; i < intSize; i++)
                {
                arReturn[i] = (byte)marlBinary[mintReadOutIndex + i];
                }

            mintReadOutIndex += intSize;
            return arReturn;
        }
        
        /// <summary>
        /// The index is advanced before the read, so a failed read still counts the byte as
        /// consumed; GetEnum catches such a failure and sets the corrupt flag.
        /// </summary>
        public byte GetByte()
        {
            mintReadOutIndex++;
            return (byte)marlBinary[mintReadOutIndex - 1];
        }
        public int GetEnum()
        {
            try
            {
                return Convert.ToInt32(GetByte());
            }
            catch (Exception e)
            {
                mbIsCorrupt = true;
                return 0;
            }
        }

        /// <summary>
        /// Reads little-endian, with the byte at the index as the low byte: 0x34 then 0x12 gives
        /// 0x12 * 256 + 0x34 = 0x1234. The index moves only after both reads, so a failure leaves
        /// it unchanged.
        /// </summary>
        public Int16 GetInt16()
        {
            try
            {
                int intValue = Convert.ToInt32((byte)marlBinary[mintReadOutIndex + 1]);
                intValue *= 256;
                intValue += (byte)marlBinary[mintReadOutIndex + 0];
                mintReadOutIndex += 2;
                return (Int16)intValue;
            }
            catch (Exception e)
            {
                mbIsCorrupt = true;
                return 0;
            }
        }

        /// <summary>
        /// Uses the same little-endian scheme over four bytes, multiplying by 256 from the highest
        /// byte down; bytes 01 00 00 00 give 1.
        /// </summary>
        public int GetInt()
        {
            try
            {
                int intValue = Convert.ToInt32((byte)marlBinary[mintReadOutIndex + 3]);
                intValue *= 256;
                intValue += Convert.ToInt32((byte)marlBinary[mintReadOutIndex + 2]);
                intValue *= 256;
                intValue += Convert.ToInt32((byte)marlBinary[mintReadOutIndex + 1]);
                intValue *= 256;
                intValue += Convert.ToInt32((byte)marlBinary[mintReadOutIndex + 0]);

                mintReadOutIndex += 4;
                return intValue;
            }
            catch (Exception e)
            {
                mbIsCorrupt = true;
                return 0;
            }
        }

        public long GetLong()
        {
            return GetInt();
        }

        /// <summary>
        /// Reads a fixed-width field. Characters stop at the first zero byte, but the index always
        /// advances by the full intPaddedTo: with width 8 and bytes 'A','B',0,... it returns "AB"
        /// and moves 8. If the field would run past the end, it returns null without moving.
        /// </summary>
        public string GetAsciiString(int intPaddedTo)
        {
            try
            {
                if (mintReadOutIndex + intPaddedTo > marlBinary.Count)
                {
                    return null;
                }

                string strString = "";
                int i;
                for (i = 0; i < intPaddedTo; i++)
                {
                    if ((byte)marlBinary[mintReadOutIndex + i] == 0)
                    {
                        break;
                    }
                    strString += Convert.ToChar((byte)marlBinary[mintReadOutIndex + i]);
                }
                mintReadOutIndex += intPaddedTo;
                return strString;
            }
            catch (Exception e)
            {
                mbIsCorrupt = true;
                return "";
            }
        }

        /// <summary>
        /// Steps through the field two bytes at a time, taking only the byte at each even offset as
        /// the character and stopping at a zero there. Like GetAsciiString, it consumes the whole
        /// width and returns null on overrun.
        /// </summary>
        public string GetUnicodeString(int intPaddedTo)
        {
            try
            {
                if (mintReadOutIndex + intPaddedTo > marlBinary.Count)
                {
                    return null;
                }

                string strString = "";
                int i;
                for (i = 0; i < intPaddedTo; i += 2)
                {
                    if ((byte)marlBinary[mintReadOutIndex + i] == 0)
                    {
                        break;
                    }
                    strString += Convert.ToChar(marlBinary[mintReadOutIndex + i]);
                }
                mintReadOutIndex += intPaddedTo;
                return strString;
            }
            catch (Exception e)
            {
                mbIsCorrupt = true;
                return "";
            }
        }

        public double GetFloat()
        {
            try
            {
                // With fewer than four bytes left, GetBytes returns null and BitConverter.ToSingle
                // throws, which lands in the catch; the bytes are read in the machine's byte
                // order.
                return BitConverter.ToSingle(GetBytes(4), 0);
            }
            catch (Exception e)
            {
                mbIsCorrupt = true;
                return 0;
            }
        }

        public void AddBinary(byte[] abyBinary)
        {
            AddBinary(abyBinary, abyBinary.Length);
        }
        
        public void AddBinary(byte[] abyBinary, int intCount)
        {
            for (int i = 0; i < intCount; i++)
            {
                marlBinary.Add(abyBinary[i]);
            }
        }

        protected void AddBinary(MyList arlBinary)
        {
            foreach (byte by in arlBinary)
            {
                AddByte(by);
            }
        }
        public bool CheckCheckSum()
        {
            return (true);
        }

        protected void AddByte(byte byBinary)
        {
            marlBinary.Add(byBinary);
        }

        /// <summary>
        /// Writes only the low 16 bits, high byte first, which is the reverse of the order GetInt16
        /// reads.
        /// </summary>
        protected void AddInt(int intValue)
        {
            marlBinary.Add(Convert.ToByte((intValue >> 8) & 0xFF));
            marlBinary.Add(Convert.ToByte(intValue & 0xFF));
        }

        protected void AddLong(long lngValue)
        {
            marlBinary.Add(Convert.ToByte((lngValue >> 24) & 0xFF));
            marlBinary.Add(Convert.ToByte((lngValue >> 16) & 0xFF));
            marlBinary.Add(Convert.ToByte((lngValue >> 8) & 0xFF));
            marlBinary.Add(Convert.ToByte(lngValue & 0xFF));
        }
        
        protected void AddWord(UInt16 intValue)
        {
            marlBinary.Add(Convert.ToByte((intValue >> 8) & 0xFF));
            marlBinary.Add(Convert.ToByte(intValue & 0xFF));
        }

        protected void AddDWord(UInt32 intValue)
        {
            marlBinary.Add(Convert.ToByte((intValue >> 24) & 0xFF));
            marlBinary.Add(Convert.ToByte((intValue >> 16) & 0xFF));
            marlBinary.Add(Convert.ToByte((intValue >> 8) & 0xFF));
            marlBinary.Add(Convert.ToByte(intValue & 0xFF));
        }

        /// <summary>
        /// Writes one byte per character, truncating to intPadTo and zero-filling the rest, so "AB"
        /// with intPadTo 4 becomes 'A','B',0,0. Padding starts at the full string length, so a
        /// longer string gets no zeros; a character above 255 makes Convert.ToByte throw.
        /// </summary>
        protected void AddString(string strValue, int intPadTo)
        {
            char[] theChar = strValue.ToCharArray();
            int intGuard = Math.Min(theChar.Length, intPadTo);
            int i;
            for (i = 0; i < intGuard; i++)
            {
                marlBinary.Add(Convert.ToByte(theChar[i]));
            }
            for (i = theChar.Length; i < intPadTo; i++)
            {
                marlBinary.Add((byte)0);
            }
        }

        /// <summary>
        /// Keeps only characters with codes 0..127 and drops the rest, then appends one byte each
        /// with no padding or terminator; "né" becomes the single byte for 'n'.
        /// </summary>
        public void ConvertToAEUAndAddString(string strUnicode)
        {
            char[] theChar = strUnicode.ToCharArray();
            string strNew = "";

            foreach (char ch in theChar)
            {
                if (ch <= 127)
                {
                    strNew = strNew + ch;
                    continue;
                }
            }
            foreach (char ch in strNew.ToCharArray())
            {
                marlBinary.Add(Convert.ToByte(ch));
            }
        }



        /// <summary>
        /// Encoding.Unicode is UTF-16 little-endian, so each character becomes two bytes, with 'A'
        /// giving 0x41 then 0x00; no terminator is added.
        /// </summary>
        public void AddString(string strValue)
        {
            System.Text.Encoding enc = System.Text.Encoding.Unicode;
            byte[] bArr = enc.GetBytes(strValue);
            for (int i = 0; i < bArr.Length; i++)
            {
                marlBinary.Add(bArr[i]);
            }
        }
        /// <summary>
        /// The setter clamps to the buffer length, so seeking past the end leaves UnprocessedBytes
        /// at 0 rather than negative.
        /// </summary>
        protected int ReadOutIndex
        {
            get
            {
                return mintReadOutIndex;
            }
            set
            {
                mintReadOutIndex = Math.Min(value, marlBinary.Count);
            }
        }

        /// <summary>
        /// The length argument is evaluated before the insert, so 3 data bytes get a length byte of
        /// 3. The checksum is taken after the insert, so it covers the length byte, matching what
        /// HHFileRecord.Validate checks. More than 255 bytes makes Convert.ToByte throw, and a
        /// second call prefixes another length byte.
        /// </summary>
        public byte[] PackagedForDownload()
        {
            MyList bytes = TheData; // IMPORTANT the TheData property modified by having the data inserted
                                    //  at front of byte list including the length itself
                                    //   (Not just the length of the data)
            bytes.Insert(0, Convert.ToByte(bytes.Count));  // Add the length byte at front
            bytes.Add(GetCheckSum());  // Add the checksum byte at the end
            return bytes.ToByteArray();
        }
    }
}
