/*
 * Provides a small Windows Forms window whose Find and fix button runs a background scan that
 * inspects and repairs data loggers through the device SDK. ScanFixThread first loads saved .hx
 * memory states from the program folder, then lists RS-232 and USB HID ports and reads each
 * logger's raw memory. It compares model-specific checksums, built by the GetMemRegion helpers on
 * top of ComputeChecksum, with the stored ones. When a check fails it offers a matching saved
 * state, copies regions from it, recomputes checksums and writes the memory back. The worker
 * reaches the text box only through Invoke, and the button stays disabled until
 * FixLoggersCompleted runs on the UI thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;
using System.Globalization;
using CydaRen.Checksums;
using DraveFenIO = DraveFen.SDK.DraveFenIO;

namespace CydaRen
{
    /// <summary>
    /// Main user window
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Used for every line break written to the text box, so messages follow the platform's
        /// newline convention.
        /// </summary>
        private readonly static string CarriageReturn = Environment.NewLine;
        /// <summary>
        /// Static, so one flag is shared by every MainForm instance. The constructor resets it to
        /// false. ScanFixThread reads it twice: once after listing the .hx files and once after
        /// loading them. In both cases a true value returns before any port is opened.
        /// </summary>
        static bool cancelScan = false;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox textBox;
        private System.Windows.Forms.Button btnFixSelectedLoggers;
        private System.Windows.Forms.Button btnCheckNewVersion;

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the MainForm class.
        /// </summary>
        public MainForm()
        {
            // Creates the text box and both buttons, sets the client size and wires the Click
            // handlers; it runs first so the placement below applies to the finished form.
            InitializeComponent();

            // Place dialog at center of screen
            this.StartPosition = FormStartPosition.Manual;
            // Takes the full bounds of the screen under the mouse pointer, not its working area,
            // so a taskbar is not subtracted. With several monitors the window opens on the one
            // holding the cursor.
            var workingArea = Screen.FromPoint(Cursor.Position).Bounds;
            // Offsets the screen centre by fixed amounts of 225 and 150 pixels. On a 1920 x 1080
            // screen at the origin, the top-left corner lands at (960 - 225, 540 - 150) = (735,
            // 390).
            this.Location = new Point(workingArea.Left + workingArea.Width / 2 - 225, workingArea.Top + workingArea.Height / 2 - 150);
            // Clears any cancel request left over from an earlier form, because the flag is static
            // and outlives instances.
            cancelScan = false;
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// Return the bytes of the given range of the memory
        /// </summary>
        /// <param name="offset">Offset</param>
        /// <param name="numBytes">Number of bytes</param>
        /// <param name="Memory">Memory to read from</param>
        /// <returns>Bytes of the range; a single zero byte if the range is empty or out of bounds</returns>
        internal byte[] GetDataRange(uint offset, uint numBytes, List<byte> Memory)
        {
            // Both failure paths return one zero byte rather than an empty array. The checksum
            // helpers that concatenate several ranges therefore append that single zero byte in
            // place of a range that is missing or out of bounds.
            if (numBytes == 0)
                return new byte[1];

            // The end is exclusive. Offset 16 with 24 bytes gives 40, so Memory must hold at least
            // 40 bytes; a list of exactly 40 passes and yields indices 16 to 39.
            ulong highLimit = offset + numBytes;
            if ((long)highLimit > Memory.Count)
                return new byte[1];

            // GetRange needs int arguments. Convert.ToInt32 throws OverflowException for a uint
            // above int.MaxValue rather than wrapping it.
            int intOffset = Convert.ToInt32(offset);
            int intNumBytes = Convert.ToInt32(numBytes);
            // GetRange builds a new list and ToArray copies it again, so the returned array is
            // separate from Memory and later edits to Memory do not change it.
            return Memory.GetRange(intOffset, intNumBytes).ToArray();
        }

        /// <summary>
        /// Compute the two-byte checksum of the data.
        /// </summary>
        /// <param name="data">Data to compute the checksum over</param>
        /// <returns>Two checksum bytes</returns>
        internal static byte[] ComputeChecksum(byte[] data)
        {
            // A fresh Fletcher-16 instance is built on every call, so no hash state carries over
            // between checksums.
            FletcherAlgorithm fletcher = new FletcherAlgorithm(FletcherParameters.FromPreset(FletcherPreset.Fletcher16));
            // ComputeHash returns the Fletcher-16 result as a byte array, expected to be two bytes
            // long.
            byte[] Hash = fletcher.ComputeHash(data);

            byte[] value = new byte[2];
            // A hash of any other length yields the pair 0, 0. The region checks then compare the
            // stored checksum bytes against zeros.
            if (Hash.Length != 2)
            {
                value[0] = 0;
                value[1] = 0;
            }
            else
            {
                // Use the 2 bytes of hashed value
                value[0] = System.Convert.ToByte(255 - ((Hash[0] + Hash[1]) % 255));
                // Both check bytes are 255 minus a sum taken modulo 255, so each lies in 1..255.
                // The second depends on the first, so these two lines must stay in this order.
                // Example: hash bytes 10 and 20 give value[0] = 255 - (30 % 255) = 225, then
                // value[1] = 255 - ((225 + 20) % 255) = 255 - 245 = 10.
                value[1] = System.Convert.ToByte(255 - ((value[0] + Hash[1]) % 255));
            }

            // Callers always store value[0] at the lower checksum address and value[1] at the next
            // one, for example bytes 126 and 127.
            return value;
        }

        /// <summary>
        /// Convert version string to double. 
        /// </summary>
        /// <param name="value">Firmware version to convert</param>
        /// <returns>Converted double value: 0.0 if cannot convert</returns>
        private double ConvertVersionToDouble(string value)
        {
            // Empty text and the listed short strings count as no firmware and return 0.0. That is
            // below the 8.1 threshold used in ScanFixThread, so a 2x pressure device reporting one
            // of them gets dual pad off.
            if (String.Equals(value, "") || String.Equals(value, "1") || String.Equals(value, "4") || String.Equals(value, "11"))
            {
                return 0;//No firmware; not initialised so return 0 to avoid changes if not required.
            }

            // Each interface flag marker from RawMemory is replaced by its substitute text before
            // parsing. The seven replacements run in this fixed order, each on the result of the
            // one before.
            value = value.Replace(RawMemory.FlagCanIO, RawMemory.FlagCanIOReplace);
            value = value.Replace(RawMemory.Flag485IO, RawMemory.Flag485IOReplace);
            value = value.Replace(RawMemory.FlagEthernetIO, RawMemory.FlagEthernetIOReplace);
            value = value.Replace(RawMemory.FlagWifiTempIO, RawMemory.FlagWifiTempIOReplace);
            value = value.Replace(RawMemory.FlagCellularPressureIO, RawMemory.FlagCellularPressureIOReplace);
            value = value.Replace(RawMemory.FlagLoRaIO, RawMemory.FlagLoRaIOReplace);
            value = value.Replace(RawMemory.FlagWiFiProbeIO, RawMemory.FlagWiFiProbeIOReplace);

            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Generate CRC over 254 bytes of Memory/Data starting at offset.
        /// </summary>
        /// <param name="Memory">Data to generate CRC</param>
        /// <param name="offset">Start of region in Memory/Data</param>
        /// <returns>Generated CRC</returns>
        private byte[] GetMemoryRegionCRCValue(List<byte> Memory, int offset)
        {
            // The region is 254 bytes from offset, and its checksum sits in the two bytes that
            // follow. For offset 640 the data is 640..893 and the caller compares bytes 894 and
            // 895. For 3184 the data is 3184..3437 and the caller compares 3438 and 3439.
            return ComputeChecksum(GetDataRange((uint)offset, 254, Memory));
        }


        /// <summary>
        /// Generate CRC for the custom start datalog RF region.
        /// </summary>
        /// <param name="Memory">Data to generate CRC</param>
        /// <returns>Generated CRC</returns>
        private byte[] GetMemRegionCalculatedCRCForStartType10(List<byte> Memory)
        {
            List<byte> dataBytes = new List<byte>();
            // Checksums bytes 16..39, 57..125 and 152..155 in that order, 97 bytes in all. Bytes
            // 40..56 and 126..151 stay out, and with them the stored checksum pair at 126 and 127.
            dataBytes.AddRange(GetDataRange(16, 24, Memory));
            dataBytes.AddRange(GetDataRange(57, 69, Memory));
            // This slice lies beyond the checksum pair yet is appended last. Because concatenation
            // order changes a Fletcher result, the slices must keep this order.
            dataBytes.AddRange(GetDataRange(152, 4, Memory));

            return ComputeChecksum(dataBytes.ToArray());
        }


        /// <summary>
        /// Converts the extra byte into a set of two: 
        /// byte #1 = Factory USB Sample Rate,
        /// byte #2 = Factory USB Delay
        /// </summary>
        /// <param name="value">Memory byte</param>
        /// <returns>Two Byte values</returns>
        private byte[] RetrieveHiddenBytes(byte value)
        {
            // Splits one byte into nibbles: index 0 receives the upper four bits and index 1 the
            // lower four. Example: 0x83 gives { 8, 3 } and 0x25 gives { 2, 5 }.
            byte[] returnData = new byte[2];

            returnData[1] = (byte)(value & 0b0000_1111); //Get 4-bit value (0...15)
            returnData[0] = (byte)((value & 0b1111_0000) >> 4); //Get 4-bit value (0...15)

            return returnData;
        }


        /// <summary>
        /// Generate CRC for the 2xT10 datalog RF region.
        /// </summary>
        /// <param name="Memory">Data to generate CRC</param>
        /// <returns>Generated CRC</returns>
        private byte[] GetMemRegionCalculatedCRCForStartType9(List<byte> Memory)
        {
            List<byte> dataBytes = new List<byte>();
            // Checksums byte 9, then bytes 12..39, 57..63 and 66..125, 96 bytes in all. Bytes
            // 10..11, 40..56 and 64..65 are skipped, and so is the checksum pair at 126..127 that
            // the result is compared with.
            dataBytes.AddRange(GetDataRange(9, 1, Memory));
            dataBytes.AddRange(GetDataRange(12, 28, Memory));
            dataBytes.AddRange(GetDataRange(57, 7, Memory));
            dataBytes.AddRange(GetDataRange(66, 60, Memory));

            return ComputeChecksum(dataBytes.ToArray());
        }

        /// <summary>
        /// Generate CRC for the Firmware Version 2.3+ types.
        /// </summary>
        /// <param name="Memory">Data to generate CRC</param>
        /// <returns>Generated CRC</returns>
        private byte[] GetMemRegionCalculatedCRCForStartType2(List<byte> Memory)
        {
            List<byte> dataBytes = new List<byte>();
            // Bytes 16..39 and 57..63 are part of every variant. Byte 72 then decides which part
            // of 66..125 follows.
            dataBytes.AddRange(GetDataRange(16, 24, Memory));
            dataBytes.AddRange(GetDataRange(57, 7, Memory));

            if (Memory[72] > 4)    //Byte[72] = ExtraOptions
            {
                // A value above 4 in byte 72 adds the whole block 66..125, 60 bytes.
                dataBytes.AddRange(GetDataRange(66, 60, Memory)); //This byte including middle 'reserved' bytes
            }
            else if (Memory[72] > 2)
            {
                // For 3 or 4 the block starts at 71. When byte 72 is 4, bytes 66..69 are appended
                // after it rather than before. Example: byte 72 = 4 yields 16..39, 57..63,
                // 71..125, 66..69, so the order differs from memory order.
                dataBytes.AddRange(GetDataRange(71, 55, Memory));  //Exclude middle 'reserved' bytes
                if (Memory[72] > 3)
                {
                    dataBytes.AddRange(GetDataRange(66, 4, Memory));
                }
            }
            else    //Byte[72] = ExtraOptions
            {
                // For 0, 1 or 2 the block starts at 72, leaving 64..71 out of the checksum
                // entirely.
                dataBytes.AddRange(GetDataRange(72, 54, Memory));  //Exclude middle 'reserved' bytes
            }
            return ComputeChecksum(dataBytes.ToArray());
        }

        /// <summary>
        /// Generate CRC for the hidden region.
        /// </summary>
        /// <param name="Memory">Data to generate CRC</param>
        /// <returns>Generated CRC</returns>
        private byte[] GetMemRegionCalculatedCRCForStartType1(List<byte> Memory)
        {
            // Checksums bytes 64..65 plus a run that starts at byte 130, whose length comes from
            // the nibbles of byte 130. ScanFixThread compares the result with bytes 128 and 129.
            List<byte> dataBytes = new List<byte>();
            byte[] hiddenDataHolderTemp = RetrieveHiddenBytes(Memory[130]);

            //Create a copy of hidden bytes, so they are intact for subsequent writings.
            byte hiddenCopyFactoryDelayValue = hiddenDataHolderTemp[1];
            // Clears the top bit of the upper nibble, so a rate of 8..15 becomes 0..7; the delay
            // nibble is kept unchanged. Example: byte 130 = 0x83 gives rate 8, which becomes 0.
            if (hiddenDataHolderTemp[0] > 7)    //Check if the top bit of the 4-bit value is set
            {
                hiddenDataHolderTemp[0] = System.Convert.ToByte(hiddenDataHolderTemp[0] - 8);
            }

            dataBytes.AddRange(GetDataRange(64, 2, Memory));
            // A non-zero rate covers bytes 130..191, 62 bytes.
            if (hiddenDataHolderTemp[0] > 0)   //Factory USB Sample Rate
            {
                dataBytes.AddRange(GetDataRange(130, 62, Memory));
            }
            else
            {
                // With rate 0 the run is 1 + 4 x delay bytes. For 0x83 the delay is 3, so 13 bytes
                // are used, 130..142. A delay of 0 covers only byte 130, and a delay of 15 covers
                // 61 bytes, 130..190.
                dataBytes.AddRange(GetDataRange(130, System.Convert.ToUInt32(1 + (hiddenCopyFactoryDelayValue * 4)), Memory));
            }
            return ComputeChecksum(dataBytes.ToArray());
        }

        /// <summary>
        /// Generate CRC for the 2x pressure datalog RF region.
        /// </summary>
        /// <param name="Memory">Data to generate CRC</param>
        /// <returns>Generated CRC</returns>
        private byte[] GetMemRegionCalculatedCRCForStartType3(List<byte> Memory)
        {
            List<byte> dataBytes = new List<byte>();
            // Checksums byte 9, then bytes 12..39 and 57..125. An optional tail beyond byte 696 is
            // added when byte 76 calls for it.
            dataBytes.AddRange(GetDataRange(9, 1, Memory));
            dataBytes.AddRange(GetDataRange(12, 28, Memory));
            dataBytes.AddRange(GetDataRange(57, 69, Memory));

            // Byte 76 of 5 adds bytes 698..702. A value of 3, or anything above 5, adds 697..702.
            // Values 0, 1, 2 and 4 add nothing. If memory is shorter than 703 bytes, GetDataRange
            // contributes a single zero byte instead.
            byte wifiType = Memory[76];
            if (wifiType == 5)  //2xP Edge Reg / GPS
            {
                dataBytes.AddRange(GetDataRange(698, 5, Memory));
            }
            else if (wifiType == 3 || wifiType > 5)  //2xP Held Reg / Held GPS
            {
                dataBytes.AddRange(GetDataRange(697, 6, Memory));
            }

            return ComputeChecksum(dataBytes.ToArray());
        }


        /// <summary>
        /// Check if an N24V3 device is marked as having failed or has a wrong checksum.
        /// 
        /// If so, clear the fail marker and write the recalculated checksum into the data.
        /// </summary>
        /// <param name="deviceType">Device type: N24V3</param>
        /// <param name="data">Data from device</param>
        /// <returns>True, if the data has been changed</returns>
        internal static bool FixRawChecksum(DraveFenIO.DEVICE_TYPE deviceType, List<byte> data)
        {
            //Check if device type is N24V3
            if (deviceType != DraveFenIO.DEVICE_TYPE.N24V3 || data.Count < 1280)
                return false;

            // Device is marked as having failed
            bool deviceFailFixNeeded = data[194] != 0x00 || data[195] != 0x3F;

            //Generate new CRC, and set fail bytes to be all good
            data[194] = 0x00;
            // The fail marker is forced to 0x00 and 0x3F before the checksum is built. Bytes 194
            // and 195 lie inside the 192..199 slice below, so the new checksum covers the cleared
            // marker. deviceFailFixNeeded has already recorded whether the marker was different.
            data[195] = 0x3F;

            List<byte> dataBytes = new List<byte>();
            // Eleven slices are concatenated in address order. The last one ends at byte 1279,
            // which the Count check at the top guarantees. GetRange is called directly here, so a
            // short list would throw instead of being padded.
            dataBytes.AddRange(data.GetRange(16, 20));
            dataBytes.AddRange(data.GetRange(48, 6));
            dataBytes.AddRange(data.GetRange(58, 6));
            dataBytes.AddRange(data.GetRange(80, 10));
            dataBytes.AddRange(data.GetRange(112, 8));
            dataBytes.AddRange(data.GetRange(126, 2));
            dataBytes.AddRange(data.GetRange(128, 60));
            dataBytes.AddRange(data.GetRange(192, 8));
            dataBytes.AddRange(data.GetRange(240, 48));
            // Bytes 288..525 end just before the checksum pair at 526 and 527, so the stored
            // checksum is not part of its own input.
            dataBytes.AddRange(data.GetRange(288, 238));
            dataBytes.AddRange(data.GetRange(1248, 32));
            byte[] outputData = ComputeChecksum(dataBytes.ToArray());


            //Determine if generated CRC is the same as the device CRC. If not, overwrite.
            bool hasChanged = deviceFailFixNeeded | (data[526] != outputData[0] || data[527] != outputData[1]);
            // hasChanged was computed from the old stored checksum before these writes. The two
            // bytes are written whether or not they differ.
            data[526] = outputData[0];
            data[527] = outputData[1];

            // Data has been modified in place either way; the caller writes it to the device only
            // when this returns true.
            return hasChanged;
        }

        /// <summary>
        /// Start the background scan and repair of loggers.
        /// </summary>
        private void btnFixSelectedLoggers_Click(object sender, EventArgs e)
        {
            // Ignores a click that arrives while a scan is running, since the button is disabled
            // for the whole run.
            if (!btnFixSelectedLoggers.Enabled)
                return;

            // Replaces, rather than appends to, the messages of the previous run.
            this.textBox.Text = Properties.Resources.PleaseWait + CarriageReturn;

            //Run the fix loggers thread
            BackgroundWorker worker = new BackgroundWorker();
            // A new worker is created for each click. ScanFixThread runs on a thread-pool thread,
            // and FixLoggersCompleted runs back on the UI thread, where it disposes this worker.
            worker.DoWork += new DoWorkEventHandler(ScanFixThread);
            worker.WorkerReportsProgress = true;
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FixLoggersCompleted);
            // Disabled before RunWorkerAsync so that a second click cannot start another worker.
            this.SetTaskInProgress(true);  //Disable button
            try
            {
                // Returns immediately; the scan continues in the background and only the
                // completion handler re-enables the button.
                worker.RunWorkerAsync();
            }
            catch
            {
                //Error - re-enable button & worker
                this.SetTaskInProgress(false);
                // Disposed here because FixLoggersCompleted only runs for a worker that actually
                // started.
                worker.Dispose();

                //Display failed message
                this.textBox.AppendText($"Operation aborted: {Properties.Resources.TaskAlreadyRunning}{CarriageReturn}");
            }
        }

        /// <summary>
        /// Change Cursor to hourglass, and disable the Start button 
        /// </summary>
        /// <param name="disable">True, if task in progress; False to reverse effects</param>
        private void SetTaskInProgress(bool disable)
        {
            //Change default cursor based on if task is in progress (or not)
            UseWaitCursor = disable;
            // UseWaitCursor shows the wait cursor over the form's controls for the whole task.
            // Setting Cursor.Current as well changes it at once, without waiting for the next
            // mouse move.
            Cursor.Current = (disable ? Cursors.WaitCursor : Cursors.Default);

            //Enable / Disable the button based on task in progress
            btnFixSelectedLoggers.Enabled = !disable;
        }

        /// <summary>
        /// Restore the Cursor to arrow, and enable the Start button 
        /// </summary>
        /// <param name="source">Thread raising event</param>
        /// <param name="e">Event parameters</param>
        /// <remarks>
        /// This event handler deals with the results of the
        /// background operation.
        /// RunWorkerCompleted() runs on the main thread, so this
        /// code can change the Cursor and enable the Start button
        /// </remarks>
        private void FixLoggersCompleted(object source, RunWorkerCompletedEventArgs e)
        {
            //Destroy worker
            ((BackgroundWorker)source).Dispose();

            // The form may have been closed while the scan ran. Touching its controls after
            // disposal would throw ObjectDisposedException, so the handler stops here.
            if (IsDisposed || Disposing)
                return;

            // Restores the arrow cursor and re-enables the button for another run.
            this.SetTaskInProgress(false);

            //Error - display to user
            if (e.Error != null)
            {
                // e.Error is non-null when an exception escaped ScanFixThread, for example from
                // the file phase, which runs outside its try block. Only a fixed message is shown,
                // not the exception text.
                this.textBox.AppendText($"An Error has occurred{CarriageReturn}");
            }
        }

        /// <summary>
        /// Load the memory state files of the program folder, then find loggers connected
        /// to serial and USB ports, and repair damaged loggers found.
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">Event arguments</param>
        private void ScanFixThread(object sender, DoWorkEventArgs e)
        {
            // Memory state files are read only from the application's start-up folder.
            // Directory.GetFiles without a search option does not look into subfolders.
            string path = System.Windows.Forms.Application.StartupPath;
            string[] fileList = Directory.GetFiles(path);
            List<string> filePaths = new List<string>(fileList.Length);

            //Memory states loaded from the files
            DraveFenIO.RawProduct[] payload = new DraveFenIO.RawProduct[0];

            // The text is set through Invoke because this method runs on the worker thread, while
            // the text box belongs to the UI thread.
            if (fileList.Length != 0)
            {
                //Only bother looking for hx files if there are some! Overall speed increase
                textBox.Invoke((MethodInvoker)delegate ()
                {
                    textBox.Text = Properties.Resources.ScanFolder;
                });
            }
            else
            {
                //No files in folder!
                textBox.Invoke((MethodInvoker)delegate ()
                {
                    textBox.Text = Properties.Resources.FolderEmpty;
                });
            }

            //Create a list of '.hx' files to inspect. Since device may need a firmware repair, this is a fixed list - no new hx file scanning required.
            foreach (string filenameString in fileList)
            {
                // The extension test lowercases first, so .HX and .Hx files are picked up as well.
                if (Path.GetExtension(filenameString).ToLower().Equals(".hx"))
                {
                    filePaths.Add(filenameString);
                }
            }

            //Load the memory states of the .hx files
            int scanCount = 0;
            if (filePaths.Count > 0)
            {
                //Update dialog 
                this.textBox.Invoke((MethodInvoker)delegate () { this.textBox.Text = Properties.Resources.FoundHxFiles + filePaths.Count + "..."; });

                // A cancel request here returns before any file is opened.
                if (cancelScan)
                {
                    return;
                }

                AppendMessageToTextBox($" -{CarriageReturn}{Properties.Resources.FindandFixDevices}{CarriageReturn}");

                //Load each memory state into this list
                payload = new DraveFenIO.RawProduct[filePaths.Count];

                //Load each hx memory state and check
                for (int indexMem = 0; indexMem < filePaths.Count; indexMem++)
                {
                    //Open each file
                    DraveFenIO.DraveFenHandle ltHandle = DraveFenIO.DraveFenIO.LT_OpenAccess();
                    // Each file gets its own SDK handle, read in host-memory mode. The handle is
                    // disposed after the file whatever the result.
                    DraveFenIO.ERROR_CODES lStatus = DraveFenIO.DraveFenIO.LT_OpenPath(ltHandle, filePaths[indexMem], DraveFenIO.SENSOR_SCALE.HOST_MEMORY);
                    // Several non-success codes still count as a readable file, among them
                    // corrupted data and invalid tag memory. Any other code skips the file and
                    // leaves its payload slot null.
                    if ((lStatus == DraveFenIO.ERROR_CODES.INPUT_BUFFER_2_SMALL) || (lStatus == DraveFenIO.ERROR_CODES.ERR_NONE) || (lStatus == DraveFenIO.ERROR_CODES.ERR_NO_DATA) || (lStatus == DraveFenIO.ERROR_CODES.CORRUPTED_DATA) || (lStatus == DraveFenIO.ERROR_CODES.INVALID_TAG_MEMORY))
                    {
                        //File open - get the info
                        DraveFenIO.ProductInfo product = new DraveFenIO.ProductInfo();
                        lStatus = DraveFenIO.DraveFenIO.LT_GetInfo(ltHandle, ref product, DraveFenIO.SENSOR_SCALE.HOST_MEMORY);
                        // CORRUPTED_DATA is accepted by the open call but not in this list, so a
                        // file that reports it at this stage is skipped.
                        if ((lStatus == DraveFenIO.ERROR_CODES.INPUT_BUFFER_2_SMALL) || (lStatus == DraveFenIO.ERROR_CODES.ERR_NONE) || (lStatus == DraveFenIO.ERROR_CODES.ERR_NO_DATA) || (lStatus == DraveFenIO.ERROR_CODES.INVALID_TAG_MEMORY))
                        {
                            //Get the device memory
                            DraveFenIO.RawProduct rawProduct_hx = new DraveFenIO.RawProduct();
                            lStatus = DraveFenIO.DraveFenDLL.LT_GetRaw(ltHandle, ref rawProduct_hx);

                            bool memoryFailed = false;
                            int numOfFFBytes = 0;
                            // For these two models, a file whose first 32 bytes are mostly above
                            // 0xF0 is treated as blank. Example: 21 such bytes give numOfFFBytes =
                            // 21 > 20, so the file is not stored; 20 still passes.
                            if ((product.DeviceModel == DraveFenIO.DEVICE_TYPE.N24C16IA3) || (product.DeviceModel == DraveFenIO.DEVICE_TYPE.N24C16IA5))
                            {
                                for (int ii = 0; ii < 32; ii++)
                                {
                                    //Count of number of high values. If greater than 20/32nds is "invalid" ie ignore this file
                                    if (rawProduct_hx.Memory.Data[ii] > 0xF0)
                                    {
                                        numOfFFBytes++;
                                    }
                                }

                                if (numOfFFBytes > 20)
                                {
                                    memoryFailed = true;    //"Failed" memory so just ignore for rest of code
                                }

                                //Add up valid HX files each time
                                if (!memoryFailed)
                                {
                                    // payload keeps the same index as filePaths, so rejected files
                                    // leave null gaps. Every later search over payload skips them
                                    // with a null check.
                                    payload[indexMem] = rawProduct_hx;
                                    // scanCount is the number of stored states, not the number of
                                    // files seen.
                                    scanCount++;
                                }
                            }
                            else
                            {
                                //Add up valid HX files each time
                                payload[indexMem] = rawProduct_hx;
                                scanCount++;
                            }
                        }
                    }

                    //Release file
                    ltHandle.Dispose();
                }

            }
            //No valid HX files found
            if (scanCount == 0)
            {
                // Zero happens when the folder has no .hx files or none could be read. The port
                // phase still runs, but the repair branch needs scanCount > 0.
                AppendMessageToTextBox($"No device memory files found on this computer{CarriageReturn}");
            }

            // A cancel request here returns after the files are loaded but before any port is
            // touched.
            if (cancelScan)
            {
                return;
            }

            //Kick off the COM port fix
            try
            {
                // Per-port result flags, reset for each port. somethingToFix: some problem was
                // found. firmwareFix: a main checksum or placeholder firmware problem.
                // firmwareFixReal: access denied, or a hidden or N24V3 region mismatch.
                // hardwareFix: the 2x pressure update path. deviceUpdated: a write or restore
                // succeeded.
                bool somethingToFix = false;
                bool firmwareFixReal = false;
                bool firmwareFix = false;
                bool deviceUpdated = false;
                bool hardwareFix = false;

                int portCountCom = 0;
                int portCountUsbHID = 0;
                int indexPort = 0;
                // Shared by all the memory-state loops. Each loop breaks on the entry the user
                // accepted, so the firmwareFixReal step further down still reads that same entry.
                int indexMem = 0;

                //Get all receiver device objects
                List<DraveFenIO.PortInfo> portDevices = new List<DraveFenIO.PortInfo>();
                // devices is reused for both enumerations and cleared after each copy. portDevices
                // therefore lists RS-232 ports first and USB HID ports after them.
                List<DraveFenIO.PortInfo> devices = new List<DraveFenIO.PortInfo>();
                bool memStateLoaded = false;
                bool memoryStateWithFirmware = false;
                // These accumulate the results of ports already processed, because the per-port
                // flags are wiped at the start of every iteration.
                bool anyToFix = false, anyUpdated = false, anyHardwareFix = false;

                // A failed enumeration of either kind ends the scan with a message. Success with a
                // count of zero simply adds nothing.
                DraveFenIO.ERROR_CODES status = DraveFenIO.DraveFenIO.LT_GetPortInfo(devices, ref portCountCom, DraveFenIO.COMMPORT_TYPE.COMMPORT_RS232);
                if ((status == DraveFenIO.ERROR_CODES.ERR_NONE) && (portCountCom > 0))
                {
                    portDevices.AddRange(devices);
                    devices.Clear();
                }
                else if (status != DraveFenIO.ERROR_CODES.ERR_NONE)
                {
                    AppendMessageToTextBox(Properties.Resources.FailedToObtainComPortInformation + status + CarriageReturn);
                    return;
                }

                status = DraveFenIO.DraveFenIO.LT_GetPortInfo(devices, ref portCountUsbHID, DraveFenIO.COMMPORT_TYPE.COMMPORT_USB_HID);
                if ((status == DraveFenIO.ERROR_CODES.ERR_NONE) && (portCountUsbHID > 0))
                {
                    portDevices.AddRange(devices);
                    devices.Clear();
                }
                else if (status != DraveFenIO.ERROR_CODES.ERR_NONE)
                {
                    AppendMessageToTextBox(Properties.Resources.FailedToObtainComPortInformation + status + CarriageReturn);
                    return;
                }

                //If no valid COM / Serial devices found on machine then end
                if (portDevices.Count == 0)
                {
                    // Without any port there is nothing to open, so the scan ends before handles
                    // are created.
                    AppendMessageToTextBox(Properties.Resources.NoSerialPorts);
                    return;
                }

                //Open Loggers based on PortDevices
                DraveFenIO.DraveFenHandle[] loggerHandles = new DraveFenIO.DraveFenHandle[portDevices.Count];
                // All handles are created before any port is attached. Each one is closed at the
                // end of its own iteration.
                for (indexPort = 0; indexPort < portDevices.Count; indexPort++)
                {
                    loggerHandles[indexPort] = DraveFenIO.DraveFenIO.LT_OpenAccess();
                }
                AppendMessageToTextBox($"{Properties.Resources.Found}{portDevices.Count}{Properties.Resources.PotentialDevices}{CarriageReturn}");

                //Loop through each logger connection and attempt to connect
                for (indexPort = 0; indexPort < portDevices.Count; indexPort++)
                {
                    //Each logger starts with no issue found; the results below cover all the loggers
                    anyToFix |= somethingToFix; anyUpdated |= deviceUpdated; anyHardwareFix |= hardwareFix;
                    // The previous port's flags are folded into the totals before being reset.
                    // Example with two ports where only the first needs a fix: when the second
                    // iteration starts, anyToFix becomes true. After the loop, somethingToFix |=
                    // anyToFix restores true for the summary.
                    somethingToFix = firmwareFixReal = firmwareFix = deviceUpdated = hardwareFix = memStateLoaded = memoryStateWithFirmware = false;

                    //Attach device to logger: Open Serial Port
                    status = DraveFenIO.DraveFenIO.LT_AttachIO(loggerHandles[indexPort], portDevices[indexPort]);
                    // A port that cannot be attached ends the whole scan, not just this port,
                    // because this is a return.
                    if (status != DraveFenIO.ERROR_CODES.ERR_NONE)
                    {
                        //Show port open error and return
                        AppendMessageToTextBox(Properties.Resources.FailedToSetDeviceRawData + status + CarriageReturn);
                        return;
                    }

                    //Attempt opening comms with device. Get interface and product data
                    DraveFenIO.InterfaceInfo interfaceInfo = new DraveFenIO.InterfaceInfo();
                    status = DraveFenIO.DraveFenIO.LT_GetInterface(loggerHandles[indexPort], ref interfaceInfo);

                    if (status != DraveFenIO.ERROR_CODES.ERR_NONE)
                    {
                        //Show port open error and return
                        AppendMessageToTextBox(Properties.Resources.FailedToSetDeviceRawData + status + CarriageReturn);
                        return;
                    }

                    DraveFenIO.ProductInfo product = new DraveFenIO.ProductInfo();
                    status = DraveFenIO.DraveFenIO.LT_ResetData(loggerHandles[indexPort]);
                    // ACCESS_DENIED, LOCKED, invalid tag memory and the buffer codes are tolerated
                    // so that those devices can still be inspected. Any other error ends the scan.
                    status = DraveFenIO.DraveFenIO.LT_GetInfo(loggerHandles[indexPort], ref product, DraveFenIO.SENSOR_SCALE.HOST_MEMORY);
                    if ((status != DraveFenIO.ERROR_CODES.ERR_NONE) && (status != DraveFenIO.ERROR_CODES.ERR_NO_DATA) && (status != DraveFenIO.ERROR_CODES.INPUT_BUFFER_2_SMALL) && (status != DraveFenIO.ERROR_CODES.INPUT_BUFFER_16_BIT) && (status != DraveFenIO.ERROR_CODES.ACCESS_DENIED) && (status != DraveFenIO.ERROR_CODES.LOCKED) && (status != DraveFenIO.ERROR_CODES.INVALID_TAG_MEMORY))
                    {
                        //Failure in communication
                        AppendMessageToTextBox(Properties.Resources.FailedToSetDeviceRawData + status + CarriageReturn);
                        return;
                    }
                    // A locked device counts as updated. The memory-state repair below requires
                    // !deviceUpdated, so it is skipped for this device, which still counts as a
                    // problem in the summary.
                    if (status == DraveFenIO.ERROR_CODES.LOCKED)
                    {
                        //Device locked
                        deviceUpdated = true;
                        somethingToFix = true;
                        AppendMessageToTextBox($"{Properties.Resources.LockedDeviceFound}{CarriageReturn}");
                    }
                    // Access denied is routed to the firmwareFixReal repair further down unless a
                    // model check below clears it.
                    if (status == DraveFenIO.ERROR_CODES.ACCESS_DENIED)
                    {
                        firmwareFixReal = true;
                        somethingToFix = true;
                    }

                    DraveFenIO.RawProduct rawProduct = new DraveFenIO.RawProduct();
                    // A 0xFF in any of bytes 16..20 is treated as a placeholder firmware field by
                    // the checks below.
                    const byte firmwareDummyValue = 0xFF;
                    // LT_GetRaw fills rawProduct.Memory.Data and rawProduct.Registers.Data. The
                    // code below edits both in place and writes them back with LT_SetRaw.
                    status = DraveFenIO.DraveFenDLL.LT_GetRaw(loggerHandles[indexPort], ref rawProduct);
                    // An unrecognised status stops the scan only when more than 256 bytes came
                    // back. With 256 bytes or fewer, the code continues with whatever was read.
                    if ((status != DraveFenIO.ERROR_CODES.ERR_NONE) && (status != DraveFenIO.ERROR_CODES.ERR_NO_DATA) && (status != DraveFenIO.ERROR_CODES.INPUT_BUFFER_2_SMALL) && (status != DraveFenIO.ERROR_CODES.INPUT_BUFFER_16_BIT) && (status != DraveFenIO.ERROR_CODES.ACCESS_DENIED) && (status != DraveFenIO.ERROR_CODES.LOCKED) && (rawProduct.Memory.Data.Count > 256))
                    {
                        //Failure in communication
                        AppendMessageToTextBox(Properties.Resources.FailedToSetDeviceRawData + status + CarriageReturn);
                        return;
                    }

                    // Checked again because this status comes from the raw read rather than from
                    // the info read.
                    if (status == DraveFenIO.ERROR_CODES.ACCESS_DENIED)
                    {
                        firmwareFixReal = true;
                        somethingToFix = true;
                    }

                    //Calculate corrected CRCs
                    byte[] calculatedCRC = { 0, 0 };
                    // Each model branch compares its recomputed checksum with the stored main
                    // checksum at bytes 126 and 127. Which ranges feed that checksum depends on
                    // the model.
                    if ((product.DeviceModel == DraveFenIO.DEVICE_TYPE.N24C16IA3) || (product.DeviceModel == DraveFenIO.DEVICE_TYPE.N24C16IA5))
                    {
                        calculatedCRC = GetMemRegionCalculatedCRCForStartType3(rawProduct.Memory.Data);
                        //First check if USBCRC = CRC
                        if ((rawProduct.Memory.Data[126] != calculatedCRC[0]) || (rawProduct.Memory.Data[127] != calculatedCRC[1]))
                        {
                            // A main checksum mismatch clears firmwareFixReal, including one set
                            // by an access-denied status above. The device is then handled by the
                            // firmwareFix repair instead.
                            firmwareFixReal = false;
                            firmwareFix = true;
                            somethingToFix = true;
                        }//Now we know CRC OK check Firmware
                        else if ((rawProduct.Memory.Data[16] == firmwareDummyValue) || (rawProduct.Memory.Data[17] == firmwareDummyValue) || (rawProduct.Memory.Data[18] == firmwareDummyValue) || (rawProduct.Memory.Data[19] == firmwareDummyValue) || (rawProduct.Memory.Data[20] == firmwareDummyValue))
                        {
                            // Checked only when the checksum matches; a placeholder firmware byte
                            // is then treated the same way as a bad checksum.
                            firmwareFixReal = false;
                            firmwareFix = true;
                            somethingToFix = true;
                        }
                    }
                    else if (product.DeviceModel == DraveFenIO.DEVICE_TYPE.N16IAW)
                    {
                        // N16IAW uses the type-10 layout, which includes bytes 152..155.
                        calculatedCRC = GetMemRegionCalculatedCRCForStartType10(rawProduct.Memory.Data);
                        if ((rawProduct.Memory.Data[126] != calculatedCRC[0]) || (rawProduct.Memory.Data[127] != calculatedCRC[1]))
                        {
                            firmwareFixReal = false;
                            firmwareFix = true;
                            somethingToFix = true;
                        }
                    }
                    else if (product.DeviceModel == DraveFenIO.DEVICE_TYPE.N24C16IA)
                    {
                        // The main checksum at 126..127 and the hidden checksum at 128..129 are
                        // checked independently, so firmwareFix and firmwareFixReal can both end
                        // up set.
                        calculatedCRC = GetMemRegionCalculatedCRCForStartType2(rawProduct.Memory.Data);
                        if ((rawProduct.Memory.Data[126] != calculatedCRC[0]) || (rawProduct.Memory.Data[127] != calculatedCRC[1]))
                        {
                            firmwareFix = true;
                            somethingToFix = true;
                        }

                        //Check Hidden Bytes
                        byte[] checkHiddenCRC = GetMemRegionCalculatedCRCForStartType1(rawProduct.Memory.Data);
                        // The hidden checksum from GetMemRegionCalculatedCRCForStartType1 is
                        // stored immediately after the main one.
                        if ((rawProduct.Memory.Data[128] != checkHiddenCRC[0]) || (rawProduct.Memory.Data[129] != checkHiddenCRC[1]))
                        {
                            firmwareFixReal = true;
                            somethingToFix = true;
                        }
                    }
                    else if ((product.DeviceModel == DraveFenIO.DEVICE_TYPE.ITC18_GPSLA) || (product.DeviceModel == DraveFenIO.DEVICE_TYPE.TP8_F15ELAW))
                    {
                        // These two models use the type-9 layout, which starts at byte 9, and they
                        // also check the hidden region.
                        calculatedCRC = GetMemRegionCalculatedCRCForStartType9(rawProduct.Memory.Data);
                        if ((rawProduct.Memory.Data[126] != calculatedCRC[0]) || (rawProduct.Memory.Data[127] != calculatedCRC[1]))
                        {
                            firmwareFix = true;
                            somethingToFix = true;
                        }
                        byte[] checkHiddenCRC = GetMemRegionCalculatedCRCForStartType1(rawProduct.Memory.Data);
                        if ((rawProduct.Memory.Data[128] != checkHiddenCRC[0]) || (rawProduct.Memory.Data[129] != checkHiddenCRC[1]))
                        {
                            firmwareFixReal = true;
                            somethingToFix = true;
                        }
                    }
                    else if (product.DeviceType == DraveFenIO.DEVICE_TYPE.N23V3 || product.DeviceType == DraveFenIO.DEVICE_TYPE.N16O2A || product.DeviceType == DraveFenIO.DEVICE_TYPE.N23V3_2XPE || product.DeviceType == DraveFenIO.DEVICE_TYPE.N23V3_2XP)
                    {
                        //2x Pressure Update
                        hardwareFix = true;
                        // Unlike the other branches, this one writes without any mismatch check.
                        // Byte 2560 is cleared and byte 2561 is set from the firmware version.
                        // Example: version 8.1 or above gives 2, while 7.9 or an uninitialised
                        // version gives 0.
                        rawProduct.Memory.Data[2560] = 0;

                        if (ConvertVersionToDouble(product.Version) >= 8.1)
                        {
                            rawProduct.Memory.Data[2561] = 2;   //Dual Pad on => 2
                        }
                        else
                        {
                            rawProduct.Memory.Data[2561] = 0;   //Dual Pad off => 0
                        }

                        // With dual pad off, bytes 2562..3071 are cleared. A checksum over 458
                        // bytes from 2560, that is 2560..3017, is then stored at 2548 and 2549,
                        // just before the region it covers.
                        if (rawProduct.Memory.Data[2561] == 0)
                        {
                            for (int ii = 2562; ii <= 3071; ii++)
                            {
                                rawProduct.Memory.Data[ii] = 0;
                            }

                            byte[] calcCRC = ComputeChecksum(GetDataRange(2560, 458, rawProduct.Memory.Data));
                            rawProduct.Memory.Data[2548] = calcCRC[0];
                            rawProduct.Memory.Data[2549] = calcCRC[1];
                        }

                        // Register byte 24 is set to 0x21 before every LT_SetRaw call in this
                        // method that passes true.
                        rawProduct.Registers.Data[24] = 0x21;
                        status = DraveFenIO.DraveFenDLL.LT_SetRaw(loggerHandles[indexPort], rawProduct, true);
                        // If this write succeeds, deviceUpdated skips the memory-state repair
                        // below. If it fails, the hardwareFix path tries a matching memory state
                        // instead.
                        if (status == DraveFenIO.ERROR_CODES.ERR_NONE)
                        {
                            AppendMessageToTextBox(Properties.Resources.FirmwareRepairMemoryStateSuccess + CarriageReturn);
                            deviceUpdated = true;
                        }
                        else
                        {
                            AppendMessageToTextBox(Properties.Resources.FailedToSetDeviceRawData + status + CarriageReturn);
                        }
                    }
                    else if (product.DeviceType == DraveFenIO.DEVICE_TYPE.N24V3)
                    {
                        // The first region is 640..893 with its checksum at 894..895. The second
                        // region is checked only when the first one matches.
                        byte[] calcCRC1 = GetMemoryRegionCRCValue(rawProduct.Memory.Data, 640);
                        if ((rawProduct.Memory.Data[894] != calcCRC1[0]) || (rawProduct.Memory.Data[895] != calcCRC1[1]))
                        {
                            firmwareFixReal = true;
                            somethingToFix = true;
                        }//Now check Dual Pad CRC too
                        else
                        {
                            // The second region is 3184..3437, with its checksum at 3438..3439.
                            calcCRC1 = GetMemoryRegionCRCValue(rawProduct.Memory.Data, 3184);
                            if ((rawProduct.Memory.Data[3438] != calcCRC1[0]) || (rawProduct.Memory.Data[3439] != calcCRC1[1]))
                            {
                                firmwareFixReal = true;
                                somethingToFix = true;
                            }
                        }
                    }

                    // Catches a placeholder firmware field for models whose branch did not check
                    // it, or when no model branch matched at all.
                    if (!somethingToFix)
                    {
                        if ((rawProduct.Memory.Data[16] == firmwareDummyValue) || (rawProduct.Memory.Data[17] == firmwareDummyValue) || (rawProduct.Memory.Data[18] == firmwareDummyValue) || (rawProduct.Memory.Data[19] == firmwareDummyValue) || (rawProduct.Memory.Data[20] == firmwareDummyValue))
                        {
                            firmwareFixReal = false;
                            firmwareFix = true;
                            somethingToFix = true;
                        }
                    }

                    // Repair from a memory state needs at least one loaded state. It is skipped
                    // for a device that was already written or is locked.
                    if (!deviceUpdated && (scanCount > 0) && !(payload is null) && (payload.Count() > 0))
                    {
                        if (hardwareFix)
                        {
                            // States must hold at least 2562 bytes to be considered here. States
                            // whose status block has fewer than two bytes are skipped as well.
                            ushort offsetRF = 2562;

                            AppendMessageToTextBox(Properties.Resources.AttemptDeviceFirmwareRepair + CarriageReturn);
                            for (indexMem = 0; indexMem < payload.Length; indexMem++)
                            {
                                if (!(payload[indexMem] is null))
                                {
                                    if (payload[indexMem].Memory.Count >= offsetRF)
                                    {
                                        if (payload[indexMem].Status.Data.Count > 1)
                                        {
                                            memStateLoaded = true;

                                            // A state matches when bytes 16..21 equal the
                                            // device's; the first differing byte rejects it.
                                            for (int index = 16; index < 22; index++)
                                            {
                                                if (rawProduct.Memory.Data[index] != payload[indexMem].Memory.Data[index])
                                                {
                                                    memStateLoaded = false;
                                                    break;
                                                }
                                            }

                                            if (memStateLoaded)
                                            {
                                                // Bytes 21..30 of the state are decoded as ASCII and
                                                // shown to the user as the serial number of the
                                                // source.
                                                string serialNoWithCheckValue = System.Text.Encoding.ASCII.GetString(payload[indexMem].Memory.Data.GetRange(21, 10).ToArray());

                                                if (serialNoWithCheckValue.Length > 0)
                                                {
                                                    // Only a ten-character serial that starts with an
                                                    // uppercase letter, codes 65..90, gets its two check
                                                    // characters appended. Any other serial is shown as
                                                    // read.
                                                    if ((serialNoWithCheckValue[0] > 64) && (serialNoWithCheckValue[0] < 91))
                                                    {
                                                        if (serialNoWithCheckValue.Length == 10)
                                                        {
                                                            serialNoWithCheckValue = CorrectFactoryZeroSNCheckValue(serialNoWithCheckValue);
                                                        }
                                                    }
                                                }

                                                // The user is asked about each matching state in
                                                // turn. No moves on to the next match; Yes ends the
                                                // search after one write attempt, whether the write
                                                // succeeds or not.
                                                if (MessageBox.Show(Properties.Resources.UseMemoryStateFrom + serialNoWithCheckValue + CarriageReturn + Properties.Resources.ConfirmUseMemoryState, Properties.Resources.PossibleFirmwareRepair, MessageBoxButtons.YesNo) == DialogResult.Yes)
                                                {
                                                    memoryStateWithFirmware = true;

                                                    //Copy the dual pad region from the memory state
                                                    rawProduct.Memory.Data[2560] = 0;
                                                    // Only byte 2561 comes from the state; the rest of
                                                    // the device's memory is kept.
                                                    rawProduct.Memory.Data[2561] = payload[indexMem].Memory.Data[2561];
                                                    // Same clearing and checksum as the direct 2x
                                                    // pressure write above.
                                                    if (payload[indexMem].Memory.Data[2561] == 0)
                                                    {
                                                        for (int ii = 2562; ii <= 3071; ii++)
                                                        {
                                                            rawProduct.Memory.Data[ii] = 0;
                                                        }

                                                        byte[] calcCRC = ComputeChecksum(GetDataRange(2560, 458, rawProduct.Memory.Data));
                                                        rawProduct.Memory.Data[2548] = calcCRC[0];
                                                        rawProduct.Memory.Data[2549] = calcCRC[1];
                                                    }

                                                    //Stop and write!
                                                    rawProduct.Registers.Data[24] = 0x21;
                                                    status = DraveFenIO.DraveFenDLL.LT_SetRaw(loggerHandles[indexPort], rawProduct, true);
                                                    // LOCKED also counts as success for this write.
                                                    if ((status == DraveFenIO.ERROR_CODES.ERR_NONE) || (status == DraveFenIO.ERROR_CODES.LOCKED))
                                                    {
                                                        AppendMessageToTextBox(Properties.Resources.FirmwareRepairMemoryStateSuccess + CarriageReturn);
                                                        deviceUpdated = true;
                                                        break;
                                                    }

                                                    AppendMessageToTextBox(Properties.Resources.FailedToSetDeviceRawData + status + CarriageReturn);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Entered when a problem was found, unless the only fault is a
                            // hidden-region or access fault. Example: an N24C16IA with only a
                            // hidden mismatch has firmwareFixReal = true and firmwareFix = false.
                            // It skips this block and goes straight to the firmwareFixReal step.
                            if (somethingToFix && (!firmwareFixReal || firmwareFix))
                            {
                                int totalGood = 0;
                                bool VID = false, PID = false;
                                if ((product.DeviceModel == DraveFenIO.DEVICE_TYPE.N24C16IA3) || (product.DeviceModel == DraveFenIO.DEVICE_TYPE.N24C16IA5))
                                {
                                    // status still holds the raw read's result here. The
                                    // blank-byte count only runs when that read returned
                                    // INPUT_BUFFER_2_SMALL.
                                    if (status == DraveFenIO.ERROR_CODES.INPUT_BUFFER_2_SMALL)
                                    {
                                        // Counts bytes above 0xF0 in 0..63. VID is set if at least
                                        // one occurs in 0..31, which is checked at index 31.
                                        // Example: 50 such bytes with some in the first half set
                                        // VID; 50 > 44 then switches to PID and clears VID.
                                        for (int index = 0; index < 64; index++)
                                        {
                                            if (rawProduct.Memory.Data[index] > 0xF0)
                                            {
                                                totalGood++;
                                            }
                                            if (index == 31 && totalGood > 0)
                                            {
                                                VID = true;
                                            }
                                        }

                                        if (totalGood > 44 && VID)
                                        {
                                            PID = true;
                                            VID = false;
                                        }
                                    }
                                }

                                if (VID || PID || status == DraveFenIO.ERROR_CODES.INPUT_BUFFER_2_SMALL)
                                {
                                    AppendMessageToTextBox(Properties.Resources.DeviceFirmwareRepairSuccess + CarriageReturn);
                                }
                                else
                                {
                                    AppendMessageToTextBox(Properties.Resources.AttemptDeviceFirmwareRepair + CarriageReturn);
                                }

                                somethingToFix = true;
                                memStateLoaded = false;

                                //Now setup firmware repair if correct type 
                                ushort numFF = 128;
                                // memOffsetStart..memOffsetEnd - 1 is the window that must match a
                                // state. memOffsetHid + 1 is how many leading bytes are copied,
                                // and numFF the minimum state size. CRC_Loc is the checksum
                                // address, and PDID the type code expected in the state's status
                                // byte 1. Each known model below replaces these defaults.
                                int memOffsetStart = 130, memOffsetEnd = 172, memOffsetHid = 38;
                                bool confirmedDeviceType = true;
                                short CRC_Loc = 126, PDID = 1;

                                if ((product.DeviceModel == DraveFenIO.DEVICE_TYPE.N24C16IA3) || (product.DeviceModel == DraveFenIO.DEVICE_TYPE.N24C16IA5))
                                {
                                    memOffsetStart = 130;
                                    memOffsetEnd = 172;
                                    // These two models compare bytes 130..171, require states of
                                    // at least 448 bytes and expect type code 5.
                                    numFF = 448;
                                    CRC_Loc = 126;
                                    PDID = 5;
                                }
                                else if ((product.DeviceModel == DraveFenIO.DEVICE_TYPE.N24C16IA) || (product.DeviceModel == DraveFenIO.DEVICE_TYPE.N16CNA) || (product.DeviceModel == DraveFenIO.DEVICE_TYPE.TP8_F15ELA))
                                {
                                    memOffsetStart = 130;
                                    memOffsetEnd = 170;
                                    numFF = 192;
                                    CRC_Loc = 126;
                                    PDID = 1;
                                }
                                else if (product.DeviceModel == DraveFenIO.DEVICE_TYPE.N16IAW)
                                {
                                    memOffsetStart = 130;
                                    memOffsetEnd = 211;
                                    // N16IAW compares 130..210 and expects type code 2. In the
                                    // fallback search it copies 37 leading bytes instead of 39.
                                    memOffsetHid = 36;
                                    numFF = 213;
                                    CRC_Loc = 126;
                                    PDID = 2;
                                }
                                else if (product.DeviceModel == DraveFenIO.DEVICE_TYPE.ITC18_GPSIA)
                                {
                                    memOffsetStart = 130;
                                    memOffsetEnd = 166;
                                    numFF = 192;
                                    CRC_Loc = 126;
                                    PDID = 3;
                                }
                                else if ((product.DeviceModel == DraveFenIO.DEVICE_TYPE.TP8_F15ELAW) || (product.DeviceModel == DraveFenIO.DEVICE_TYPE.ITC18_GPSLA))
                                {
                                    memOffsetStart = 130;
                                    memOffsetEnd = 170;
                                    numFF = 192;
                                    CRC_Loc = 126;
                                    PDID = 3;
                                }
                                else
                                {
                                    // An unlisted model skips both searches and only gets the
                                    // unknown-type message.
                                    confirmedDeviceType = false;
                                }

                                if (confirmedDeviceType)
                                {
                                    for (indexMem = 0; indexMem < payload.Length; indexMem++)
                                    {
                                        if (!(payload[indexMem] is null))
                                        {
                                            if (payload[indexMem].Memory.Count >= numFF)
                                            {
                                                if (payload[indexMem].Status.Data.Count > 1)//Byte 1 = DeviceType
                                                {
                                                    memStateLoaded = true;
                                                    if (confirmedDeviceType)
                                                    {
                                                        // The state's status byte 1 must equal PDID before
                                                        // any memory bytes are compared.
                                                        if (PDID != payload[indexMem].Status.Data[1]) //Byte 1 = DeviceType
                                                        {
                                                            memStateLoaded = false;
                                                        }
                                                        else
                                                        {
                                                            // Compares the model's window, for example bytes
                                                            // 130..171 for the type-5 models; any difference
                                                            // clears the match.
                                                            for (int index = memOffsetStart; index < memOffsetEnd; index++)
                                                            {
                                                                if (rawProduct.Memory.Data[index] != payload[indexMem].Memory.Data[index])
                                                                {
                                                                    memStateLoaded = false;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                        // A state that failed the window test or had the
                                                        // wrong type code can still match. That happens when
                                                        // bytes 21..30 of state and device decode to the
                                                        // same text.
                                                        if (!memStateLoaded)
                                                        {
                                                            string serialNoWithCheckValue = System.Text.Encoding.ASCII.GetString(payload[indexMem].Memory.Data.GetRange(21, 10).ToArray());
                                                            string serialNoWithCheckValue2 = System.Text.Encoding.ASCII.GetString(rawProduct.Memory.Data.GetRange(21, 10).ToArray());

                                                            if (serialNoWithCheckValue.Equals(serialNoWithCheckValue2))
                                                            {
                                                                memStateLoaded = true;
                                                            }
                                                        }

                                                        if (memStateLoaded)
                                                        {
                                                            string serialNoWithCheckValue = System.Text.Encoding.ASCII.GetString(payload[indexMem].Memory.Data.GetRange(21, 10).ToArray());

                                                            if (serialNoWithCheckValue.Length > 0)
                                                            {
                                                                if ((serialNoWithCheckValue[0] > 64) && (serialNoWithCheckValue[0] < 91))
                                                                {
                                                                    if (serialNoWithCheckValue.Length == 10)
                                                                    {
                                                                        serialNoWithCheckValue = CorrectFactoryZeroSNCheckValue(serialNoWithCheckValue);
                                                                    }
                                                                }
                                                            }


                                                            if (MessageBox.Show(Properties.Resources.UseMemoryStateFrom + serialNoWithCheckValue + CarriageReturn + Properties.Resources.ConfirmUseMemoryState, Properties.Resources.PossibleFirmwareRepair, MessageBoxButtons.YesNo) == DialogResult.Yes)
                                                            {
                                                                memoryStateWithFirmware = true;

                                                                // Type code 2 copies bytes 0..126 from the state;
                                                                // the other codes copy till bytes.
                                                                if (PDID == 2)//N16
                                                                {
                                                                    for (int index = 0; index < 127; index++)
                                                                    {
                                                                        rawProduct.Memory.Data[index] = payload[indexMem].Memory.Data[index];
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // till is 64 only when PID was set; otherwise it is
                                                                    // memOffsetHid + 1. Example: a type-1 model without
                                                                    // PID copies bytes 0..38.
                                                                    int till = (VID ? memOffsetHid + 1 : (PID ? 64 : memOffsetHid + 1));
                                                                    for (int index = 0; index < till; index++)
                                                                    {
                                                                        rawProduct.Memory.Data[index] = payload[indexMem].Memory.Data[index];
                                                                    }
                                                                }

                                                                // Type code 5 clears byte 71 and repeats the same
                                                                // copy. It then rebuilds the checksum from the same
                                                                // ranges as GetMemRegionCalculatedCRCForStartType3.
                                                                // Byte 71 lies inside 57..125, so the cleared value
                                                                // is included.
                                                                if (PDID == 5)
                                                                {
                                                                    rawProduct.Memory.Data[71] = 0;
                                                                    List<byte> lstBytes = new List<byte>();

                                                                    int till = (VID ? memOffsetHid + 1 : (PID ? 64 : memOffsetHid + 1));
                                                                    for (int index = 0; index < till; index++)
                                                                    {
                                                                        rawProduct.Memory.Data[index] = payload[indexMem].Memory.Data[index];
                                                                    }

                                                                    lstBytes.AddRange(GetDataRange(9, 1, rawProduct.Memory.Data));
                                                                    lstBytes.AddRange(GetDataRange(12, 28, rawProduct.Memory.Data));
                                                                    lstBytes.AddRange(GetDataRange(57, 69, rawProduct.Memory.Data));

                                                                    byte wifiType = rawProduct.Memory.Data[76];
                                                                    if (wifiType == 5)  //2xP Edge Reg / GPS
                                                                    {
                                                                        lstBytes.AddRange(GetDataRange(698, 5, rawProduct.Memory.Data));
                                                                    }
                                                                    else if (wifiType == 3 || wifiType > 5)  //2xP Held Reg / Held GPS
                                                                    {
                                                                        lstBytes.AddRange(GetDataRange(697, 6, rawProduct.Memory.Data));
                                                                    }

                                                                    byte[] calcCRC = ComputeChecksum(lstBytes.ToArray());
                                                                    rawProduct.Memory.Data[CRC_Loc] = calcCRC[0];
                                                                    rawProduct.Memory.Data[CRC_Loc + 1] = calcCRC[1];
                                                                }
                                                                else if (PDID == 1)
                                                                {
                                                                    // Recomputed after the copy, so the checksum covers
                                                                    // the bytes now taken from the state.
                                                                    calculatedCRC = GetMemRegionCalculatedCRCForStartType2(rawProduct.Memory.Data);
                                                                    rawProduct.Memory.Data[CRC_Loc] = calculatedCRC[0];
                                                                    rawProduct.Memory.Data[CRC_Loc + 1] = calculatedCRC[1];
                                                                }
                                                                else if (PDID == 2)
                                                                {
                                                                    calculatedCRC = GetMemRegionCalculatedCRCForStartType10(rawProduct.Memory.Data);
                                                                    rawProduct.Memory.Data[CRC_Loc] = calculatedCRC[0];
                                                                    rawProduct.Memory.Data[CRC_Loc + 1] = calculatedCRC[1];
                                                                }
                                                                else if (PDID == 3)
                                                                {
                                                                    calculatedCRC = GetMemRegionCalculatedCRCForStartType9(rawProduct.Memory.Data);
                                                                    rawProduct.Memory.Data[CRC_Loc] = calculatedCRC[0];
                                                                    rawProduct.Memory.Data[CRC_Loc + 1] = calculatedCRC[1];
                                                                }
                                                                else
                                                                {
                                                                    for (int index = CRC_Loc; index < CRC_Loc + 2; index++)
                                                                    {
                                                                        rawProduct.Memory.Data[index] = payload[indexMem].Memory.Data[index];
                                                                    }
                                                                }

                                                                // Written with false and without setting register
                                                                // 24; LOCKED also counts as success.
                                                                status = DraveFenIO.DraveFenDLL.LT_SetRaw(loggerHandles[indexPort], rawProduct, false);
                                                                if ((status == DraveFenIO.ERROR_CODES.ERR_NONE) || (status == DraveFenIO.ERROR_CODES.LOCKED))
                                                                {
                                                                    // The extra line is added when a hidden-region or
                                                                    // access fault was present as well.
                                                                    AppendMessageToTextBox(Properties.Resources.FirmwareRepairMemoryStateSuccess + CarriageReturn + (firmwareFixReal ? Properties.Resources.FirmwareFixSuccessBothDevices + CarriageReturn : ""));
                                                                    deviceUpdated = true;
                                                                    // Breaking here leaves indexMem on the used state
                                                                    // and memStateLoaded true, so the fallback search
                                                                    // below is skipped.
                                                                    break;
                                                                }

                                                                AppendMessageToTextBox(Properties.Resources.FailedToSetDeviceRawData + status + CarriageReturn);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Fallback, run when the last state examined did not end in a
                                    // match. States are matched on bytes 16..21 instead of the
                                    // model window, and the type code is not checked.
                                    if (!memStateLoaded)
                                    {
                                        for (indexMem = 0; indexMem < payload.Length; indexMem++)
                                        {
                                            if (!(payload[indexMem] is null))
                                            {
                                                if (payload[indexMem].Memory.Count >= numFF)
                                                {
                                                    if (payload[indexMem].Status.Data.Count > 1)
                                                    {
                                                        memStateLoaded = true;
                                                        for (int index = 16; index < 22; index++)
                                                        {
                                                            if (rawProduct.Memory.Data[index] != payload[indexMem].Memory.Data[index])
                                                            {
                                                                memStateLoaded = false;
                                                                break;
                                                            }
                                                        }

                                                        if (memStateLoaded)
                                                        {
                                                            string serialNoWithCheckValue = System.Text.Encoding.ASCII.GetString(payload[indexMem].Memory.Data.GetRange(21, 10).ToArray());
                                                            if (serialNoWithCheckValue.Length > 0)
                                                            {
                                                                if ((serialNoWithCheckValue[0] > 64) && (serialNoWithCheckValue[0] < 91))
                                                                {
                                                                    if (serialNoWithCheckValue.Length == 10)
                                                                    {
                                                                        serialNoWithCheckValue = CorrectFactoryZeroSNCheckValue(serialNoWithCheckValue);
                                                                    }
                                                                }
                                                            }

                                                            if (MessageBox.Show(Properties.Resources.UseMemoryStateFrom + serialNoWithCheckValue + CarriageReturn + Properties.Resources.ConfirmUseMemoryState, Properties.Resources.PossibleFirmwareRepair, MessageBoxButtons.YesNo) == DialogResult.Yes)
                                                            {
                                                                memoryStateWithFirmware = true;

                                                                // Here every type code, including 2, copies till
                                                                // bytes before the checksum is rebuilt.
                                                                int till = (VID ? memOffsetHid + 1 : (PID ? 64 : memOffsetHid + 1));
                                                                for (int index = 0; index < till; index++)
                                                                {
                                                                    rawProduct.Memory.Data[index] = payload[indexMem].Memory.Data[index];
                                                                }

                                                                // Same type-5 rebuild as in the first search, so the
                                                                // checksum at 126..127 covers the copied leading
                                                                // bytes and the cleared byte 71.
                                                                if (PDID == 5)
                                                                {
                                                                    rawProduct.Memory.Data[71] = 0;
                                                                    List<byte> lstBytes = new List<byte>();

                                                                    //Work out CRC correction on top of last memstate
                                                                    till = (VID ? memOffsetHid + 1 : (PID ? 64 : memOffsetHid + 1));
                                                                    for (int index = 0; index < till; index++)
                                                                    {
                                                                        rawProduct.Memory.Data[index] = payload[indexMem].Memory.Data[index];
                                                                    }

                                                                    lstBytes.AddRange(GetDataRange(9, 1, rawProduct.Memory.Data));
                                                                    lstBytes.AddRange(GetDataRange(12, 28, rawProduct.Memory.Data));
                                                                    lstBytes.AddRange(GetDataRange(57, 69, rawProduct.Memory.Data));

                                                                    byte wifiType = rawProduct.Memory.Data[76];
                                                                    if (wifiType == 5)  //2xP Edge Reg / GPS
                                                                    {
                                                                        lstBytes.AddRange(GetDataRange(698, 5, rawProduct.Memory.Data));
                                                                    }
                                                                    else if (wifiType == 3 || wifiType > 5)  //2xP Held Reg / Held GPS
                                                                    {
                                                                        lstBytes.AddRange(GetDataRange(697, 6, rawProduct.Memory.Data));
                                                                    }

                                                                    byte[] calcCRC = ComputeChecksum(lstBytes.ToArray());
                                                                    rawProduct.Memory.Data[CRC_Loc] = calcCRC[0];
                                                                    rawProduct.Memory.Data[CRC_Loc + 1] = calcCRC[1];
                                                                }
                                                                else if (PDID == 1)
                                                                {
                                                                    calculatedCRC = GetMemRegionCalculatedCRCForStartType2(rawProduct.Memory.Data);
                                                                    rawProduct.Memory.Data[CRC_Loc] = calculatedCRC[0];
                                                                    rawProduct.Memory.Data[CRC_Loc + 1] = calculatedCRC[1];
                                                                }
                                                                else if (PDID == 2)
                                                                {
                                                                    calculatedCRC = GetMemRegionCalculatedCRCForStartType10(rawProduct.Memory.Data);
                                                                    rawProduct.Memory.Data[CRC_Loc] = calculatedCRC[0];
                                                                    rawProduct.Memory.Data[CRC_Loc + 1] = calculatedCRC[1];
                                                                }
                                                                else if (PDID == 3)
                                                                {
                                                                    calculatedCRC = GetMemRegionCalculatedCRCForStartType9(rawProduct.Memory.Data);
                                                                    rawProduct.Memory.Data[CRC_Loc] = calculatedCRC[0];
                                                                    rawProduct.Memory.Data[CRC_Loc + 1] = calculatedCRC[1];
                                                                }
                                                                else
                                                                {
                                                                    for (int index = CRC_Loc; index < CRC_Loc + 2; index++)
                                                                    {
                                                                        rawProduct.Memory.Data[index] = payload[indexMem].Memory.Data[index];
                                                                    }
                                                                }

                                                                status = DraveFenIO.DraveFenDLL.LT_SetRaw(loggerHandles[indexPort], rawProduct, false);
                                                                if ((status == DraveFenIO.ERROR_CODES.ERR_NONE) || (status == DraveFenIO.ERROR_CODES.LOCKED))
                                                                {
                                                                    AppendMessageToTextBox(Properties.Resources.FirmwareRepairMemoryStateSuccess + CarriageReturn);
                                                                    deviceUpdated = true;
                                                                    break;
                                                                }

                                                                AppendMessageToTextBox(Properties.Resources.FailedToSetDeviceRawData + status + CarriageReturn);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    AppendMessageToTextBox(Properties.Resources.UnknownDeviceType + CarriageReturn);
                                }
                            }

                            // Repairs hidden-region, N24V3 region or access faults by copying a
                            // whole settings block from a memory state.
                            if (firmwareFixReal)
                            {
                                // Skipped when a state was already accepted above; indexMem still
                                // points at that state.
                                if (!memoryStateWithFirmware)
                                {
                                    AppendMessageToTextBox(Properties.Resources.DeviceFirmwareRepairSuccess + CarriageReturn);
                                    somethingToFix = true;

                                    //Find memory state with matching settings
                                    for (indexMem = 0; indexMem < payload.Length; indexMem++)
                                    {
                                        if (!(payload[indexMem] is null))
                                        {
                                            // Here a state needs only 192 bytes and no status
                                            // check. The first one matching bytes 16..21 is taken,
                                            // and the loop breaks with indexMem on it.
                                            if (payload[indexMem].Memory.Count >= 192)
                                            {
                                                memStateLoaded = true;
                                                for (int index = 16; index < 22; index++)
                                                {
                                                    if (rawProduct.Memory.Data[index] != payload[indexMem].Memory.Data[index])
                                                    {
                                                        memStateLoaded = false;
                                                        break;
                                                    }
                                                }

                                                if (memStateLoaded)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    //Request confirmation from user
                                    if (memStateLoaded)
                                    {
                                        string serialNoWithCheckValue = System.Text.Encoding.ASCII.GetString(payload[indexMem].Memory.Data.GetRange(21, 10).ToArray());
                                        if (serialNoWithCheckValue.Length > 0)
                                        {
                                            if ((serialNoWithCheckValue[0] > 64) && (serialNoWithCheckValue[0] < 91))
                                            {
                                                if (serialNoWithCheckValue.Length == 10)
                                                {
                                                    serialNoWithCheckValue = CorrectFactoryZeroSNCheckValue(serialNoWithCheckValue);
                                                }
                                            }
                                        }

                                        // Asked only once, for that first match; No leaves
                                        // memoryStateWithFirmware false and nothing is written.
                                        if (MessageBox.Show(Properties.Resources.UseMemoryStateFrom + serialNoWithCheckValue + CarriageReturn + Properties.Resources.ConfirmUseMemoryState, Properties.Resources.PossibleFirmwareRepair, MessageBoxButtons.YesNo) == DialogResult.Yes)
                                        {
                                            memoryStateWithFirmware = true;
                                        }
                                    }
                                }

                                if (memoryStateWithFirmware)
                                {
                                    // Copies the model's settings block from the state: 128..239
                                    // for N16IAW, 128..447 for N24C16IA3 and IA5, 128..191 for the
                                    // listed group. Each block starts at 0x80, so it includes the
                                    // stored hidden checksum at 128..129.
                                    if (product.DeviceModel == DraveFenIO.DEVICE_TYPE.N16IAW)
                                    {
                                        for (int index = 0x80; index < 240; index++)
                                        {
                                            rawProduct.Memory.Data[index] = payload[indexMem].Memory.Data[index];
                                        }
                                    }
                                    else if ((product.DeviceModel == DraveFenIO.DEVICE_TYPE.N24C16IA3) || (product.DeviceModel == DraveFenIO.DEVICE_TYPE.N24C16IA5))
                                    {
                                        for (int index = 0x80; index < 448; index++)
                                        {
                                            rawProduct.Memory.Data[index] = payload[indexMem].Memory.Data[index];
                                        }
                                    }
                                    else if ((product.DeviceModel == DraveFenIO.DEVICE_TYPE.N24C16IA) || (product.DeviceModel == DraveFenIO.DEVICE_TYPE.ITC18_GPSIAW) || (product.DeviceModel == DraveFenIO.DEVICE_TYPE.ITC18_GPSLAW) || (product.DeviceModel == DraveFenIO.DEVICE_TYPE.ITC18_GPSLA) || (product.DeviceModel == DraveFenIO.DEVICE_TYPE.TP8_F15ELA) || (product.DeviceModel == DraveFenIO.DEVICE_TYPE.N16CNA) || (product.DeviceModel == DraveFenIO.DEVICE_TYPE.ITC18_GPSIA) || (product.DeviceModel == DraveFenIO.DEVICE_TYPE.TP8_F15ELAW))
                                    {
                                        for (int index = 0x80; index < 192; index++)
                                        {
                                            rawProduct.Memory.Data[index] = payload[indexMem].Memory.Data[index];
                                        }
                                    }
                                    else if (product.DeviceType == DraveFenIO.DEVICE_TYPE.N24V3)
                                    {
                                        // The two N24V3 blocks, 528..895 and 3072..3439, contain
                                        // both regions checked earlier together with their
                                        // checksum pairs, so nothing is recomputed.
                                        for (int index = 528; index < 896; index++)
                                        {
                                            rawProduct.Memory.Data[index] = payload[indexMem].Memory.Data[index];
                                        }

                                        for (int index = 3072; index < 3440; index++)
                                        {
                                            rawProduct.Memory.Data[index] = payload[indexMem].Memory.Data[index];
                                        }

                                        rawProduct.Registers.Data[24] = 0x21;
                                    }
                                    else
                                    {
                                        AppendMessageToTextBox(Properties.Resources.DeviceFirmwareRepairSuccessBad + CarriageReturn);
                                        // This break is not inside an inner loop, so it leaves the
                                        // port loop itself.
                                        break;
                                    }

                                    // The first write passes false. For N24V3 a second write with
                                    // true follows when the first succeeds, and the success
                                    // message depends on the final status.
                                    status = DraveFenIO.DraveFenDLL.LT_SetRaw(loggerHandles[indexPort], rawProduct, false);
                                    if (status == DraveFenIO.ERROR_CODES.ERR_NONE)
                                    {
                                        if (product.DeviceType == DraveFenIO.DEVICE_TYPE.N24V3)
                                        {
                                            rawProduct.Registers.Data[24] = 0x21;
                                            status = DraveFenIO.DraveFenDLL.LT_SetRaw(loggerHandles[indexPort], rawProduct, true);
                                        }

                                        if (status == DraveFenIO.ERROR_CODES.ERR_NONE)
                                        {
                                            AppendMessageToTextBox(Properties.Resources.DeviceRepairMemoryStateSuccess + CarriageReturn);
                                            deviceUpdated = true;
                                        }
                                    }
                                    else
                                    {
                                        AppendMessageToTextBox(Properties.Resources.FailedToSetDeviceRawData + status + CarriageReturn);
                                    }
                                }
                            }
                        }
                    }

                    //Check v3s for failAndFix settings
                    if (FixRawChecksum(product.DeviceType, rawProduct.Memory.Data))
                    {
                        somethingToFix = true;

                        rawProduct.Registers.Data[24] = 0x21;

                        status = DraveFenIO.DraveFenDLL.LT_SetRaw(loggerHandles[indexPort], rawProduct, true);
                        if (status == DraveFenIO.ERROR_CODES.ERR_NONE)
                        {
                            AppendMessageToTextBox(Properties.Resources.MarkedAsFailedCRCFailedFIXSuccess + CarriageReturn);
                            deviceUpdated = true;
                        }
                        else
                        {
                            AppendMessageToTextBox(Properties.Resources.FailedToSetDeviceRawData + status + CarriageReturn);
                        }
                    }

                    if (product.DeviceModel == DraveFenIO.DEVICE_TYPE.N24C16IA3 || (product.DeviceModel == DraveFenIO.DEVICE_TYPE.N24C16IA5))
                    {
                        // For these models, byte 0x4C (76) of 2 or more together with a non-zero
                        // byte 0x0F (15) clears byte 15. Byte 15 lies inside the 12..39 slice of
                        // the type-3 checksum, so the checksum at 126..127 is rebuilt before the
                        // write.
                        if ((rawProduct.Memory.Data[0x4C] >= 0x02) && (rawProduct.Memory.Data[0x0F] != 0))
                        {
                            rawProduct.Memory.Data[0x0F] = 0;

                            byte[] calcCRC = GetMemRegionCalculatedCRCForStartType3(rawProduct.Memory.Data);
                            rawProduct.Memory.Data[0x7E] = calcCRC[0];
                            rawProduct.Memory.Data[0x7E + 1] = calcCRC[1];

                            status = DraveFenIO.DraveFenDLL.LT_SetRaw(loggerHandles[indexPort], rawProduct, false);
                            if (status == DraveFenIO.ERROR_CODES.ERR_NONE)
                            {
                                // The settings message appears only when no earlier write on this
                                // port has already reported success.
                                if (!deviceUpdated)
                                    AppendMessageToTextBox(Properties.Resources.DeviceSettingsRepairSuccess + CarriageReturn);
                                deviceUpdated = true;
                            }
                            else
                            {
                                AppendMessageToTextBox(Properties.Resources.FailedToSetDeviceRawData + status + CarriageReturn);
                            }
                            somethingToFix = true;
                        }
                    }

                    //2xP firmware hang fix
                    if ((product.DeviceModel == DraveFenIO.DEVICE_TYPE.N24C16IA3 || (product.DeviceModel == DraveFenIO.DEVICE_TYPE.N24C16IA5)) && (somethingToFix))
                    {
                        // After any fix on these models, a 0xFF still present in bytes 16..20
                        // triggers LT_RestoreFromBackup on this port's handle.
                        List<byte> firmwareBytes = rawProduct.Memory.Data.GetRange(16, 5);
                        if (firmwareBytes.Contains(firmwareDummyValue))
                        {
                            status = DraveFenIO.DraveFenDLL.LT_RestoreFromBackup(loggerHandles[indexPort]);
                            if (status == DraveFenIO.ERROR_CODES.ERR_NONE)
                            {
                                AppendMessageToTextBox(Properties.Resources.FailedMemoryFirmware + CarriageReturn);
                                deviceUpdated = true;
                            }
                            else
                            {
                                AppendMessageToTextBox(Properties.Resources.BackupRepairMemoryStateFailFIX + status + CarriageReturn);
                            }
                        }
                    }

                    // IO is closed before the handle itself; these calls run only when the
                    // iteration reaches its end.
                    DraveFenIO.DraveFenIO.LT_CloseIO(loggerHandles[indexPort]);
                    DraveFenIO.DraveFenIO.LT_Close(loggerHandles[indexPort]);
                }
                // Folds the totals from earlier ports into the last port's flags, so the summary
                // covers every port.
                somethingToFix |= anyToFix; deviceUpdated |= anyUpdated; hardwareFix |= anyHardwareFix;

                // Three outcomes are reported. No problem and no 2x pressure update gives the
                // all-clear. A problem with no successful write gives the warning. Any successful
                // write gives the success message.
                if (!somethingToFix && !hardwareFix)
                {
                    AppendMessageToTextBox(Properties.Resources.DeviceFoundNoIssues + CarriageReturn);
                }
                else if (somethingToFix && !deviceUpdated)
                {
                    AppendMessageToTextBox(Properties.Resources.DeviceFoundWarning + CarriageReturn);
                }
                else if (deviceUpdated)
                {
                    AppendMessageToTextBox(Properties.Resources.DeviceRepairFirmwareSuccess + CarriageReturn);
                }
            }
            catch
            {
                // Any exception in the port phase lands here and stops the remaining ports.
                // Examples are a FormatException from ConvertVersionToDouble and an index past the
                // end of a short memory buffer.
                AppendMessageToTextBox(Properties.Resources.ExclamationResult + CarriageReturn);
            }

            //Results - update display
            textBox.Invoke((MethodInvoker)delegate () { });
        }

        /// <summary>
        /// Append the two check characters to a factory serial number.
        /// </summary>
        /// <param name="result">Serial number</param>
        /// <returns>Serial number with check characters; empty if too short</returns>
        private string CorrectFactoryZeroSNCheckValue(string result)
        {
            string detectedSerialNo = result;

            // At least ten characters are needed; null or shorter input returns an empty string.
            if (result is null || result.Length < 10)
            {
                return string.Empty;
            }

            // Longer input is cut to ten characters, so the result is always those ten plus two
            // check characters.
            if (result.Length > 10)
            {
                detectedSerialNo = result.Substring(0, 10);
            }

            long totalCheckSerialNo = 0;
            int checkOffsetSerialNo = 0;

            // The first check character comes from a weighted sum of (character code - 48) with
            // weights 1..10 over the first ten characters. Digits count their own value and
            // letters count more. Example: "A000000000" gives (65 - 48) x 1 = 17.
            for (int index = 0; index < 10; index++)
            {
                checkOffsetSerialNo = result[index];
                checkOffsetSerialNo = checkOffsetSerialNo - 48;
                totalCheckSerialNo = totalCheckSerialNo + (checkOffsetSerialNo * (index + 1));
            }

            // The sum modulo 36 becomes a character: 0..9 map to '0'..'9' (48 + n) and 10..35 to
            // 'A'..'Z' (55 + n). Example: 17 gives 72, which is 'H'.
            long finalOffsetSerialNo = (totalCheckSerialNo % 36);
            if (finalOffsetSerialNo < 10)
            {
                finalOffsetSerialNo = finalOffsetSerialNo + 48;
            }
            else
            {
                finalOffsetSerialNo = finalOffsetSerialNo + 55;
            }

            char Char1SerialNo = (char)finalOffsetSerialNo;
            detectedSerialNo = detectedSerialNo + Char1SerialNo;

            totalCheckSerialNo = 0;
            // The second character uses the same rule over eleven characters: the ten plus the
            // first check character with weight 11. Example: 17 + (72 - 48) x 11 = 281, 281 % 36 =
            // 29, 29 + 55 = 84, 'T', so the result is "A000000000HT".
            for (int index = 0; index < 11; index++)
            {
                checkOffsetSerialNo = detectedSerialNo[index];
                checkOffsetSerialNo = checkOffsetSerialNo - 48;
                totalCheckSerialNo = totalCheckSerialNo + (checkOffsetSerialNo * (index + 1));
            }

            finalOffsetSerialNo = totalCheckSerialNo % 36;
            if (finalOffsetSerialNo < 10)
            {
                finalOffsetSerialNo = finalOffsetSerialNo + 48;
            }
            else
            {
                finalOffsetSerialNo = finalOffsetSerialNo + 55;
            }

            char Char2SerialNo = (char)finalOffsetSerialNo;
            detectedSerialNo = detectedSerialNo + Char2SerialNo;

            return detectedSerialNo;
        }

        /// <summary>
        /// Writes the results from the "ScanFix" thread to the on-screen text box
        /// </summary>
        /// <param name="result"></param>
        private void AppendMessageToTextBox(string result)
        {
            // Invoke blocks the worker until the UI thread has appended the text, so messages
            // appear in the order they were produced.
            textBox.Invoke((MethodInvoker)delegate ()
            {
                this.textBox.AppendText(result);
            });
        }

        /// <summary>
        /// Launch default web browser to the download site
        /// </summary>
        private void btnCheckNewVersion_Click(object sender, EventArgs e)
        {
            // Passes a web address to Process.Start, which opens it with the system's default
            // handler; nothing here compares versions.
            Process.Start(@"https://www.pribero.com/resources/downloads/utilities/dravefen-software-tools/#lt-repair-tool");
        }


        /// <summary>
        /// Release all resources
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the components container is disposed here; the base Form then releases the
            // window and its controls.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion
        #region Windows Forms Designer generated code


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBox = new System.Windows.Forms.TextBox();
            this.btnFixSelectedLoggers = new System.Windows.Forms.Button();
            this.btnCheckNewVersion = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox
            // 
            this.textBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox.Location = new System.Drawing.Point(10, 10);
            this.textBox.Multiline = true;
            this.textBox.Name = "textBox";
            this.textBox.Size = new System.Drawing.Size(364, 210);
            this.textBox.TabIndex = 0;
            // 
            // btnFixSelectedLoggers
            // 
            this.btnFixSelectedLoggers.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnFixSelectedLoggers.Location = new System.Drawing.Point(147, 228);
            this.btnFixSelectedLoggers.Name = "btnFixSelectedLoggers";
            this.btnFixSelectedLoggers.Size = new System.Drawing.Size(90, 26);
            this.btnFixSelectedLoggers.TabIndex = 1;
            this.btnFixSelectedLoggers.Text = "Find and fix";
            this.btnFixSelectedLoggers.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnFixSelectedLoggers.UseVisualStyleBackColor = true;
            this.btnFixSelectedLoggers.Click += new System.EventHandler(this.btnFixSelectedLoggers_Click);
            // 
            // btnCheckNewVersion
            // 
            this.btnCheckNewVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCheckNewVersion.Location = new System.Drawing.Point(314, 228);
            this.btnCheckNewVersion.Name = "btnCheckNewVersion";
            this.btnCheckNewVersion.Size = new System.Drawing.Size(60, 26);
            this.btnCheckNewVersion.TabIndex = 2;
            this.btnCheckNewVersion.Text = "Update?";
            this.btnCheckNewVersion.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnCheckNewVersion.UseVisualStyleBackColor = true;
            this.btnCheckNewVersion.Click += new System.EventHandler(this.btnCheckNewVersion_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 261);
            this.Controls.Add(this.btnCheckNewVersion);
            this.Controls.Add(this.btnFixSelectedLoggers);
            this.Controls.Add(this.textBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.ShowIcon = false;
            this.Text = "LT Repair Tool v1.20.4";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
