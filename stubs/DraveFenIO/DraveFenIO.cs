// Stand-in for the DraveFen logger SDK (DraveFen.SDK.DraveFenIO) and its loggers, which can't be had here.
// A memory state or a logger is a text file, one Key=Value a line: Model, Version, Status, Registers, Memory
// (bytes as hexadecimal pairs) and optionally Error. Attached loggers are the *.hx files of the folder that
// DRAVEFEN_PORTS names: COM* files are RS232 ports, the others USB HID; a logger's backup is its .bak file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DraveFen.SDK.DraveFenIO
{
    public static class DraveFenIO
    {
        public static DraveFenHandle LT_OpenAccess()
        {
            return new DraveFenHandle();
        }

        public static ERROR_CODES LT_OpenPath(DraveFenHandle handle, string path, SENSOR_SCALE scale)
        {
            handle.Path = path;
            handle.File = null;
            return LoggerFile.Read(handle) == null ? ERROR_CODES.CORRUPTED_DATA : ERROR_CODES.ERR_NONE;
        }

        public static ERROR_CODES LT_GetInfo(DraveFenHandle handle, ref ProductInfo product, SENSOR_SCALE scale)
        {
            LoggerFile file = LoggerFile.Read(handle);
            if (file == null)
                return ERROR_CODES.CORRUPTED_DATA;

            product.DeviceModel = file.Model;
            product.DeviceType = file.Model;
            product.Version = file.Version;
            return file.Error;
        }

        public static ERROR_CODES LT_GetPortInfo(List<PortInfo> devices, ref int count, COMMPORT_TYPE type)
        {
            count = 0;
            string folder = Environment.GetEnvironmentVariable("DRAVEFEN_PORTS");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return ERROR_CODES.ERR_NONE;

            string[] files = Directory.GetFiles(folder, "*.hx");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string path in files)
            {
                bool serial = Path.GetFileName(path).StartsWith("COM", StringComparison.OrdinalIgnoreCase);
                if (serial == (type == COMMPORT_TYPE.COMMPORT_RS232))
                {
                    devices.Add(new PortInfo { Path = path });
                    count++;
                }
            }
            return ERROR_CODES.ERR_NONE;
        }

        public static ERROR_CODES LT_AttachIO(DraveFenHandle handle, PortInfo port)
        {
            handle.Path = port.Path;
            handle.File = null;
            return ERROR_CODES.ERR_NONE;
        }

        public static ERROR_CODES LT_GetInterface(DraveFenHandle handle, ref InterfaceInfo info)
        {
            return File.Exists(handle.Path) ? ERROR_CODES.ERR_NONE : ERROR_CODES.ACCESS_DENIED;
        }

        public static ERROR_CODES LT_ResetData(DraveFenHandle handle)
        {
            handle.File = null;
            return ERROR_CODES.ERR_NONE;
        }

        public static void LT_CloseIO(DraveFenHandle handle)
        {
            handle.File = null;
        }

        public static void LT_Close(DraveFenHandle handle)
        {
            handle.Dispose();
        }
    }

    public static class DraveFenDLL
    {
        public static ERROR_CODES LT_GetRaw(DraveFenHandle handle, ref RawProduct raw)
        {
            LoggerFile file = LoggerFile.Read(handle);
            if (file == null)
                return ERROR_CODES.CORRUPTED_DATA;

            raw.Memory.Data = new List<byte>(file.Raw.Memory.Data);
            raw.Status.Data = new List<byte>(file.Raw.Status.Data);
            raw.Registers.Data = new List<byte>(file.Raw.Registers.Data);
            return file.Error;
        }

        public static ERROR_CODES LT_SetRaw(DraveFenHandle handle, RawProduct raw, bool registers)
        {
            try
            {
                LoggerFile.Write(handle.Path, "Memory", raw.Memory.Data);
                if (registers)
                    LoggerFile.Write(handle.Path, "Registers", raw.Registers.Data);
            }
            catch (Exception)
            {
                return ERROR_CODES.ACCESS_DENIED;
            }
            handle.File = null;
            return ERROR_CODES.ERR_NONE;
        }

        public static ERROR_CODES LT_RestoreFromBackup(DraveFenHandle handle)
        {
            string backupPath = Path.ChangeExtension(handle.Path, ".bak");
            if (!File.Exists(backupPath))
                return ERROR_CODES.ERR_NO_DATA;

            LoggerFile backup = LoggerFile.Load(backupPath);
            if (backup == null)
                return ERROR_CODES.CORRUPTED_DATA;

            return LT_SetRaw(handle, backup.Raw, false);
        }
    }

    /// <summary>The contents of a memory-state or logger file.</summary>
    internal sealed class LoggerFile
    {
        internal DEVICE_TYPE Model;
        internal string Version = "";
        internal ERROR_CODES Error = ERROR_CODES.ERR_NONE;
        internal RawProduct Raw = new RawProduct();

        /// <summary>The handle's file, read once until the handle is reset; null if it can't be read or parsed.</summary>
        internal static LoggerFile Read(DraveFenHandle handle)
        {
            if (handle.File == null)
                handle.File = Load(handle.Path);
            return handle.File;
        }

        internal static LoggerFile Load(string path)
        {
            try
            {
                LoggerFile file = new LoggerFile();
                bool hasModel = false;
                foreach (string line in System.IO.File.ReadAllLines(path))
                {
                    string[] pair = line.Split(new[] { '=' }, 2);
                    if (pair.Length < 2)
                        continue;

                    string value = pair[1].Trim();
                    switch (pair[0].Trim())
                    {
                        case "Model": file.Model = (DEVICE_TYPE)Enum.Parse(typeof(DEVICE_TYPE), value); hasModel = true; break;
                        case "Version": file.Version = value; break;
                        case "Error": file.Error = (ERROR_CODES)Enum.Parse(typeof(ERROR_CODES), value); break;
                        case "Status": file.Raw.Status.Data = FromHex(value); break;
                        case "Registers": file.Raw.Registers.Data = FromHex(value); break;
                        case "Memory": file.Raw.Memory.Data = FromHex(value); break;
                    }
                }
                return hasModel ? file : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Replaces the line of the key in the file with the given bytes.</summary>
        internal static void Write(string path, string key, List<byte> data)
        {
            List<string> lines = System.IO.File.ReadAllLines(path).Where(line => line.Split('=')[0].Trim() != key).ToList();
            lines.Add(key + "=" + BitConverter.ToString(data.ToArray()).Replace("-", ""));
            System.IO.File.WriteAllLines(path, lines);
        }

        private static List<byte> FromHex(string hex)
        {
            List<byte> bytes = new List<byte>(hex.Length / 2);
            for (int i = 0; i < hex.Length; i += 2)
                bytes.Add(Convert.ToByte(hex.Substring(i, 2), 16));
            return bytes;
        }
    }
}
