/*
 * These are native object layouts that the module only reaches through pointers and byte offsets,
 * so each struct carries just a size and no fields. The code elsewhere reads and writes fields at
 * fixed offsets from these pointers, which is why a size can only change together with every
 * offset that lands in it or after it. The nested iterator structs are 4-byte node or element
 * pointers, which match the 4-byte pointers. The one-byte structs are empty allocator, comparer
 * and tag types that are passed only to pick a type.
 */
using System.Runtime.InteropServices;

// Native object types of the module: opaque structs that give only the size the code's offsets use.
// Pointers inside them are 4 bytes (see Module.@new).

[StructLayout(LayoutKind.Sequential, Size = 40)] internal struct ApiFuncPtrStruct { }
/// <summary>
/// ParamValue puts its type tag at +12, right after this 12-byte handle.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct GenericTypeHandle { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IGenericType { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GenericByte { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GenericSByte { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GenericUShort { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GenericShort { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GenericInt { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GenericUInt { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GenericLong { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct GenericULong { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct GenericDouble { }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct GenericString { }
/// <summary>+0 the queued values (ValueVector), +16 count, +20 next index to read.</summary>
[StructLayout(LayoutKind.Sequential, Size = 262180)] internal struct CCmdParams { }
/// <summary>
/// +0 NV phone handle, +8 queued parameters, +262188 call arguments, +528484 handle manager,
/// +528488 API table (ApiFuncPtrStruct*), +528492 API count, +528496 NV definitions
/// (XmlAttributeDefinition), +528512 NV values, +528528 read filter, +528544 write filter (WStringVector).
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 528560)] internal unsafe partial struct CCommandDispacher { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CCmdCtr_HandleManager { }

[StructLayout(LayoutKind.Sequential, Size = 84)] internal struct XmlNvMember { }
[StructLayout(LayoutKind.Sequential, Size = 100)] internal struct XmlAttribute { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct XmlAttributeDefinition { }
[StructLayout(LayoutKind.Sequential, Size = 40)] internal struct CXmlNvDefinitionFile { }
[StructLayout(LayoutKind.Sequential, Size = 300)] internal struct CXmlSourceFile { }
[StructLayout(LayoutKind.Sequential, Size = 52)] internal struct XmlSaxAttributeReader { }
/// <summary>+4 first, +8 last, +12 end of a StackElement* array.</summary>
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct SAXStack { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct StackElement { }
[StructLayout(LayoutKind.Sequential, Size = 52)] internal struct XmlSourceStack { }

/// <summary>
/// A packet is a size and a buffer pointer; a copy allocates size + 12 bytes, so the 12-byte header
/// and the payload are both duplicated. Packet arrays step 8 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CQMSL_Async_LogPacket { }
/// <summary>
/// Name and text are each a 28-byte std.@string and must be destroyed. An all-zero block counts as
/// two empty strings. Time is 8 bytes from time(). Message arrays step 80 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 80)] internal struct CQMSL_Async_Message { }
/// <summary>
/// The head at +4 is a sentinel node: an empty list has its next and previous links pointing at the
/// head itself, and clearing restores that state and sets the size at +8 to 0.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct LogPacketList { [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct iterator { } [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct const_iterator { } }
/// <summary>
/// In the text-log collector this list sits at +60, so its head is at +64, where the collector's
/// constructor stores it, and its count is at +68.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct MessageList { [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct iterator { } [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct const_iterator { } }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct PacketVector { [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct iterator { } [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct const_iterator { } }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct MessageVector { [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct iterator { } [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct const_iterator { } }
/// <summary>
/// AppendUint grows full storage from 0 to 4, then doubles it up to the maximum size, for example 4
/// to 8 to 16, and it throws when the vector is already at the maximum.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct UintVector { [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct iterator { } [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct const_iterator { } }
[StructLayout(LayoutKind.Sequential, Size = 72)] internal struct CQMSL_Async_LogCollector { }
/// <summary>+4 lock, +60 MessageList, +72 file name (std::string), +100 next message id.</summary>
[StructLayout(LayoutKind.Sequential, Size = 104)] internal struct CQMSL_Async_MessageCollector { }
/// <summary>+4 FilterFields: the enabled log codes.</summary>
[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct CQMSL_Async_LogFilter { }
/// <summary>
/// This has the same layout as UintVector. Because FindFilterItem counts matches and a code is
/// appended only when that count is 0, each enabled code is held once.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct FilterFields { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IndexCursor { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CQMSL_Async_Filter { }
/// <summary>+4 a DispatcherMap.</summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct CQMSL_Async_Listener { [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct DispatcherWithHandle { } }
/// <summary>
/// The head is a nil-flagged sentinel whose parent is the root, left is the leftmost node and right
/// is the rightmost node. An empty map's head links to itself, and a step past the rightmost node
/// lands on the head, which serves as the end.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct DispatcherMap { [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct iterator { } [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct const_iterator { } }
/// <summary>
/// This is the same shape as DispatcherMap, but its nodes carry the nil flag at +17.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct ListenerMap { [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct iterator { } [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct const_iterator { } }
/// <summary>
/// Left +0, parent +4, right +8, the 8-byte key and value from +12 to +20, then two flag bytes at
/// +20 and +21. A new head has both set, and +21 marks nil.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct DispatcherTree { [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct _Node { } }
/// <summary>
/// The value at +12 is one 4-byte listener pointer, so the flags move to +16 and +17, with +17
/// tested as nil.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct ListenerTree { [StructLayout(LayoutKind.Sequential, Size = 20)] internal struct _Node { } }
/// <summary>
/// This and the other one-byte types carry no data; a null pointer of them is passed where only the
/// type matters.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct UintAllocator { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct UintAllocatorBase { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct PacketAllocator { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct MessageAllocator { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct NodeAllocator { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct DispatcherAllocator { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct DispatcherNodeAllocator { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct DispatcherNodePtrAllocator { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct DispatcherComparer { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct DispatcherComparerHolder { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct DispatcherMapStorage { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct DispatcherTreeStorage { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct ListenerAllocator { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct ListenerNodeAllocator { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct ListenerNodePtrAllocator { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct ListenerComparer { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct ListenerComparerHolder { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct ListenerMapStorage { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct ListenerTreeStorage { }

/// <summary>
/// It is embedded at +20 of the log-packet manager, which makes 44 bytes, and at +4 of the text-log
/// collector. It is initialized when the owner is first created, before any Enter call.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct _RTL_CRITICAL_SECTION { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct tagVARIANT { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _variant_t { }
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct _bstr_t { [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct Data_t { } }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HKEY__ { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HINSTANCE__ { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _com_ptr_t { }

namespace ATL
{
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct CComCriticalSection { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CComVariant { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CComBSTR { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CHandle { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CAtlException { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CRegKey { }
    [StructLayout(LayoutKind.Sequential, Size = 44)] internal struct _ATL_WIN_MODULE70 { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CAtlBaseModule { }
    /// <summary>+0 buffer, +4 length, +8 capacity.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CSimpleArray { }
}

namespace std
{
    /// <summary>std::string: +4 inline buffer of 16 or heap pointer, +20 size, +24 capacity.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct @string { }
    /// <summary>std::wstring: as std.@string with 2-byte characters, inline below 8.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct wstring { }
    [StructLayout(LayoutKind.Sequential, Size = 40)] internal struct logic_error { }
    /// <summary>Format flags at +12.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct ios_base { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct y { [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct sentry { } }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct z { [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct sentry { } }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct aa { [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct sentry { } }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct ab { [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct sentry { } }
    /// <summary>
    /// The node holds the next link, the previous link, then the 8-byte packet at +8, which totals
    /// 16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct LogPacketListTypes { [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _Node { } }
    /// <summary>
    /// The node holds the two links and then the 80-byte message at +8, which totals 88.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct MessageListTypes { [StructLayout(LayoutKind.Sequential, Size = 88)] internal struct _Node { } }
    /// <summary>
    /// The tag parameters of the copy, fill and destroy helpers are never read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Nonscalar_ptr_iterator_tag { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Scalar_ptr_iterator_tag { }
    /// <summary>
    /// The distance helpers step node by node until the first iterator equals the last, adding 1
    /// per step.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct bidirectional_iterator_tag { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct g { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct k { }
}

/// <summary>A queued parameter: +0 a GenericTypeHandle (its value object at +4), +12 the type tag.</summary>
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct ParamValue { }
/// <summary>Vector of ParamValue: +4 first, +8 last, +12 end of storage.</summary>
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct ValueVector { [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct iterator { } [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct const_iterator { } }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct XmlNvMemberVector { [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct iterator { } [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct const_iterator { } }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct XmlNvVector { [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct iterator { } [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct const_iterator { } }
/// <summary>
/// The dispatcher holds two of these, 16 bytes apart at +528528 and +528544, as its read and write
/// filters.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct WStringVector { [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct iterator { } [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct const_iterator { } }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct SourceEntryVector { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SourceStackItem { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct ValueAllocator { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct ValueVectorStorage { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct XmlNvMemberAllocator { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct XmlNvAllocator { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct StackElementAllocator { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct StackElementPointerAllocator { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct WStringAllocator { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct WStringVectorStorage { }

/// <summary>The one log-packet manager: +0 its log filter (CQMSL_Async_LogFilter), +20 its lock.</summary>
[StructLayout(LayoutKind.Sequential, Size = 44)] internal unsafe partial struct CSingleLogPacketManager { }
/// <summary>The FTM-log collector that CFTMLogDispatcher creates; no native fields.</summary>
[StructLayout(LayoutKind.Sequential, Size = 4)] internal unsafe partial struct CFTMLogCollector { }
