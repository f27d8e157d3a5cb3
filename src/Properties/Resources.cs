using System.Reflection;
using System.Resources;
using System.Globalization;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Diagnostics;
using CydaRen.Checksums;

namespace CydaRen.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode]
    internal sealed class Resources
    {
        #region Private Static Fields

        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        #endregion

        #region Internal Constructors

        internal Resources()
        {

        }

        #endregion

        #region Internal Static Properties

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (Resources.resourceMan == null)
                    Resources.resourceMan = new ResourceManager(EmbeddedResourceLoader.GetString(2251), typeof(Resources).Assembly);
                return Resources.resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return Resources.resourceCulture;
            }
            set
            {
                Resources.resourceCulture = value;
            }
        }

        internal static string PleaseWait { get { return ResourceManager.GetString("PleaseWait", resourceCulture); } }
        internal static string TaskAlreadyRunning { get { return ResourceManager.GetString("TaskAlreadyRunning", resourceCulture); } }
        internal static string ScanFolder { get { return ResourceManager.GetString("ScanFolder", resourceCulture); } }
        internal static string FolderEmpty { get { return ResourceManager.GetString("FolderEmpty", resourceCulture); } }
        internal static string FoundHxFiles { get { return ResourceManager.GetString("FoundHxFiles", resourceCulture); } }
        internal static string FindandFixDevices { get { return ResourceManager.GetString("FindandFixDevices", resourceCulture); } }
        internal static string FailedToObtainComPortInformation { get { return ResourceManager.GetString("FailedToObtainComPortInformation", resourceCulture); } }
        internal static string NoSerialPorts { get { return ResourceManager.GetString("NoSerialPorts", resourceCulture); } }
        internal static string Found { get { return ResourceManager.GetString("Found", resourceCulture); } }
        internal static string PotentialDevices { get { return ResourceManager.GetString("PotentialDevices", resourceCulture); } }
        internal static string FailedToSetDeviceRawData { get { return ResourceManager.GetString("FailedToSetDeviceRawData", resourceCulture); } }
        internal static string LockedDeviceFound { get { return ResourceManager.GetString("LockedDeviceFound", resourceCulture); } }
        internal static string FirmwareRepairMemoryStateSuccess { get { return ResourceManager.GetString("FirmwareRepairMemoryStateSuccess", resourceCulture); } }
        internal static string AttemptDeviceFirmwareRepair { get { return ResourceManager.GetString("AttemptDeviceFirmwareRepair", resourceCulture); } }
        internal static string UseMemoryStateFrom { get { return ResourceManager.GetString("UseMemoryStateFrom", resourceCulture); } }
        internal static string ConfirmUseMemoryState { get { return ResourceManager.GetString("ConfirmUseMemoryState", resourceCulture); } }
        internal static string PossibleFirmwareRepair { get { return ResourceManager.GetString("PossibleFirmwareRepair", resourceCulture); } }
        internal static string DeviceFirmwareRepairSuccess { get { return ResourceManager.GetString("DeviceFirmwareRepairSuccess", resourceCulture); } }
        internal static string FirmwareFixSuccessBothDevices { get { return ResourceManager.GetString("FirmwareFixSuccessBothDevices", resourceCulture); } }
        internal static string UnknownDeviceType { get { return ResourceManager.GetString("UnknownDeviceType", resourceCulture); } }
        internal static string DeviceFirmwareRepairSuccessBad { get { return ResourceManager.GetString("DeviceFirmwareRepairSuccessBad", resourceCulture); } }
        internal static string DeviceRepairMemoryStateSuccess { get { return ResourceManager.GetString("DeviceRepairMemoryStateSuccess", resourceCulture); } }
        internal static string MarkedAsFailedCRCFailedFIXSuccess { get { return ResourceManager.GetString("MarkedAsFailedCRCFailedFIXSuccess", resourceCulture); } }
        internal static string DeviceSettingsRepairSuccess { get { return ResourceManager.GetString("DeviceSettingsRepairSuccess", resourceCulture); } }
        internal static string FailedMemoryFirmware { get { return ResourceManager.GetString("FailedMemoryFirmware", resourceCulture); } }
        internal static string BackupRepairMemoryStateFailFIX { get { return ResourceManager.GetString("BackupRepairMemoryStateFailFIX", resourceCulture); } }
        internal static string DeviceFoundNoIssues { get { return ResourceManager.GetString("DeviceFoundNoIssues", resourceCulture); } }
        internal static string DeviceFoundWarning { get { return ResourceManager.GetString("DeviceFoundWarning", resourceCulture); } }
        internal static string DeviceRepairFirmwareSuccess { get { return ResourceManager.GetString("DeviceRepairFirmwareSuccess", resourceCulture); } }
        internal static string ExclamationResult { get { return ResourceManager.GetString("ExclamationResult", resourceCulture); } }

        #endregion
    }
}
