/*
 * Keeps one command dispatcher per process that maps API names to functions and runs them on
 * parameters queued beforehand. Callers queue typed values in the list at +8.
 * QMSL_CmdDispatcher_APICall then finds the name in the API table, hands the queue over to the
 * argument list at +262188, and calls the function, which reads its arguments in queued order. The
 * first QMSL_GetCmdDispacher call builds the instance, its handle manager and a table of three
 * APIs under a lock.
 */
using System;
using static Module;

/// <summary>
/// The command dispatcher: one per process. Its API table at +528488 is an array of
/// ApiFuncPtrStruct (+0 the name, +32 the function) with the count at +528492.
/// </summary>
internal unsafe partial struct CCommandDispacher
{
    /// <summary>
    /// Set once, inside the lock, after the API table is complete.
    /// </summary>
    private static CCommandDispacher* instance;

    /// <summary>
    /// The handle manager pointer at +528484; OpenComPort and the NV phone handle binding go
    /// through it.
    /// </summary>
    internal static CCmdCtr_HandleManager* HandleManager(CCommandDispacher* self) => (CCmdCtr_HandleManager*)*(int*)((byte*)self + 528484);

    /// <summary>Creates the dispatcher, its handle manager and its API table on the first call.</summary>
    public static CCommandDispacher* QMSL_GetCmdDispacher()
    {
        // Locking on the type makes concurrent first calls build only one instance.
        lock (typeof(CCommandDispacher))
        {
            if (instance == null)
            {
                CCommandDispacher* self = (CCommandDispacher*)@new((uint)sizeof(CCommandDispacher));
                *(int*)((byte*)self + 528484) = (int)ResetHandleManager((CCmdCtr_HandleManager*)@new((uint)sizeof(CCmdCtr_HandleManager)));
                *(int*)((byte*)self + 528488) = (int)@new(3u * (uint)sizeof(ApiFuncPtrStruct));
                // The table allocated above is sized for three entries, matching these three
                // calls. Adding an API means raising that size too.
                AddApi(self, "OpenComPort", &OpenComPort);
                AddApi(self, "IsPhoneConnected", &IsPhoneConnected);
                AddApi(self, "DisconnectAllServers", &DisconnectAllServers);
                // Publishing instance only after the table is filled means no later call sees a
                // partly built dispatcher.
                instance = self;
            }
            return instance;
        }
    }

    private static void AddApi(CCommandDispacher* self, string name, delegate*<CCommandDispacher*, byte> function)
    {
        int count = *(int*)((byte*)self + 528492);
        // Entry address = table base + count × entry size. The name std::string sits at +0 of the
        // entry and the function pointer at +32.
        byte* entry = (byte*)*(int*)((byte*)self + 528488) + count * sizeof(ApiFuncPtrStruct);
        SetText((std.@string*)entry, name);
        *(delegate*<CCommandDispacher*, byte>*)(entry + 32) = function;
        *(int*)((byte*)self + 528492) = count + 1;
    }

    private static ApiFuncPtrStruct* FindApi(CCommandDispacher* self, string apiName)
    {
        byte* entry = (byte*)*(int*)((byte*)self + 528488);
        // A linear search in registration order; the first entry whose name equals apiName exactly
        // wins.
        for (int i = 0; i < *(int*)((byte*)self + 528492); i++, entry += sizeof(ApiFuncPtrStruct))
            if (GetText((std.@string*)entry) == apiName)
                return (ApiFuncPtrStruct*)entry;
        return null;
    }

    /// <summary>
    /// Runs a known API on the queued parameters: they move to the call's arguments (+262188) and
    /// the queue (+8) is left empty. An unknown name gives 0 and leaves the queue as it is.
    /// </summary>
    public static byte QMSL_CmdDispatcher_APICall(CCommandDispacher* self, string apiName)
    {
        ApiFuncPtrStruct* api = FindApi(self, apiName);
        if (api == null)
            return 0;
        // The argument list is reset first, so the previous call's values are released before its
        // memory is overwritten.
        ResetParams((CCmdParams*)((byte*)self + 262188));
        // These 24 bytes are the whole parameter list: vector pointers, count and read index.
        // Clearing the queue afterwards gives the argument list sole hold of the value objects and
        // leaves the queue empty for the next call.
        memmove((byte*)self + 262188, (byte*)self + 8, 24u);
        new Span<byte>((byte*)self + 8, 24).Clear();
        // Calls the function pointer stored at +32 of the entry, passing the dispatcher, and
        // returns its byte result unchanged.
        return (*(delegate*<CCommandDispacher*, byte>*)((byte*)api + 32))(self);
    }

    public static byte QMSL_CmdDispatcher_APIExists(CCommandDispacher* self, string apiName) => (byte)(FindApi(self, apiName) != null ? 1 : 0);

    public static byte QMSL_CmdDispatcher_AddParam(CCommandDispacher* self, sbyte param) => QueueSByteArg(self, param);

    public static byte QMSL_CmdDispatcher_AddParam(CCommandDispacher* self, byte param) => QueueByteArg(self, param);

    public static byte QMSL_CmdDispatcher_AddParam(CCommandDispacher* self, uint param) => QueueUIntArg(self, param);

    public static byte QMSL_CmdDispatcher_AddParam(CCommandDispacher* self, int param) => QueueIntArg(self, param);

    public static byte QMSL_CmdDispatcher_AddParam(CCommandDispacher* self, ushort param) => QueueUShortArg(self, param);

    public static byte QMSL_CmdDispatcher_AddParam(CCommandDispacher* self, short param) => QueueShortArg(self, param);

    public static byte QMSL_CmdDispatcher_AddParam(CCommandDispacher* self, double param) => QueueDoubleArg(self, param);

    public static byte QMSL_CmdDispatcher_AddParam(CCommandDispacher* self, string param)
    {
        std.@string text = default;
        // The C# string becomes a temporary std::string. AddParam copies it into the queue, so the
        // temporary is destroyed and 1 is returned regardless.
        SetText(&text, param);
        AddParam((CCmdParams*)((byte*)self + 8), &text);
        DestroyText(&text);
        return 1;
    }

    public static byte QMSL_CmdDispatcher_AddParamULong(CCommandDispacher* self, uint param) => QueueULongArg(self, param);

    public static byte QMSL_CmdDispatcher_AddParamLong(CCommandDispacher* self, int param) => QueueLongArg(self, param);

    public static byte QMSL_CmdDispatcher_Reset(CCommandDispacher* self) => ResetCommandDispatcher(self);

    /// <summary>
    /// Binds the manager's phone handle with the connection check on and 0 passed as the time in
    /// seconds.
    /// </summary>
    public static void QMSL_SetPhoneHandleForNVItemHandling(CCommandDispacher* self) => SetNvPhoneHandle(self, (int)Module.GetPhoneHandle(HandleManager(self), true, 0));

    public static void QMSL_ResetPhoneHandleForNVItemHandling(CCommandDispacher* self) => SetNvPhoneHandle(self, 0);
}

internal unsafe partial class Module
{
    /// <summary>The API "OpenComPort": reads the COM port (unsigned short) and the wait in ms (unsigned int).</summary>
    public static byte OpenComPort(CCommandDispacher* self)
    {
        ushort comPort;
        uint waitMs;
        // The caller must queue the port as an unsigned short and then the wait as an unsigned
        // int. A missing or differently typed argument returns 0 before any port is opened.
        if (TryReadUShortArg(self, &comPort) == 0 || TryReadUIntArg(self, &waitMs) == 0)
            return 0;
        // Returns 1 when a handle comes back and 0 when it is null.
        return (byte)(OpenComPort(CCommandDispacher.HandleManager(self), comPort, waitMs) != null ? 1 : 0);
    }

    /// <summary>The phone handle of the dispatcher's handle manager.</summary>
    public static void* GetPhoneHandle(bool checkPhoneConnection, int timeInternalSecs) =>
        GetPhoneHandle(CCommandDispacher.HandleManager(CCommandDispacher.QMSL_GetCmdDispacher()), checkPhoneConnection, timeInternalSecs);
}
