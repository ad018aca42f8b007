// Stand-in for the phone library that the module links to (its QLIB_* functions) and for the
// phones on COM ports behind it. No protocol: each attached phone keeps its state in memory.
// Tests and the example play the phone through the public class PhoneStandIn.
using System;
using System.Collections.Generic;
using System.Text;
using QDART.QMSL_CommandCenter;

namespace QDART.Stubs
{
    /// <summary>The phone side: attach phones to COM ports, send log packets, see NV and EFS.</summary>
    public static unsafe class PhoneStandIn
    {
        internal sealed class Phone
        {
            public ushort ComPort;
            public bool Connected;
            public uint DebugLogMask;
            public readonly Dictionary<byte, HashSet<ushort>> LogCodes = new Dictionary<byte, HashSet<ushort>>();
            public readonly Dictionary<int, byte[]> NvItems = new Dictionary<int, byte[]>();
            public readonly Dictionary<string, byte[]> EfsFiles = new Dictionary<string, byte[]>();
        }

        internal static readonly List<Phone> Phones = new List<Phone>();
        internal static readonly List<AsyncMsgCB> DebugLogCallbacks = new List<AsyncMsgCB>();
        internal static readonly List<AsyncMsgCB> LogPacketCallbacks = new List<AsyncMsgCB>();

        /// <summary>Attaches a phone to a COM port, or returns the one already there.</summary>
        public static void Attach(ushort comPort)
        {
            lock (Phones)
                if (Find(comPort) == null)
                    Phones.Add(new Phone { ComPort = comPort });
        }

        internal static Phone Find(ushort comPort) => Phones.Find(p => p.ComPort == comPort);

        /// <summary>The phone of a handle, when that phone is connected.</summary>
        internal static Phone Connected(void* handle)
        {
            lock (Phones)
            {
                int index = (int)handle - 1;
                return index >= 0 && index < Phones.Count && Phones[index].Connected ? Phones[index] : null;
            }
        }

        internal static void* Handle(Phone phone) => (void*)(Phones.IndexOf(phone) + 1);

        /// <summary>The NV items (id to bytes) of the phone on a port, to preset or look at.</summary>
        public static IDictionary<int, byte[]> NvItems(ushort comPort) => Find(comPort).NvItems;

        /// <summary>The EFS files (path to bytes) of the phone on a port, to preset or look at.</summary>
        public static IDictionary<string, byte[]> EfsFiles(ushort comPort) => Find(comPort).EfsFiles;

        /// <summary>
        /// Has the connected phone on a port send a diagnostic log packet to the log-packet
        /// callbacks: byte 0 = 16, lengths at 2 and 4, the log code at 6, time at 8, payload from 16.
        /// </summary>
        public static void SendLogPacket(ushort comPort, ushort logCode, byte[] payload)
        {
            Phone phone = Find(comPort);
            if (phone == null || !phone.Connected)
                return;
            byte[] packet = new byte[16 + payload.Length];
            packet[0] = 16;
            BitConverter.TryWriteBytes(new Span<byte>(packet, 2, 2), (ushort)(12 + payload.Length));
            BitConverter.TryWriteBytes(new Span<byte>(packet, 4, 2), (ushort)(12 + payload.Length));
            BitConverter.TryWriteBytes(new Span<byte>(packet, 6, 2), logCode);
            payload.CopyTo(packet, 16);
            Send(LogPacketCallbacks, phone, packet);
        }

        internal static void Send(List<AsyncMsgCB> callbacks, Phone phone, byte[] data)
        {
            AsyncMsgCB[] targets;
            lock (callbacks)
                targets = callbacks.ToArray();
            fixed (byte* p = data)
                foreach (AsyncMsgCB callback in targets)
                    callback((ushort)data.Length, p, (IntPtr)Handle(phone));
        }

        /// <summary>Sends one line "QLIB_Name(args) = result" to the debug log while the mask is on.</summary>
        internal static byte Trace(Phone phone, string call, byte result)
        {
            if (phone != null && phone.DebugLogMask != 0)
                Send(DebugLogCallbacks, phone, Encoding.ASCII.GetBytes(call + " = " + result));
            return result;
        }
    }
}

internal unsafe partial class Module
{
    private static QDART.Stubs.PhoneStandIn.Phone lastConnected;

    /// <summary>Connects the phone on a COM port; null when no phone is attached there.</summary>
    public static void* ConnectPhone(ushort comPort, uint waitMs)
    {
        lock (QDART.Stubs.PhoneStandIn.Phones)
        {
            QDART.Stubs.PhoneStandIn.Phone phone = QDART.Stubs.PhoneStandIn.Find(comPort);
            if (phone == null)
                return null;
            phone.Connected = true;
            lastConnected = phone;
            return QDART.Stubs.PhoneStandIn.Handle(phone);
        }
    }

    /// <summary>Disconnects the phone that ConnectPhone connected last.</summary>
    public static void DisconnectPhone()
    {
        if (lastConnected != null)
            lastConnected.Connected = false;
    }

    public static void QLIB_DisconnectAllServers()
    {
        lock (QDART.Stubs.PhoneStandIn.Phones)
            foreach (QDART.Stubs.PhoneStandIn.Phone phone in QDART.Stubs.PhoneStandIn.Phones)
                phone.Connected = false;
    }

    public static byte QLIB_IsPhoneConnected(void* h)
    {
        var phone = QDART.Stubs.PhoneStandIn.Connected(h);
        return QDART.Stubs.PhoneStandIn.Trace(phone, "QLIB_IsPhoneConnected()", (byte)(phone != null ? 1 : 0));
    }

    public static byte QLIB_EnableLogCode(void* h, ushort logCode, byte equipId)
    {
        var phone = QDART.Stubs.PhoneStandIn.Connected(h);
        if (phone != null)
        {
            if (!phone.LogCodes.TryGetValue(equipId, out var codes))
                phone.LogCodes[equipId] = codes = new HashSet<ushort>();
            codes.Add(logCode);
        }
        return QDART.Stubs.PhoneStandIn.Trace(phone, $"QLIB_EnableLogCode(0x{logCode:X4}, {equipId})", (byte)(phone != null ? 1 : 0));
    }

    public static byte QLIB_ClearAllLogCodes(void* h, byte equipId)
    {
        var phone = QDART.Stubs.PhoneStandIn.Connected(h);
        phone?.LogCodes.Remove(equipId);
        return QDART.Stubs.PhoneStandIn.Trace(phone, $"QLIB_ClearAllLogCodes({equipId})", (byte)(phone != null ? 1 : 0));
    }

    /// <summary>Sets the phone's debug-log flag mask; 0 turns its debug log off.</summary>
    public static byte QLIB_SetDebugLogMask(void* h, uint mask)
    {
        var phone = QDART.Stubs.PhoneStandIn.Connected(h);
        if (phone != null)
            phone.DebugLogMask = mask;
        return QDART.Stubs.PhoneStandIn.Trace(phone, $"QLIB_SetDebugLogMask(0x{mask:X})", (byte)(phone != null ? 1 : 0));
    }

    public static void QLIB_AddDebugLogCallback(AsyncMsgCB callback)
    {
        lock (QDART.Stubs.PhoneStandIn.DebugLogCallbacks)
            QDART.Stubs.PhoneStandIn.DebugLogCallbacks.Add(callback);
    }

    public static void QLIB_RemoveDebugLogCallback(AsyncMsgCB callback)
    {
        lock (QDART.Stubs.PhoneStandIn.DebugLogCallbacks)
            QDART.Stubs.PhoneStandIn.DebugLogCallbacks.Remove(callback);
    }

    public static void QLIB_AddLogPacketCallback(AsyncMsgCB callback)
    {
        lock (QDART.Stubs.PhoneStandIn.LogPacketCallbacks)
            QDART.Stubs.PhoneStandIn.LogPacketCallbacks.Add(callback);
    }

    /// <summary>Reads an NV item: *size is in the buffer's capacity, out the item's length.</summary>
    public static byte QLIB_ReadNVItem(void* h, int nvId, byte* buffer, int* size)
    {
        var phone = QDART.Stubs.PhoneStandIn.Connected(h);
        byte ok = 0;
        if (phone != null && phone.NvItems.TryGetValue(nvId, out byte[] data) && data.Length <= *size)
        {
            data.CopyTo(new Span<byte>(buffer, data.Length));
            *size = data.Length;
            ok = 1;
        }
        return QDART.Stubs.PhoneStandIn.Trace(phone, $"QLIB_ReadNVItem({nvId})", ok);
    }

    public static byte QLIB_WriteNVItem(void* h, int nvId, byte* buffer, int size)
    {
        var phone = QDART.Stubs.PhoneStandIn.Connected(h);
        if (phone != null)
            phone.NvItems[nvId] = new ReadOnlySpan<byte>(buffer, size).ToArray();
        return QDART.Stubs.PhoneStandIn.Trace(phone, $"QLIB_WriteNVItem({nvId}, {size})", (byte)(phone != null ? 1 : 0));
    }

    /// <summary>Reads an EFS file: *size is in the buffer's capacity, out the file's length.</summary>
    public static byte QLIB_ReadEFSFile(void* h, sbyte* path, byte* buffer, int* size)
    {
        var phone = QDART.Stubs.PhoneStandIn.Connected(h);
        string name = new string(path);
        byte ok = 0;
        if (phone != null && phone.EfsFiles.TryGetValue(name, out byte[] data) && data.Length <= *size)
        {
            data.CopyTo(new Span<byte>(buffer, data.Length));
            *size = data.Length;
            ok = 1;
        }
        return QDART.Stubs.PhoneStandIn.Trace(phone, $"QLIB_ReadEFSFile({name})", ok);
    }

    public static byte QLIB_WriteEFSFile(void* h, sbyte* path, byte* buffer, int size)
    {
        var phone = QDART.Stubs.PhoneStandIn.Connected(h);
        string name = new string(path);
        if (phone != null)
            phone.EfsFiles[name] = new ReadOnlySpan<byte>(buffer, size).ToArray();
        return QDART.Stubs.PhoneStandIn.Trace(phone, $"QLIB_WriteEFSFile({name}, {size})", (byte)(phone != null ? 1 : 0));
    }
}
