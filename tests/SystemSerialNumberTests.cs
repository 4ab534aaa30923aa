/*
 * Tests for SystemSerialNumber, built from a CpuIdData laid out as native code would fill it. One
 * test marshals a raw block and checks the four strings and ToString; a theory checks the cases
 * where IsAvailable is false.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace Usb.Events.Tests
{
    public class SystemSerialNumberTests
    {
        [Fact]
        public void ReadsTheFourFieldsFromAMarshalledBlock()
        {
            // Four 512-byte fields start at offsets 0, 512, 1024 and 1536; the unused bytes stay
            // zero, which ends each string.
            var bytes = new byte[2048];
            var values = new[] { "BFEBFBFF000906EA", "4C4C4544-0037", "PSN-1", "BFEBFBFF000906EA-SN" };
            for (int i = 0; i < values.Length; i++)
            {
                Encoding.ASCII.GetBytes(values[i], 0, values[i].Length, bytes, i * 512);
            }
            IntPtr block = Marshal.AllocHGlobal(bytes.Length);
            try
            {
                Marshal.Copy(bytes, 0, block, bytes.Length);
                // Checks that the struct's marshalled size matches the 2048-byte block.
                Assert.Equal(bytes.Length, Marshal.SizeOf<CpuIdData>());
                var serial = new SystemSerialNumber(Marshal.PtrToStructure<CpuIdData>(block));

                Assert.Equal(values, new[] { serial.CPUId, serial.UUID, serial.PSN, serial.SerialNumber });
                Assert.Equal("BFEBFBFF000906EA-SN", serial.ToString());
                // Here the serial number contains the CPUId and the PSN is an ordinary value, so
                // IsAvailable is true.
                Assert.True(serial.IsAvailable);
            }
            finally
            {
                Marshal.FreeHGlobal(block);
            }
        }

        /// <summary>
        /// Each row breaks one condition: an empty serial number, a serial number without the
        /// CPUId, an empty PSN, or one of two placeholder PSN strings.
        /// </summary>
        [Theory]
        [InlineData("CPU", "", "PSN")]
        [InlineData("CPU", "OTHER-SN", "PSN")]
        [InlineData("CPU", "CPU-SN", "")]
        [InlineData("CPU", "CPU-SN", "Default string")]
        [InlineData("CPU", "CPU-SN", "To be filled/by O.E.M.")]
        public void IsNotAvailableWhenAnyClauseFails(string cpuId, string serialNumber, string psn)
        {
            // Builds the struct directly, with no marshalling; UUID stays fixed because no row
            // varies it.
            var data = new CpuIdData { CPUId = cpuId, UUID = "UUID", PSN = psn, SerialNumber = serialNumber };

            Assert.False(new SystemSerialNumber(data).IsAvailable);
        }
    }
}
