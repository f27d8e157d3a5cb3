// Stand-in for the DraveFen logger SDK (DraveFen.SDK.DraveFenIO) and its loggers, which can't be had here:
// the types that the LT Repair Tool uses, with only the members that it calls. See README.md.
using System;
using System.Collections.Generic;

namespace DraveFen.SDK.DraveFenIO
{
    public enum DEVICE_TYPE
    {
        N16CNA, N16IAW, N16O2A, N23V3, N23V3_2XP, N23V3_2XPE, N24C16IA, N24C16IA3, N24C16IA5, N24V3,
        ITC18_GPSIA, ITC18_GPSIAW, ITC18_GPSLA, ITC18_GPSLAW, TP8_F15ELA, TP8_F15ELAW,
    }

    public enum ERROR_CODES
    {
        ERR_NONE, ERR_NO_DATA, INPUT_BUFFER_2_SMALL, INPUT_BUFFER_16_BIT, CORRUPTED_DATA, INVALID_TAG_MEMORY, ACCESS_DENIED, LOCKED,
    }

    public enum SENSOR_SCALE
    {
        HOST_MEMORY,
    }

    public enum COMMPORT_TYPE
    {
        COMMPORT_RS232, COMMPORT_USB_HID,
    }

    /// <summary>A port with a logger: here, the logger's file.</summary>
    public class PortInfo
    {
        internal string Path;
    }

    public class InterfaceInfo
    {
    }

    public class ProductInfo
    {
        public DEVICE_TYPE DeviceModel;
        public DEVICE_TYPE DeviceType;
        public string Version;
    }

    /// <summary>One block of a logger's data.</summary>
    public class RawData
    {
        public List<byte> Data = new List<byte>();

        public int Count
        {
            get { return Data.Count; }
        }
    }

    public class RawProduct
    {
        public RawData Memory = new RawData();
        public RawData Status = new RawData();
        public RawData Registers = new RawData();
    }

    /// <summary>An open memory-state file or attached logger.</summary>
    public sealed class DraveFenHandle : IDisposable
    {
        internal string Path;
        internal LoggerFile File;

        public void Dispose()
        {
            Path = null;
            File = null;
        }
    }
}
