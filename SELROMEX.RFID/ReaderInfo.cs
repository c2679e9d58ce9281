/*
 * Holds the address and version details of one reader and can copy itself; Address defaults to
 * 0xFFFF when no address is given.
 */
using System;

namespace SELROMEX.RFID
{
    public class ReaderInfo : ICloneable
    {
        #region public function and properties

        public string Version { get; set; }

        public int Address { get; set; }

        public int Ver { get; set; }

        public string Type { get; set; }

        public int Update { get; set; }

        public override string ToString()
        {
            return Version;
        }

        #endregion

        #region private field and implementation

        public ReaderInfo()
        {
            Address = 0xFFFF;
        }

        public ReaderInfo(int address)
        {
            Address = address;
        }

        /// <summary>
        /// Memberwise copy; every property is an int or a string, so the copy and the source do not
        /// share anything that can change.
        /// </summary>
        public ReaderInfo Clone()
        {
            return (ReaderInfo)MemberwiseClone();
        }

        /// <summary>
        /// The explicit interface version builds the copy field by field through the default
        /// constructor and ends up with the same values as Clone.
        /// </summary>
        object ICloneable.Clone()
        {
            var readerInfo = new ReaderInfo();

            {
                readerInfo.Address = Address;
                readerInfo.Version = Version;
                readerInfo.Ver = Ver;
                readerInfo.Type = Type;
                readerInfo.Update = Update;
            }
            return readerInfo;
        }
        #endregion
    }
}
