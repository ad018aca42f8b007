using System;
using System.Collections.Generic;
using System.IO;
using QDART.QMSL_CommandCenter;
using QDART.Stubs;
using Xunit;
using static Module;

public unsafe class LogTests
{
    private const ushort Port = 7;

    /// <summary>
    /// Attaching comes first because OpenComPort fails on a port with no phone.
    /// </summary>
    private static QMSL_CommandCenter Connect()
    {
        PhoneStandIn.Attach(Port);
        QMSL_CommandCenter center = new QMSL_CommandCenter();
        center.AddParamUnsignedShort(Port);
        center.AddParamUnsignedInt(100);
        Assert.Equal(1, center.APICall("OpenComPort"));
        return center;
    }

    [Fact]
    public void LogCodes_OnlyEnabledCodesReachTheFtmLogHandler()
    {
        QMSL_CommandCenter center = Connect();
        List<byte[]> received = new List<byte[]>();
        CFTMLogDispatcher.FTMLogReceivedEventHandler handler =
            (sender, e) => received.Add(new ReadOnlySpan<byte>(e.data, e.packetSize).ToArray());
        CFTMLogDispatcher dispatcher = CFTMLogDispatcher.GetFTMLogDispatcher();
        dispatcher.AddOnFTMLogReceived(handler);
        try
        {
            Assert.Equal(1, center.EnableLogCode(0x1234, 0));
            PhoneStandIn.SendLogPacket(Port, 0x1234, new byte[] { 7, 8, 9 });
            PhoneStandIn.SendLogPacket(Port, 0x1235, new byte[] { 1 });
            // Only the 0x1234 packet arrives; it is 19 bytes, the 16-byte header plus 3 payload
            // bytes, with the code little-endian at offset 6.
            byte[] packet = Assert.Single(received);
            Assert.Equal(19, packet.Length);
            Assert.Equal(16, packet[0]);
            Assert.Equal(0x1234, BitConverter.ToUInt16(packet, 6));
            Assert.Equal(new byte[] { 7, 8, 9 }, packet[16..]);

            Assert.Equal(1, center.ClearAllLogCodes(0));
            PhoneStandIn.SendLogPacket(Port, 0x1234, new byte[] { 7 });
            PhoneStandIn.SendLogPacket(Port, 0x1235, new byte[] { 1 });
            // With equipment 0's codes cleared neither packet passes, so the list keeps its single
            // entry.
            Assert.Single(received);
        }
        finally
        {
            dispatcher.RemoveOnFTMLogReceived(handler);
            center.APICall("DisconnectAllServers");
        }
    }

    [Fact]
    public void TextLogging_EachPhoneCallAddsOneLineUntilDisabled()
    {
        QMSL_CommandCenter center = Connect();
        string file = Path.GetTempFileName();
        List<string> lines = new List<string>();
        CAsyncDispatcher.QMSLDebugLogReceivedEventHandler handler = (sender, e) => lines.Add(e.logString);
        CAsyncDispatcher dispatcher = CAsyncDispatcher.GetAsyncDispatcher();
        try
        {
            Assert.Equal(1, center.EnableTextLogging(file));
            dispatcher.AddOnQMSLDebugLogReceived(handler);
            // Enabling text logging adds no line by itself.
            Assert.Equal(0u, center.GetNumAsyncTextLogs());
            center.APICall("IsPhoneConnected");
            Assert.Equal(1, center.EnableLogCode(0x1234, 0));
            string[] expected = { "QLIB_IsPhoneConnected() = 1", "QLIB_EnableLogCode(0x1234, 0) = 1" };
            Assert.Equal(2u, center.GetNumAsyncTextLogs());
            Assert.Equal(expected, File.ReadAllLines(file));
            Assert.Equal(expected, lines);

            Assert.Equal(1, center.DisableTextLogging());
            // Disabling resets the count to 0, and later calls add nothing to the count, the file
            // or the handler's list.
            Assert.Equal(0u, center.GetNumAsyncTextLogs());
            center.APICall("IsPhoneConnected");
            center.ClearAllLogCodes(0);
            Assert.Equal(0u, center.GetNumAsyncTextLogs());
            Assert.Equal(expected, File.ReadAllLines(file));
            Assert.Equal(expected, lines);
        }
        finally
        {
            dispatcher.RemoveOnQMSLDebugLogReceived(handler);
            center.APICall("DisconnectAllServers");
            File.Delete(file);
        }
    }

    [Fact]
    public void LogCodes_FailWithoutAConnectedPhone()
    {
        QMSL_CommandCenter center = new QMSL_CommandCenter();
        center.APICall("DisconnectAllServers");
        Assert.Equal(0, center.EnableLogCode(0x1234, 0));
        Assert.Equal(0, center.ClearAllLogCodes(0));
    }

    [Fact]
    public void IsLogPacketAccepted_NeedsALogPacketWithAnEnabledCode()
    {
        CQMSL_Async_LogFilter* filter = (CQMSL_Async_LogFilter*)@new((uint)sizeof(CQMSL_Async_LogFilter));
        // The filter's code vector starts at offset 4; inside it the begin pointer is at offset 4
        // and the end pointer at offset 8, so storing the fill's returned pointer as the end
        // leaves one code in the vector.
        UintVector* codes = (UintVector*)((byte*)filter + 4);
        AllocateUintVector(codes, 2);
        uint code = 0x1234;
        *(int*)((byte*)codes + 8) = (int)UninitializedFillUints(codes, (uint*)*(int*)((byte*)codes + 4), 1, &code);
        // Byte 0 must be 16 and bytes 6 and 7 hold the code little-endian, 0x34 0x12 giving
        // 0x1234; changing either one gets the packet rejected.
        byte* packet = stackalloc byte[8] { 16, 0, 0, 0, 0, 0, 0x34, 0x12 };
        Assert.True(IsLogPacketAccepted(filter, 8, packet));
        packet[6] = 0x35;
        Assert.False(IsLogPacketAccepted(filter, 8, packet));
        packet[6] = 0x34;
        packet[0] = 17;
        Assert.False(IsLogPacketAccepted(filter, 8, packet));
        DestroyUintVector(codes);
        delete(filter);
    }

    [Fact]
    public void Hex_ReplacesTheDecimalBaseWithHexadecimal()
    {
        // The flags word sits at offset 12 of the stream; 512 is replaced by 2048 while bit 1
        // stays set.
        byte* stream = stackalloc byte[24];
        *(int*)(stream + 12) = 512 | 1;
        Hex((std.ios_base*)stream);
        Assert.Equal(2048 | 1, *(int*)(stream + 12));
    }
}
