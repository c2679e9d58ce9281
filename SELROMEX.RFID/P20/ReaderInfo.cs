/*
 * Holds identity details parsed from a reader's information reply: version text, its numeric form,
 * type, update number and working address. The parameterless constructor sets Address to 65535,
 * the value the Comm class falls back to whenever reading information fails.
 */
using System;

namespace SELROMEX.RFID.P20
{
    public class ReaderInfo:ICloneable
    {
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }
        private string _version;

        public int Address
        {
            get { return _address; }
            set { _address = value; }
        }
        private int _address;

        public int Ver
        {
            get { return _ver; }
            set { _ver = value; }
        }
        private int _ver;

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }
        private string _type;

        public int Update
        {
            get { return _update; }
            set { _update = value; }
        }
        private int _update;

        /// <summary>
        /// Returns null until Version has been set.
        /// </summary>
        public override string ToString()
        {
            return Version;
        }

        public ReaderInfo()
        {
            Address = 65535;
        }
        public ReaderInfo(int address)
        {
            Address = address;
        }

        /// <summary>
        /// MemberwiseClone copies every field, and all are ints or strings, so the copy holds the
        /// same values as the explicit ICloneable.Clone below, which copies the five properties one
        /// by one.
        /// </summary>
        public ReaderInfo Clone()
        {
            return this.MemberwiseClone() as ReaderInfo;
        }

        object ICloneable.Clone()
        {
            ReaderInfo rdinfo = new ReaderInfo();

            rdinfo.Address = this.Address;
            rdinfo.Version = this.Version;
            rdinfo.Ver = this.Ver;
            rdinfo.Type = this.Type;
            rdinfo.Update = this.Update;

            return rdinfo;
        }
        
    }
}
