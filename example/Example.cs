#:project ../src/Usb.Events.csproj
#:property PublishAot=false
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using Usb.Events;

// Runs the library's two jobs:
//   plist FILE                             parses the file's text and prints the result as JSON
//   serial CPUID UUID PSN SERIALNUMBER     marshals the four strings as the native side would
if (args[0] == "plist")
{
    Console.WriteLine(JsonSerializer.Serialize(PlistParser.Parse(File.ReadAllText(args[1]))));
}
else if (args[0] == "serial")
{
    var bytes = new byte[Marshal.SizeOf<CpuIdData>()];
    for (int i = 0; i < 4; i++)
    {
        Encoding.UTF8.GetBytes(args[i + 1], 0, args[i + 1].Length, bytes, i * 512);
    }
    IntPtr block = Marshal.AllocHGlobal(bytes.Length);
    Marshal.Copy(bytes, 0, block, bytes.Length);
    var serial = new SystemSerialNumber(Marshal.PtrToStructure<CpuIdData>(block));
    Marshal.FreeHGlobal(block);
    Console.WriteLine(serial);
    Console.WriteLine($"IsAvailable: {serial.IsAvailable}");
}
