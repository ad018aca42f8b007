using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using QDART.QMSL_CommandCenter;
using static Module;

/// <summary>
/// The one log-packet manager: +0 its CQMSL_Async_LogFilter, whose FilterFields (+4) hold the
/// enabled log codes as a UintVector; +20 the lock that guards them.
/// </summary>
internal unsafe partial struct CSingleLogPacketManager
{
    private static CSingleLogPacketManager* instance;

    public static CSingleLogPacketManager* QMSL_GetSingleLogPacketManager()
    {
        lock (typeof(CSingleLogPacketManager))
        {
            if (instance == null)
            {
                CSingleLogPacketManager* self = (CSingleLogPacketManager*)@new((uint)sizeof(CSingleLogPacketManager));
                InitUintVector((UintVector*)((byte*)self + 4));
                InitializeCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)self + 20));
                instance = self;
            }
            return instance;
        }
    }
}

/// <summary>
/// The FTM-log collector: it registers a log-packet callback with the phone library and hands
/// each packet that the manager's filter accepts to CFTMLogDispatcher.
/// </summary>
internal unsafe partial struct CFTMLogCollector
{
    // Kept here so the garbage collector never takes the delegate the phone library calls.
    private static AsyncMsgCB logPacketCallback;

    public static void* operator_new(uint size) => @new(size);

    public static void operator_delete(void* p) => delete(p);

    public CFTMLogCollector* CFTMLogCollector_CFTMLogCollector()
    {
        lock (typeof(CFTMLogCollector))
        {
            if (logPacketCallback == null)
            {
                logPacketCallback = new AsyncMsgCB(LogPacketReceived);
                QLIB_AddLogPacketCallback(logPacketCallback);
            }
        }
        return (CFTMLogCollector*)Unsafe.AsPointer(ref this);
    }

    private static void LogPacketReceived(ushort packetSize, byte* data, IntPtr handle)
    {
        // IsLogPacketAccepted reads the first 8 bytes.
        if (packetSize < 8)
            return;
        CSingleLogPacketManager* manager = CSingleLogPacketManager.QMSL_GetSingleLogPacketManager();
        _RTL_CRITICAL_SECTION* lockSection = (_RTL_CRITICAL_SECTION*)((byte*)manager + 20);
        EnterCriticalSection(lockSection);
        bool accepted = IsLogPacketAccepted((CQMSL_Async_LogFilter*)manager, packetSize, data);
        LeaveCriticalSection(lockSection);
        if (accepted)
            CFTMLogDispatcher.m_pSelf?.OnFTMLogReceived(packetSize, data);
    }
}

/// <summary>
/// Log codes and text logging. The text-log collector (CQMSL_Async_MessageCollector): +4 lock, +60
/// MessageList of CQMSL_Async_Message (count at +68), +72 the file name (std::string, UTF-8),
/// +100 the last message id.
/// </summary>
internal unsafe partial class Module
{
    private static CQMSL_Async_MessageCollector* textLogCollector;
    // The registered debug-log callback while text logging runs; null when stopped.
    private static AsyncMsgCB textLogCallback;

    /// <summary>Appends a value to a UintVector, doubling its storage when it is full.</summary>
    private static void AppendUint(UintVector* vector, uint value)
    {
        uint size = UintVectorSize(vector);
        if (size == UintVectorCapacity(vector))
        {
            if (size == UintVectorMaxSize(vector))
                ThrowUintVectorTooLong(vector);
            uint capacity = size == 0u ? 4u : Math.Min(size * 2u, UintVectorMaxSize(vector));
            uint* first = (uint*)*(int*)((byte*)vector + 4);
            uint* block = AllocateUints((UintAllocator*)vector, capacity);
            uint* last = UninitializedCopyUints(first, first + size, block, (UintAllocator*)vector);
            TidyUintVector(vector);
            *(int*)((byte*)vector + 4) = (int)block;
            *(int*)((byte*)vector + 8) = (int)last;
            *(int*)((byte*)vector + 12) = (int)(block + capacity);
        }
        uint* end = (uint*)*(int*)((byte*)vector + 8);
        *end = value;
        *(int*)((byte*)vector + 8) = (int)(end + 1);
    }

    /// <summary>The phone enables the code; on success the code joins the manager's filter.</summary>
    public static bool QMSL_Ext_Enable_Log_Code(void* hPhone, ushort code, byte equipId)
    {
        if (QLIB_EnableLogCode(hPhone, code, equipId) == 0)
            return false;
        CSingleLogPacketManager* manager = CSingleLogPacketManager.QMSL_GetSingleLogPacketManager();
        _RTL_CRITICAL_SECTION* lockSection = (_RTL_CRITICAL_SECTION*)((byte*)manager + 20);
        EnterCriticalSection(lockSection);
        try
        {
            if (FindFilterItem((FilterFields*)((byte*)manager + 4), &code) == 0u)
                AppendUint((UintVector*)((byte*)manager + 4), code);
        }
        finally
        {
            LeaveCriticalSection(lockSection);
        }
        return true;
    }

    /// <summary>The phone clears its codes; on success the manager's filter empties.</summary>
    public static bool QMSL_Ext_Clear_All_Log_Codes(void* hPhone, byte equipId)
    {
        if (QLIB_ClearAllLogCodes(hPhone, equipId) == 0)
            return false;
        CSingleLogPacketManager* manager = CSingleLogPacketManager.QMSL_GetSingleLogPacketManager();
        _RTL_CRITICAL_SECTION* lockSection = (_RTL_CRITICAL_SECTION*)((byte*)manager + 20);
        EnterCriticalSection(lockSection);
        TidyUintVector((UintVector*)((byte*)manager + 4));
        LeaveCriticalSection(lockSection);
        return true;
    }

    /// <summary>The one text-log collector, made on the first call with an empty message list.</summary>
    public static CQMSL_Async_MessageCollector* QMSL_Budget_Gold()
    {
        lock (typeof(CQMSL_Async_MessageCollector))
        {
            if (textLogCollector == null)
            {
                CQMSL_Async_MessageCollector* self = (CQMSL_Async_MessageCollector*)@new((uint)sizeof(CQMSL_Async_MessageCollector));
                InitializeCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)self + 4));
                std.MessageListTypes._Node* head = AllocateNodes(null, 1u);
                *(int*)NextNode(head) = (int)head;
                *(int*)PrevNode(head) = (int)head;
                *(int*)((byte*)self + 64) = (int)head;
                textLogCollector = self;
            }
            return textLogCollector;
        }
    }

    /// <summary>Sets the phone's debug-log flag mask (0 turns its debug log off).</summary>
    public static byte QMSL_TL_CTL_mask_enable_all(CQMSL_Async_MessageCollector* ctx, void* hPhone, int mask) => QLIB_SetDebugLogMask(hPhone, (uint)mask);

    public static byte QMSL_TL_CTL_Atom_set_async_filename(CQMSL_Async_MessageCollector* ctx, void* hPhone, string fileName)
    {
        byte[] name = Encoding.UTF8.GetBytes(fileName ?? "");
        std.@string* text = (std.@string*)((byte*)ctx + 72);
        _RTL_CRITICAL_SECTION* lockSection = (_RTL_CRITICAL_SECTION*)((byte*)ctx + 4);
        EnterCriticalSection(lockSection);
        ResizeText(text, (uint)name.Length);
        name.CopyTo(new Span<byte>(TextCStr(text), name.Length));
        LeaveCriticalSection(lockSection);
        return 1;
    }

    /// <summary>Registers the collector's debug-log callback (once).</summary>
    public static byte QMSL_TL_CTL_Atom_async_start(CQMSL_Async_MessageCollector* ctx, void* hPhone)
    {
        lock (typeof(CQMSL_Async_MessageCollector))
        {
            if (textLogCallback == null)
            {
                textLogCallback = new AsyncMsgCB(TextLogLineReceived);
                QLIB_AddDebugLogCallback(textLogCallback);
            }
        }
        return 1;
    }

    /// <summary>Unregisters the callback, then turns the phone's debug log off.</summary>
    public static byte QMSL_TL_CTL_Atom_async_stop(CQMSL_Async_MessageCollector* ctx, void* hPhone)
    {
        lock (typeof(CQMSL_Async_MessageCollector))
        {
            if (textLogCallback != null)
            {
                QLIB_RemoveDebugLogCallback(textLogCallback);
                textLogCallback = null;
            }
        }
        return QLIB_SetDebugLogMask(hPhone, 0u);
    }

    public static byte QMSL_TL_CTL_destroy_async_pipe(CQMSL_Async_MessageCollector* ctx, void* hPhone)
    {
        ClearMessages(ctx);
        return 1;
    }

    public static uint QMSL_TL_CTL_Atom_async_get_num_messages(CQMSL_Async_MessageCollector* ctx) => (uint)GetMessageCount(ctx);

    /// <summary>
    /// Appends a debug-log line as a message (text, time, next id) to the collector's list and as a
    /// line to its file, both under the lock so they keep the same order.
    /// </summary>
    private static void TextLogLineReceived(ushort packetSize, byte* data, IntPtr handle)
    {
        CQMSL_Async_MessageCollector* ctx = QMSL_Budget_Gold();
        _RTL_CRITICAL_SECTION* lockSection = (_RTL_CRITICAL_SECTION*)((byte*)ctx + 4);
        CQMSL_Async_Message* message = (CQMSL_Async_Message*)@new((uint)sizeof(CQMSL_Async_Message));
        ResizeText(GetMessageText(message), packetSize);
        memmove(TextCStr(GetMessageText(message)), data, packetSize);
        *(long*)((byte*)message + 64) = time(null);
        EnterCriticalSection(lockSection);
        try
        {
            *(int*)((byte*)message + 76) = ++*(int*)((byte*)ctx + 100);
            MessageList* list = (MessageList*)((byte*)ctx + 60);
            MessageList.const_iterator end;
            std.MessageListTypes._Node* head = MessageConstIteratorNode(MessageListEnd(list, &end));
            std.MessageListTypes._Node* last = (std.MessageListTypes._Node*)*(int*)PrevNode(head);
            std.MessageListTypes._Node* node = InitNode(AllocateNodes(null, 1u), head, last, message);
            *(int*)NextNode(last) = (int)node;
            *(int*)PrevNode(head) = (int)node;
            *(int*)((byte*)list + 8) += 1;
            std.@string* fileName = (std.@string*)((byte*)ctx + 72);
            if (TextLength(fileName) != 0u)
                File.AppendAllText(Encoding.UTF8.GetString((byte*)TextCStr(fileName), (int)TextLength(fileName)),
                    Encoding.ASCII.GetString(data, packetSize) + Environment.NewLine);
        }
        finally
        {
            LeaveCriticalSection(lockSection);
            DeleteMessage(message, 1u);
        }
    }
}

namespace QDART.QMSL_CommandCenter
{
    public partial class QMSLDebugLogReceivedEventArgs
    {
        /// <summary>logString is the packet's bytes read as ASCII text.</summary>
        public unsafe QMSLDebugLogReceivedEventArgs(int packetSize, byte* data)
        {
            this.packetSize = packetSize;
            this.data = data;
            this.logString = data == null ? "" : Encoding.ASCII.GetString(data, packetSize);
        }
    }
}
