namespace CydaRen
{
    /// <summary>
    /// Markers that a logger's firmware version string carries for its I/O variant,
    /// and what each becomes so that the version converts to a number.
    /// </summary>
    internal static class RawMemory
    {
        /// <summary>
        /// Each marker pairs with the Replace constant below it, and every replacement is empty, so
        /// the marker is removed outright: "3.10-CAN" becomes "3.10".
        /// </summary>
        internal const string FlagCanIO = "-CAN";
        internal const string FlagCanIOReplace = "";
        internal const string Flag485IO = "-485";
        internal const string Flag485IOReplace = "";
        internal const string FlagEthernetIO = "-ETH";
        internal const string FlagEthernetIOReplace = "";
        internal const string FlagWifiTempIO = "-WT";
        internal const string FlagWifiTempIOReplace = "";
        internal const string FlagCellularPressureIO = "-CP";
        internal const string FlagCellularPressureIOReplace = "";
        internal const string FlagLoRaIO = "-LORA";
        internal const string FlagLoRaIOReplace = "";
        internal const string FlagWiFiProbeIO = "-WP";
        internal const string FlagWiFiProbeIOReplace = "";
    }
}
