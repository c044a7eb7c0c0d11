/*
 * Builds one ASCII record from characters fed in one at a time. Characters that arrive before a
 * '$' are dropped, and the record counts as complete once it ends in CR LF. The ACK and NAK checks
 * compare the stripped Text, so an incomplete record matches neither.
 */
using System;

namespace FenneRex
{
    public class HHAsciiRecord
    {
        private const char COMM_START_CHR = '$';
        private const string COMM_END = "\r\n";
        private const string NAK_REC = "NAK";
        private string mstrRecord = "";

        public void AddChar(char chOneChar)
        {
            // Characters before the start char of '$' are not part of the record
            if (mstrRecord.Length == 0 && chOneChar != COMM_START_CHR)
            {
                return;
            }
            mstrRecord += chOneChar;
        }

        public bool IsComplete
        {
            get
            {
                return (mstrRecord.EndsWith(COMM_END, StringComparison.Ordinal));
            }
        }

        // The record's text, without the '$' and the CR LF
        public string Text
        {
            get
            {
                // The guard also keeps the Substring length from going negative, because a
                // complete record holds at least "$\r\n".
                if (!IsComplete)
                {
                    return ("");
                }
                // For example, "$ACK\r\n" has length 6, so Substring(1, 6 - 1 - 2 = 3) gives
                // "ACK".
                return (mstrRecord.Substring(1, mstrRecord.Length - 1 - COMM_END.Length));
            }
        }

        public bool IsAck
        {
            get
            {
                return (Text == TaskHHComm.ACK);
            }
        }

        public bool IsNak
        {
            get
            {
                return (Text == NAK_REC);
            }
        }
    }
}
