using System;

/// <summary>
/// The command parameter lists. CCmdParams: +0 a std.dz vector of 16-byte std.dp values (+4 first,
/// +8 last, +12 end of storage), +16 count, +20 next index to read. A std.dp holds at +4 its value
/// object and at +12 the type tag; a value object's first word is its kind, equal to the tag.
/// </summary>
internal unsafe partial class Module
{
    private const int KindChar = 1, KindUChar = 2, KindShort = 3, KindUShort = 4, KindInt = 5,
        KindUInt = 6, KindLong = 7, KindULong = 8, KindDouble = 9, KindString = 10, KindBuffer = 11;

    /// <summary>Makes a value object of a kind from the value at pVal.</summary>
    private static IGenericType* NewValue(int kind, void* pVal)
    {
        IGenericType* value = (IGenericType*)@new(kind == KindDouble ? 16u : kind >= KindString ? 32u : 8u);
        *(int*)value = kind;
        switch (kind)
        {
            case KindChar: WriteSByteValue((dq*)value, pVal); break;
            case KindUChar: WriteByteValue((dl*)value, pVal); break;
            case KindShort: WriteShortValue((ds*)value, pVal); break;
            case KindUShort: WriteUShortValue((dr*)value, pVal); break;
            case KindInt: WriteIntValue((dt*)value, pVal); break;
            case KindUInt: WriteIntSlotValue((du*)value, pVal); break;
            case KindLong: WriteIntCellValue((dv*)value, pVal); break;
            case KindULong: WriteIntRecordValue((dw*)value, pVal); break;
            case KindDouble: WriteDoubleValue((dx*)value, pVal); break;
            default: WriteStringValue((dy*)value, pVal); break;
        }
        return value;
    }

    private static void ReadValue(IGenericType* value, void* pVal)
    {
        switch (*(int*)value)
        {
            case KindChar: ReadSByteValue((dq*)value, pVal); break;
            case KindUChar: ReadByteValue((dl*)value, pVal); break;
            case KindShort: ReadShortValue((ds*)value, pVal); break;
            case KindUShort: ReadUShortValue((dr*)value, pVal); break;
            case KindInt: ReadIntValue((dt*)value, pVal); break;
            case KindUInt: ReadIntSlotValue((du*)value, pVal); break;
            case KindLong: ReadIntCellValue((dv*)value, pVal); break;
            case KindULong: ReadIntRecordValue((dw*)value, pVal); break;
            case KindDouble: ReadDoubleValue((dx*)value, pVal); break;
            default: ReadStringValue((dy*)value, pVal); break;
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
        ReadValue(value, temp);
        IGenericType* copy = NewValue(*(int*)value, temp);
        if (*(int*)value >= KindString)
            leh((MessageHeader*)temp);
        return copy;
    }

    private static void FreeValue(IGenericType* value)
    {
        if (value == null)
            return;
        if (*(int*)value >= KindString)
            leh((MessageHeader*)((byte*)value + 4));
        delete(value);
    }

    /// <summary>Appends one value, doubling the vector's storage when it is full.</summary>
    private static bool AppendParam(CCmdParams* self, int kind, void* pVal)
    {
        std.dz* values = (std.dz*)self;
        uint size = GetVectorSize(values);
        uint capacity = GetValueCapacity(values);
        if (size == capacity)
        {
            uint grown = capacity == 0u ? 4u : capacity * 2u;
            if (grown > GetMaxVectorSize(values))
                fct(values);
            std.dp* block = AllocateValues((std.ea*)values, grown);
            std.dp* first = GetVectorData(values);
            if (first != null)
            {
                std.dp* last = (std.dp*)((byte*)first + size * 16u);
                MoveValueRangeAlloc(first, last, block, (std.ea*)values);
                DestroyValueRange(first, last, (std.ea*)values);
                DeallocateValueArray((std.ea*)values, first, capacity);
            }
            *(int*)((byte*)self + 4) = (int)block;
            *(int*)((byte*)self + 8) = (int)block + (int)(size * 16u);
            *(int*)((byte*)self + 12) = (int)block + (int)(grown * 16u);
        }
        std.dp* slot = (std.dp*)*(int*)((byte*)self + 8);
        *(int*)((byte*)slot + 4) = (int)NewValue(kind, pVal);
        *(int*)((byte*)slot + 12) = kind;
        *(int*)((byte*)self + 8) = (int)slot + 16;
        *(int*)((byte*)self + 16) = *(int*)((byte*)self + 16) + 1;
        return true;
    }

    /// <summary>Reads the value at the read index when its tag is the kind asked for, and moves on.</summary>
    private static bool ReadParam(CCmdParams* self, int kind, void* pVal)
    {
        int index = *(int*)((byte*)self + 20);
        if (index >= *(int*)((byte*)self + 16))
            return false;
        std.dp* slot = (std.dp*)((byte*)GetVectorData((std.dz*)self) + index * 16);
        if (*(int*)((byte*)slot + 12) != kind)
            return false;
        ReadValue(GetGenericTypeHandle((dm*)slot), pVal);
        *(int*)((byte*)self + 20) = index + 1;
        return true;
    }

    /// <summary>Empties the list and zeroes the count and the read index.</summary>
    public static void eyy(CCmdParams* self)
    {
        ClearParams(self);
        *(int*)((byte*)self + 16) = 0;
        *(int*)((byte*)self + 20) = 0;
    }

    public static bool eyz(CCmdParams* self, sbyte v) => AppendParam(self, KindChar, &v);

    public static bool eyz(CCmdParams* self, byte v) => AppendParam(self, KindUChar, &v);

    public static bool eyz(CCmdParams* self, short v) => AppendParam(self, KindShort, &v);

    public static bool eyz(CCmdParams* self, ushort v) => AppendParam(self, KindUShort, &v);

    public static bool eyz(CCmdParams* self, int v) => AppendParam(self, KindInt, &v);

    public static bool eyz(CCmdParams* self, uint v) => AppendParam(self, KindUInt, &v);

    public static bool eyz(CCmdParams* self, double v) => AppendParam(self, KindDouble, &v);

    public static bool eyz(CCmdParams* self, MessageHeader* v) => AppendParam(self, KindString, v);

    /// <summary>Queues a copy of the buffer's bytes.</summary>
    public static bool eyz(CCmdParams* self, byte* p, int n)
    {
        MessageHeader bytes = default;
        lqc(&bytes, (uint)n);
        memmove(lgo(&bytes), p, (uint)n);
        bool result = AppendParam(self, KindBuffer, &bytes);
        leh(&bytes);
        return result;
    }

    public static bool ezc(CCmdParams* self, byte* p, int n) => eyz(self, p, n);

    /// <summary>Queues an unsigned long (32 bits, as on Windows).</summary>
    public static bool lsv(CCmdParams* self, uint v) => AppendParam(self, KindULong, &v);

    /// <summary>Queues a long (32 bits, as on Windows).</summary>
    public static bool lsw(CCmdParams* self, int v) => AppendParam(self, KindLong, &v);

    public static bool ezd(CCmdParams* self, sbyte* v) => ReadParam(self, KindChar, v);

    public static bool ezd(CCmdParams* self, byte* v) => ReadParam(self, KindUChar, v);

    public static bool ezd(CCmdParams* self, short* v) => ReadParam(self, KindShort, v);

    public static bool ezd(CCmdParams* self, ushort* v) => ReadParam(self, KindUShort, v);

    public static bool ezd(CCmdParams* self, int* v) => ReadParam(self, KindInt, v);

    public static bool ezd(CCmdParams* self, uint* v) => ReadParam(self, KindUInt, v);

    public static bool ezd(CCmdParams* self, double* v) => ReadParam(self, KindDouble, v);

    public static bool ezd(CCmdParams* self, MessageHeader* v) => ReadParam(self, KindString, v);

    /// <summary>Reads a queued buffer into p, at most n bytes.</summary>
    public static bool ezd(CCmdParams* self, byte* p, int n)
    {
        MessageHeader bytes = default;
        bool result = ReadParam(self, KindBuffer, &bytes);
        if (result)
            memmove(p, lgo(&bytes), Math.Min((uint)n, lfk(&bytes)));
        leh(&bytes);
        return result;
    }

    public static bool eze(CCmdParams* self, byte* p, int n) => ezd(self, p, n);

    public static bool lsx(CCmdParams* self, uint* v) => ReadParam(self, KindULong, v);

    public static bool lsy(CCmdParams* self, int* v) => ReadParam(self, KindLong, v);

    /// <summary>Copy-constructs a value: a deep copy of its value object, and its tag.</summary>
    public static std.dp* fda(std.dp* dst, std.dp* src)
    {
        *(int*)((byte*)dst + 4) = (int)CopyValue(GetGenericTypeHandle((dm*)src));
        *(int*)((byte*)dst + 12) = *(int*)((byte*)src + 12);
        return dst;
    }

    public static void ezb(std.dp* p)
    {
        FreeValue(GetGenericTypeHandle((dm*)p));
        *(int*)((byte*)p + 4) = 0;
    }

    public static dm* fdy(dm* d, dm* s)
    {
        if (d != s)
        {
            IGenericType* copy = CopyValue(GetGenericTypeHandle(s));
            FreeValue(GetGenericTypeHandle(d));
            *(int*)((byte*)d + 4) = (int)copy;
        }
        return d;
    }

    public static void fec(std.dp* first, uint count, std.dp* value, std.ea* al, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (; count > 0u; count--, first = (std.dp*)((byte*)first + 16))
            fda(first, value);
    }

    public static std.dp* feh(std.dp* first, std.dp* last, std.dp* dest, std.ea* al, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (; first != last; first = (std.dp*)((byte*)first + 16), dest = (std.dp*)((byte*)dest + 16))
            fda(dest, first);
        return dest;
    }

    public static std.dp* feb(std.dp* first, std.dp* last, std.dp* dest, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (; first != last; first = (std.dp*)((byte*)first + 16), dest = (std.dp*)((byte*)dest + 16))
            AssignValuePointer(dest, first);
        return dest;
    }

    public static std.dp* fee(std.dp* first, std.dp* last, std.dp* dest, std._Nonscalar_ptr_iterator_tag tag) => feb(first, last, dest, tag);

    public static void fct(std.dz* self) => throw new InvalidOperationException("vector<T> too long");

    /// <summary>Binds the phone handle that the NV calls use (dispatcher +0).</summary>
    public static void ffi(CCommandDispacher* self, int hPhone) => *(int*)self = hPhone;
}
