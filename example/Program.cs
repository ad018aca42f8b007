// A caller of the library: a phone on COM port 5 (played by the stand-in), then each job once.
using System;
using System.IO;
using System.Text;
using QDART.bandhelper;
using QDART.QMSL_CommandCenter;
using QDART.Stubs;

// Pointers to locals and a stack buffer are passed to the library, so the whole program runs in an
// unsafe block.
unsafe
{
    PhoneStandIn.Attach(5);
    var center = new QMSL_CommandCenter();
    // Parameters are queued in order before the APICall that uses them.
    center.AddParamUnsignedShort(5);
    center.AddParamUnsignedInt(1000);
    Console.WriteLine($"OpenComPort(5): {center.APICall("OpenComPort")}");
    Console.WriteLine($"IsPhoneConnected: {center.APICall("IsPhoneConnected")}");

    var band = new CManagedBandHelper();
    Console.WriteLine($"WCDMA band I, DL channel 10700: {band.CalculateDLFrequency(2, 10700)} MHz, UL channel {band.CalculateULChan(2, 10700)}");

    int count, result;
    center.NV_LoadNVDefinitionFile(Path.Combine(AppContext.BaseDirectory, "nv_definitions.xml"), &count, &result);
    center.NV_GetNumOfNVDefinition(&count);
    Console.WriteLine($"NV definitions loaded: {count}");
    // The value is passed as a NUL-terminated ASCII string, pinned only for this call.
    fixed (byte* value = Encoding.ASCII.GetBytes("513\0"))
        center.NV_SetNVValueStringByNVID(10, (sbyte*)value, 0, 0, &result);
    // The phone handle must be set before NV items are written to or loaded from the phone.
    center.SetPhoneHandleForNVItemHandling();
    Console.WriteLine($"NV_WriteNVsToMobile: {center.NV_WriteNVsToMobile(&result)}, phone holds item 10 as {BitConverter.ToString(PhoneStandIn.NvItems(5)[10])}");
    // The local values are cleared, so the value read back can only come from the phone.
    center.NV_ClearNVValues();
    Console.WriteLine($"NV_LoadNVsFromMobile: {center.NV_LoadNVsFromMobile(&count, &result)}, items {count}");
    sbyte* text = stackalloc sbyte[64];
    // The buffer size is passed in; the library can overwrite it.
    int size = 64;
    center.NV_GetNVValueStringByNVID(10, text, &size, 1, 1, &result);
    Console.WriteLine($"NV item 10 read back: {new string(text)}");

    CFTMLogDispatcher.GetFTMLogDispatcher().AddOnFTMLogReceived((sender, e) =>
        Console.WriteLine($"FTM log received: {e.packetSize} bytes, log code 0x{*(ushort*)(e.data + 6):X4}"));
    Console.WriteLine($"EnableLogCode(0x1234): {center.EnableLogCode(0x1234, 0)}");
    // A packet reaches the handler only if its code passed the filter, so the code is enabled
    // before the packet is sent.
    PhoneStandIn.SendLogPacket(5, 0x1234, new byte[] { 1, 2, 3, 4 });

    CAsyncDispatcher.GetAsyncDispatcher().AddOnQMSLDebugLogReceived((sender, e) => Console.WriteLine($"debug log: {e.logString}"));
    string logFile = Path.Combine(Path.GetTempPath(), "qmsl_example.log");
    center.EnableTextLogging(logFile);
    center.APICall("IsPhoneConnected");
    center.EnableLogCode(0x1235, 0);
    Console.WriteLine($"text log lines: {center.GetNumAsyncTextLogs()}, in {logFile}");
    center.DisableTextLogging();
    Console.WriteLine($"DisconnectAllServers: {center.APICall("DisconnectAllServers")}");
}
