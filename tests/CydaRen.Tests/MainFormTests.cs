/*
 * Drives MainForm end to end against emulated loggers. Each test writes logger files in the
 * Key=Value hex form into its own temporary folder and points DRAVEFEN_PORTS at it. It then
 * presses "Find and fix" and checks both the rewritten files and the window's text. Every window
 * runs through OnWindow on one shared STA thread, which is fed from a static queue. The test
 * thread blocks until each queued action has finished.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CydaRen.Tests
{
    /// <summary>
    /// The window and its "Find and fix" job, on loggers emulated by files in a DRAVEFEN_PORTS folder.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// A random name under the temp folder; xUnit builds a new instance per test, so each test
        /// gets its own folder, and Dispose deletes it with every file in it.
        /// </summary>
        private readonly string ports = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public MainFormTests()
        {
            Directory.CreateDirectory(ports);
        }

        public void Dispose()
        {
            Directory.Delete(ports, true);
        }

        [Fact]
        public void WindowOpensWithItsTitleAndButtons()
        {
            OnWindow(form =>
            {
                Assert.Equal("LT Repair Tool v1.20.4", form.Text);
                Assert.Equal("Find and fix", form.Controls["btnFixSelectedLoggers"].Text);
                Assert.Equal("Update?", form.Controls["btnCheckNewVersion"].Text);
                // Asking for 10 bytes at offset 250 of a 256-byte buffer, which runs past its end,
                // must yield a single zero byte.
                Assert.Equal(new byte[1], form.GetDataRange(250, 10, new List<byte>(new byte[256])));
            });
        }

        [Fact]
        public void FailedN24V3IsRepairedInItsFile()
        {
            byte[] memory = new byte[3440];
            memory[894] = memory[895] = memory[3438] = memory[3439] = 0xFF; // region checks of zeros pass
            memory[194] = 0x01;                                             // marked as failed
            // A name starting with COM is listed as an RS232 port. WriteLogger also gives it two
            // status bytes and 32 zero register bytes.
            WriteLogger("COM1.hx", "N24V3", "7.2", memory);

            string text = FindAndFix();

            // These are the same bytes at 194 and 526 that FixRawChecksum writes into a 1280-byte
            // list, here in a 3440-byte file image.
            byte[] repaired = ReadBytes("COM1.hx", "Memory");
            Assert.Equal(new byte[] { 0x00, 0x3F }, repaired.Skip(194).Take(2));
            Assert.Equal(new byte[] { 0xF3, 0xCC }, repaired.Skip(526).Take(2));
            // Byte 24 of the registers changes only if the Registers line was rewritten as well as
            // Memory.
            Assert.Equal(0x21, ReadBytes("COM1.hx", "Registers")[24]);
            Assert.Contains(Properties.Resources.MarkedAsFailedCRCFailedFIXSuccess, text);
            Assert.Contains(Properties.Resources.DeviceRepairFirmwareSuccess, text);
        }

        [Fact]
        public void N24C16IA3SettingsAreRepaired()
        {
            byte[] memory = new byte[704];
            memory[0x4C] = 2;
            memory[0x0F] = 5;
            WriteLogger("COM1.hx", "N24C16IA3", "3.0", memory);

            string text = FindAndFix();

            byte[] repaired = ReadBytes("COM1.hx", "Memory");
            // Byte 0x0F, set to 5 above, is cleared. Bytes 126-127 get 99 64, while byte 0x4C was
            // set to 2 only as input.
            Assert.Equal(0, repaired[0x0F]);
            Assert.Equal(new byte[] { 0x99, 0x64 }, repaired.Skip(126).Take(2));
            Assert.Contains(Properties.Resources.DeviceSettingsRepairSuccess, text);
        }

        [Fact]
        public void N23V3DualPadFollowsTheFirmwareVersion()
        {
            byte[] memory = new byte[3072];
            memory[2600] = 7;
            // Both loggers get identical memory but differ in port type, model and version. The
            // COM1 version carries the CAN marker from RawMemory.
            WriteLogger("COM1.hx", "N23V3", "8.1" + RawMemory.FlagCanIO, memory);
            WriteLogger("USB1.hx", "N23V3_2XP", "7.9", memory);

            string text = FindAndFix();

            byte[] dualPadOn = ReadBytes("COM1.hx", "Memory"), dualPadOff = ReadBytes("USB1.hx", "Memory");
            // The RS232 logger gets 2 at 2561 and keeps 7 at 2600. The HID one gets zeros there
            // and FF FF at 2548.
            Assert.Equal(2, dualPadOn[2561]);
            Assert.Equal(7, dualPadOn[2600]);
            Assert.Equal(0, dualPadOff[2561]);
            Assert.Equal(0, dualPadOff[2600]);
            Assert.Equal(new byte[] { 0xFF, 0xFF }, dualPadOff.Skip(2548).Take(2));
            Assert.Equal(0x21, ReadBytes("USB1.hx", "Registers")[24]);
            // The count of 2 shows that both the RS232 and the USB HID files were found.
            Assert.Contains(Properties.Resources.Found + 2 + Properties.Resources.PotentialDevices, text);
            // Splitting on the message and subtracting one counts its occurrences: exactly one per
            // logger.
            Assert.Equal(2, text.Split(new[] { Properties.Resources.FirmwareRepairMemoryStateSuccess }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void LockedLoggerIsReportedAndTheNextLoggerIsCheckedOnItsOwn()
        {
            byte[] memory = new byte[704];
            memory[0x4C] = 2;
            memory[0x0F] = 5;
            // The extra line makes the emulated logger report LOCKED. COM2 is set up as in
            // N24C16IA3SettingsAreRepaired, so its repair must still happen after the locked
            // report.
            WriteLogger("COM1.hx", "N16CNA", "5.0", new byte[256], "Error=LOCKED");
            WriteLogger("COM2.hx", "N24C16IA3", "3.0", memory);

            string text = FindAndFix();

            Assert.Contains(Properties.Resources.LockedDeviceFound, text);
            Assert.Contains(Properties.Resources.DeviceSettingsRepairSuccess, text);
        }

        [Fact]
        public void HungN24C16IA3IsRestoredFromItsBackup()
        {
            byte[] memory = new byte[704], backup = new byte[704];
            // Byte 16 is 0xFF in both loggers and 0x12 in the backup, so a restored file is told
            // apart by its Memory alone.
            memory[16] = 0xFF;
            backup[16] = 0x12;
            // A backup belongs to the .hx file of the same name, so COM2 has none and its restore
            // fails with ERR_NO_DATA, which the text shows as the error code's name.
            WriteLogger("COM1.bak", "N24C16IA3", "3.0", backup);
            WriteLogger("COM1.hx", "N24C16IA3", "3.0", memory);
            WriteLogger("COM2.hx", "N24C16IA3", "3.0", memory);

            string text = FindAndFix();

            Assert.Equal(backup, ReadBytes("COM1.hx", "Memory"));
            Assert.Contains(Properties.Resources.FailedMemoryFirmware, text);
            Assert.Contains(Properties.Resources.BackupRepairMemoryStateFailFIX + "ERR_NO_DATA", text);
        }

        [Fact]
        public void NoLoggersAndUnreadableLoggersAreReported()
        {
            // An empty folder gives no ports at all.
            Assert.Contains(Properties.Resources.NoSerialPorts, FindAndFix());

            // "0G" is not hex, so parsing the file fails and every read of it gives
            // CORRUPTED_DATA. The message is followed by that code's name.
            File.WriteAllText(Path.Combine(ports, "COM1.hx"), "Model=N24V3\nMemory=0G\n");
            Assert.Contains(Properties.Resources.FailedToSetDeviceRawData + "CORRUPTED_DATA", FindAndFix());
        }

        private void WriteLogger(string file, string model, string version, byte[] memory, string extra = "")
        {
            // The extra line is empty by default and is skipped on reading, since it has no '='.
            // Status 0001 is the two bytes 00 01, and the 64 zeros are 32 register bytes.
            File.WriteAllLines(Path.Combine(ports, file), new[] { "Model=" + model, "Version=" + version, "Status=0001", "Registers=" + new string('0', 64), "Memory=" + BitConverter.ToString(memory).Replace("-", ""), extra });
        }

        private byte[] ReadBytes(string file, string key)
        {
            // Single throws if the key is absent or repeated. Rewriting a key removes its old line
            // and appends a new one, so one line per key is kept.
            string hex = File.ReadAllLines(Path.Combine(ports, file)).Single(line => line.StartsWith(key + "=")).Substring(key.Length + 1);
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        /// <summary>
        /// Presses "Find and fix" and waits until the button is enabled again.
        /// </summary>
        private string FindAndFix()
        {
            // This is set on every call, before the window opens, so the port scan sees this
            // test's folder.
            Environment.SetEnvironmentVariable("DRAVEFEN_PORTS", ports);
            string text = null;
            OnWindow(form =>
            {
                Button button = (Button)form.Controls["btnFixSelectedLoggers"];
                button.PerformClick();
                // DoEvents pumps the window's messages so the job's updates can run. The loop ends
                // once the button reads enabled, or after a minute, and the text is read either
                // way.
                for (DateTime end = DateTime.Now.AddMinutes(1); !button.Enabled && DateTime.Now < end; Thread.Sleep(10))
                    Application.DoEvents();
                text = form.Controls["textBox"].Text;
            });
            return text;
        }

        /// <summary>
        /// Runs the action on a shown window, on one UI thread for all the tests: Mono's
        /// WindowsFormsSynchronizationContext stays with the first thread that made a window.
        /// </summary>
        private static void OnWindow(Action<MainForm> action)
        {
            // Captured on the UI thread and rethrown here, wrapped, so that assertion failures
            // inside the action fail the test.
            Exception error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                UiThread.Add(() =>
                {
                    try
                    {
                        // Each call builds, shows and disposes a new window, so no state carries
                        // over between calls.
                        using (MainForm form = new MainForm())
                        {
                            form.Show();
                            action(form);
                        }
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                // Blocks the test thread until the queued action has set the event, even when it
                // threw.
                done.WaitOne();
            }
            if (error != null)
                throw new Exception("On the window: " + error.Message, error);
        }

        /// <summary>
        /// Made once when the class is first used and shared by every test. Actions run one at a
        /// time, in the order they were added.
        /// </summary>
        private static readonly BlockingCollection<Action> UiThread = StartUiThread();

        private static BlockingCollection<Action> StartUiThread()
        {
            BlockingCollection<Action> queue = new BlockingCollection<Action>();
            Thread thread = new Thread(() =>
            {
                foreach (Action action in queue.GetConsumingEnumerable())
                    action();
            });
            // Being a background thread, it never keeps the process alive, and the consuming loop
            // has no end. STA is the apartment Windows Forms needs.
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return queue;
        }
    }
}
