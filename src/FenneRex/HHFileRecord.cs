/*
 * Holds one binary record as TaskHHComm.ReadOneRecord fills it: a length byte, the payload and a
 * checksum byte. Validate sums the payload and the length modulo 256 and sets IsValid when that
 * equals the checksum; length 2 with payload 10, 20 needs checksum 32.
 */
namespace FenneRex
{
    public class HHFileRecord
    {
        private MyList marlPayload = new MyList();
        public byte Length;
        public byte Checksum;
        public bool IsValid;

        public byte[] RawPayLoad
        {
            set
            {
                for (int i=0; i < value.Length; i++)
                {
                    marlPayload.Add(value[i]);
                }
            }
        }
        public MyList PayLoad
        {
            get
            {
                return marlPayload;
            }
        }

        public void Validate()
        {
            try
            {
                byte bySum = 0;
                foreach (byte by in marlPayload)
                {
                    bySum += by;
                }
                bySum += this.Length;

                // Ok if sum is equal checksum
                IsValid = (bySum == this.Checksum);
            }
            catch
            {
                // IsValid remains unassigned then
            }
        }
    }
}
