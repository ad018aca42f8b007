/*
 * Queues typed command parameters and reads them back in the order they were added. Each Add
 * overload boxes its argument into a heap value object tagged with a kind, and AppendParam stores
 * the object pointer and the tag in a 16-byte slot of a growable vector. Each Get overload reads
 * the slot at the read index only when its tag matches the kind asked for, then advances the
 * index. Slots own their value objects: copy construction and assignment make deep copies, and
 * destruction frees the object together with any text it holds.
 */
using System;

/// <summary>
/// The command parameter lists. CCmdParams: +0 a ValueVector of 16-byte ParamValue entries (+4 first,
/// +8 last, +12 end of storage), +16 count, +20 next index to read. A ParamValue holds at +4 its value
/// object and at +12 the type tag; a value object's first word is its kind, equal to the tag.
/// </summary>
internal unsafe partial class Module
{
    /// <summary>
    /// These tags are stored twice, as a value object's first word and in its slot at +12.
    /// ReadParam compares the slot tag, while NewValue, ReadValue and FreeValue dispatch on the
    /// kind. KindString and KindBuffer are both held as a std::string, and any kind at or above
    /// KindString is treated as owning text.
    /// </summary>
    private const int KindChar = 1, KindUChar = 2, KindShort = 3, KindUShort = 4, KindInt = 5,
        KindUInt = 6, KindLong = 7, KindULong = 8, KindDouble = 9, KindString = 10, KindBuffer = 11;

    /// <summary>Makes a value object of a kind from the value at pVal.</summary>
    private static IGenericType* NewValue(int kind, void* pVal)
    {
        // The size depends on the kind: 16 bytes for a double, 32 for a string or buffer (the kind
        // word plus a std::string), and 8 for every other kind.
        IGenericType* value = (IGenericType*)@new(kind == KindDouble ? 16u : kind >= KindString ? 32u : 8u);
        *(int*)value = kind;
        switch (kind)
        {
            case KindChar: WriteSByteValue((GenericSByte*)value, pVal); break;
            case KindUChar: WriteByteValue((GenericByte*)value, pVal); break;
            case KindShort: WriteShortValue((GenericShort*)value, pVal); break;
            case KindUShort: WriteUShortValue((GenericUShort*)value, pVal); break;
            case KindInt: WriteIntValue((GenericInt*)value, pVal); break;
            case KindUInt: WriteUIntValue((GenericUInt*)value, pVal); break;
            case KindLong: WriteLongValue((GenericLong*)value, pVal); break;
            case KindULong: WriteULongValue((GenericULong*)value, pVal); break;
            case KindDouble: WriteDoubleValue((GenericDouble*)value, pVal); break;
            // The default case serves both KindString and KindBuffer, so a buffer goes through the
            // string writer.
            default: WriteStringValue((GenericString*)value, pVal); break;
        }
        return value;
    }

    private static void ReadValue(IGenericType* value, void* pVal)
    {
        // Dispatches on the value object's own kind word, not on the slot tag.
        switch (*(int*)value)
        {
            case KindChar: ReadSByteValue((GenericSByte*)value, pVal); break;
            case KindUChar: ReadByteValue((GenericByte*)value, pVal); break;
            case KindShort: ReadShortValue((GenericShort*)value, pVal); break;
            case KindUShort: ReadUShortValue((GenericUShort*)value, pVal); break;
            case KindInt: ReadIntValue((GenericInt*)value, pVal); break;
            case KindUInt: ReadUIntValue((GenericUInt*)value, pVal); break;
            case KindLong: ReadLongValue((GenericLong*)value, pVal); break;
            case KindULong: ReadULongValue((GenericULong*)value, pVal); break;
            case KindDouble: ReadDoubleValue((GenericDouble*)value, pVal); break;
            default: ReadStringValue((GenericString*)value, pVal); break;
        }
    }

    /// <summary>A deep copy of a value object; null stays null.</summary>
    private static IGenericType* CopyValue(IGenericType* value)
    {
        if (value == null)
            return null;
        // Large enough for any value, a std::string included; zeroed so a string starts empty.
        byte* temp = stackalloc byte[28];
        new Span<byte>(temp, 28).Clear();
        // For the string kinds this fills temp with a std::string that owns its own text, and
        // NewValue copies that text again. So temp is destroyed afterwards; plain values need no
        // cleanup.
        ReadValue(value, temp);
        IGenericType* copy = NewValue(*(int*)value, temp);
        if (*(int*)value >= KindString)
            DestroyText((std.@string*)temp);
        return copy;
    }

    private static void FreeValue(IGenericType* value)
    {
        if (value == null)
            return;
        // The text of a string or buffer value starts at +4, after the kind word, and must be
        // released before the object itself is deleted.
        if (*(int*)value >= KindString)
            DestroyText((std.@string*)((byte*)value + 4));
        delete(value);
    }

    /// <summary>Appends one value, doubling the vector's storage when it is full.</summary>
    private static bool AppendParam(CCmdParams* self, int kind, void* pVal)
    {
        ValueVector* values = (ValueVector*)self;
        uint size = GetVectorSize(values);
        uint capacity = GetValueCapacity(values);
        if (size == capacity)
        {
            // Growth goes from 0 to 4 and then doubles. For example, appending a fifth value to a
            // full capacity of 4 grows it to 8, and the ninth grows it to 16. Going over the
            // maximum throws before anything is allocated.
            uint grown = capacity == 0u ? 4u : capacity * 2u;
            if (grown > GetMaxVectorSize(values))
                ThrowValueVectorTooLong(values);
            ParamValue* block = AllocateValues((ValueAllocator*)values, grown);
            ParamValue* first = GetVectorData(values);
            if (first != null)
            {
                ParamValue* last = (ParamValue*)((byte*)first + size * 16u);
                // The old slots are moved into the new block before they are destroyed and the old
                // storage freed, so the values survive the reallocation.
                MoveValueRangeAlloc(first, last, block, (ValueAllocator*)values);
                DestroyValueRange(first, last, (ValueAllocator*)values);
                DeallocateValueArray((ValueAllocator*)values, first, capacity);
            }
            *(int*)((byte*)self + 4) = (int)block;
            *(int*)((byte*)self + 8) = (int)block + (int)(size * 16u);
            *(int*)((byte*)self + 12) = (int)block + (int)(grown * 16u);
        }
        // After any growth there is room at the vector's end. That slot gets the new value object
        // at +4 and the tag at +12, and then both the end pointer and the count at +16 advance by
        // one.
        ParamValue* slot = (ParamValue*)*(int*)((byte*)self + 8);
        *(int*)((byte*)slot + 4) = (int)NewValue(kind, pVal);
        *(int*)((byte*)slot + 12) = kind;
        *(int*)((byte*)self + 8) = (int)slot + 16;
        *(int*)((byte*)self + 16) = *(int*)((byte*)self + 16) + 1;
        // Every path that does not throw returns true.
        return true;
    }

    /// <summary>Reads the value at the read index when its tag is the kind asked for, and moves on.</summary>
    private static bool ReadParam(CCmdParams* self, int kind, void* pVal)
    {
        // The read index at +20 is one cursor shared by every Get overload, so values must be read
        // in the order they were added.
        int index = *(int*)((byte*)self + 20);
        if (index >= *(int*)((byte*)self + 16))
            return false;
        ParamValue* slot = (ParamValue*)((byte*)GetVectorData((ValueVector*)self) + index * 16);
        // A tag mismatch returns false without advancing. For example, after AddParam(int) and
        // then AddParam(double), GetParam(double*) fails with the index still 0, and
        // GetParam(int*) then succeeds.
        if (*(int*)((byte*)slot + 12) != kind)
            return false;
        ReadValue(GetGenericTypeHandle((GenericTypeHandle*)slot), pVal);
        *(int*)((byte*)self + 20) = index + 1;
        return true;
    }

    /// <summary>Empties the list and zeroes the count and the read index.</summary>
    public static void ResetParams(CCmdParams* self)
    {
        // Zeroing the count and the read index after the clear lets the list be refilled and read
        // again from the start.
        ClearParams(self);
        *(int*)((byte*)self + 16) = 0;
        *(int*)((byte*)self + 20) = 0;
    }

    public static bool AddParam(CCmdParams* self, sbyte v) => AppendParam(self, KindChar, &v);

    public static bool AddParam(CCmdParams* self, byte v) => AppendParam(self, KindUChar, &v);

    public static bool AddParam(CCmdParams* self, short v) => AppendParam(self, KindShort, &v);

    public static bool AddParam(CCmdParams* self, ushort v) => AppendParam(self, KindUShort, &v);

    public static bool AddParam(CCmdParams* self, int v) => AppendParam(self, KindInt, &v);

    public static bool AddParam(CCmdParams* self, uint v) => AppendParam(self, KindUInt, &v);

    public static bool AddParam(CCmdParams* self, double v) => AppendParam(self, KindDouble, &v);

    /// <summary>
    /// The string is passed by pointer and copied into the new value object, so the caller keeps
    /// ownership of v.
    /// </summary>
    public static bool AddParam(CCmdParams* self, std.@string* v) => AppendParam(self, KindString, v);

    /// <summary>Queues a copy of the buffer's bytes.</summary>
    public static bool AddParam(CCmdParams* self, byte* p, int n)
    {
        std.@string bytes = default;
        // A std::string sized to n holds the bytes together with their length, zero bytes
        // included. The value object keeps its own copy, so the temporary is destroyed before
        // returning.
        ResizeText(&bytes, (uint)n);
        memmove(TextCStr(&bytes), p, (uint)n);
        bool result = AppendParam(self, KindBuffer, &bytes);
        DestroyText(&bytes);
        return result;
    }

    public static bool AddParamCopy(CCmdParams* self, byte* p, int n) => AddParam(self, p, n);

    /// <summary>Queues an unsigned long (32 bits, as on Windows).</summary>
    public static bool AddParamULong(CCmdParams* self, uint v) => AppendParam(self, KindULong, &v);

    /// <summary>Queues a long (32 bits, as on Windows).</summary>
    public static bool AddParamLong(CCmdParams* self, int v) => AppendParam(self, KindLong, &v);

    public static bool GetParam(CCmdParams* self, sbyte* v) => ReadParam(self, KindChar, v);

    public static bool GetParam(CCmdParams* self, byte* v) => ReadParam(self, KindUChar, v);

    public static bool GetParam(CCmdParams* self, short* v) => ReadParam(self, KindShort, v);

    public static bool GetParam(CCmdParams* self, ushort* v) => ReadParam(self, KindUShort, v);

    public static bool GetParam(CCmdParams* self, int* v) => ReadParam(self, KindInt, v);

    public static bool GetParam(CCmdParams* self, uint* v) => ReadParam(self, KindUInt, v);

    public static bool GetParam(CCmdParams* self, double* v) => ReadParam(self, KindDouble, v);

    public static bool GetParam(CCmdParams* self, std.@string* v) => ReadParam(self, KindString, v);

    /// <summary>Reads a queued buffer into p, at most n bytes.</summary>
    public static bool GetParam(CCmdParams* self, byte* p, int n)
    {
        std.@string bytes = default;
        bool result = ReadParam(self, KindBuffer, &bytes);
        if (result)
            memmove(p, TextCStr(&bytes), Math.Min((uint)n, TextLength(&bytes)));
        // The temporary is destroyed on both paths.
        DestroyText(&bytes);
        return result;
    }

    public static bool GetParamCopy(CCmdParams* self, byte* p, int n) => GetParam(self, p, n);

    public static bool GetParamULong(CCmdParams* self, uint* v) => ReadParam(self, KindULong, v);

    public static bool GetParamLong(CCmdParams* self, int* v) => ReadParam(self, KindLong, v);

    /// <summary>Copy-constructs a value: a deep copy of its value object, and its tag.</summary>
    public static ParamValue* CopyConstructValue(ParamValue* dst, ParamValue* src)
    {
        *(int*)((byte*)dst + 4) = (int)CopyValue(GetGenericTypeHandle((GenericTypeHandle*)src));
        *(int*)((byte*)dst + 12) = *(int*)((byte*)src + 12);
        return dst;
    }

    public static void DestructValue(ParamValue* p)
    {
        // Zeroing the pointer afterwards leaves the slot no longer referring to the freed object.
        FreeValue(GetGenericTypeHandle((GenericTypeHandle*)p));
        *(int*)((byte*)p + 4) = 0;
    }

    public static GenericTypeHandle* AssignGenericTypeHandle(GenericTypeHandle* d, GenericTypeHandle* s)
    {
        // Assignment to itself is skipped. Otherwise the copy is made before the old value is
        // freed, so d never holds a pointer to freed memory.
        if (d != s)
        {
            IGenericType* copy = CopyValue(GetGenericTypeHandle(s));
            FreeValue(GetGenericTypeHandle(d));
            *(int*)((byte*)d + 4) = (int)copy;
        }
        return d;
    }

    public static void UninitializedFillValues(ParamValue* first, uint count, ParamValue* value, ValueAllocator* al, std._Nonscalar_ptr_iterator_tag tag)
    {
        // Builds count deep copies of value into raw, unconstructed slots.
        for (; count > 0u; count--, first = (ParamValue*)((byte*)first + 16))
            CopyConstructValue(first, value);
    }

    public static ParamValue* UninitializedCopyValues(ParamValue* first, ParamValue* last, ParamValue* dest, ValueAllocator* al, std._Nonscalar_ptr_iterator_tag tag)
    {
        // Copy-constructs into raw memory and returns one past the last slot built.
        for (; first != last; first = (ParamValue*)((byte*)first + 16), dest = (ParamValue*)((byte*)dest + 16))
            CopyConstructValue(dest, first);
        return dest;
    }

    public static ParamValue* CopyValuesCore(ParamValue* first, ParamValue* last, ParamValue* dest, std._Nonscalar_ptr_iterator_tag tag)
    {
        // The destination slots here are already built, so each is assigned, which frees its old
        // value, rather than constructed.
        for (; first != last; first = (ParamValue*)((byte*)first + 16), dest = (ParamValue*)((byte*)dest + 16))
            AssignValuePointer(dest, first);
        return dest;
    }

    /// <summary>
    /// Moving is a deep copy here; the source slots keep their values.
    /// </summary>
    public static ParamValue* MoveValuesCore(ParamValue* first, ParamValue* last, ParamValue* dest, std._Nonscalar_ptr_iterator_tag tag) => CopyValuesCore(first, last, dest, tag);

    public static void ThrowValueVectorTooLong(ValueVector* self) => throw new InvalidOperationException("vector<T> too long");

    /// <summary>Binds the phone handle that the NV calls use (dispatcher +0).</summary>
    public static void SetNvPhoneHandle(CCommandDispacher* self, int hPhone) => *(int*)self = hPhone;
}
