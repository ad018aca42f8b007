/*
 * Provides the low-level helpers behind a command dispatcher that reaches a phone through a COM
 * port. The helpers cover COM string and variant wrappers, handle and registry-key holders, a
 * vector of 16-byte ParamValue elements, typed value boxes, and the dispatcher's two argument
 * lists. Callers stage outgoing arguments with the Queue methods into the list at offset 8 and
 * read replies with the TryRead methods from the list at offset 262188; ResetCommandDispatcher
 * empties both lists. Connection state sits in a handle manager whose port, handle and timestamp
 * fields are kept in step by OpenComPort, GetPhoneHandle and CloseComPort. Structures are read as
 * 32-bit ints at fixed byte offsets, so pointers are stored and loaded as int values.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module
{
    public static void ThrowIfFailed(int hr)
    {
        // Any negative HRESULT is a failure, so it is handed to _com_issue_error. Zero and
        // positive success codes fall through with no effect.
        if (hr < 0)
        {
            _com_issue_error(hr);
        }
    }

    [SpecialName]
    public static unsafe _bstr_t* BstrAssign(
        _bstr_t* self,
        _bstr_t* s)
    {
        // The first word of a _bstr_t is its shared data block. The pointer is copied as is, and
        // the reference count at offset 8 of that block is bumped so both wrappers own one
        // reference. A null block is copied with no count change.
        int num = *(int*)s;
        *(int*)self = num;
        if (num != 0)
        {
            InterlockedIncrement((int*)(num + 8));
        }
        return self;
    }

    public static unsafe void BstrAddRef(_bstr_t* self)
    {
        // Takes the same path as BstrAssign without the copy: only a non-null data block gets its
        // count at offset 8 incremented.
        uint num = (uint)*(int*)self;
        if (num != 0U)
        {
            InterlockedIncrement((int*)(num + 8U));
        }
    }

    public static unsafe uint DataAddRef(_bstr_t.Data_t* self)
    {
        int* refCount = (int*)((nint)self + 8);
        // The count is incremented atomically but read back with a plain load afterwards. The
        // returned value can differ from the count this call produced if another thread changes it
        // in between.
        InterlockedIncrement(refCount);
        return (uint)*refCount;
    }

    [SpecialName]
    public static unsafe _variant_t* VariantAssign(_variant_t* self, _variant_t* varSrc)
    {
        // VariantInit empties the destination before VariantCopy runs. The copy therefore never
        // treats whatever bytes were in self as a live variant that needs releasing. A failing
        // copy raises through _com_issue_error rather than returning a code.
        VariantInit((tagVARIANT*)self);
        int num = VariantCopy((tagVARIANT*)self, (tagVARIANT*)varSrc);
        if (num < 0)
        {
            _com_issue_error(num);
        }
        return self;
    }

    public static unsafe void* InterlockedExchangePointer(
        void** pp,
        void* pNew)
    {
        // The pointer passes through a 32-bit int in both directions, and the old value returned
        // by InterlockedExchange becomes the result.
        return (void*)InterlockedExchange((int*)pp, (int)pNew);
    }

    /// <summary>
    /// Always 3; nothing in this code reads or changes it.
    /// </summary>
    public static uint GetFormatVersion() => 3;

    public unsafe static void RaiseNativeException(uint dwExceptionCode, uint dwExceptionFlags) => RaiseException(dwExceptionCode, dwExceptionFlags, 0U, null);

    [SpecialName]
    public unsafe static ATL.CAtlException* SetCAtlExceptionHResult(ATL.CAtlException* self, int hr)
    {
        *(int*)self = hr;
        return self;
    }

    public unsafe static int InitCriticalSectionSafe(ATL.CComCriticalSection* self)
    {
        // Zero means success. If InitializeCriticalSection raises a native exception, the catch
        // turns it into a failure HRESULT, so callers get a return code instead of an exception.
        int num = 0;
        try
        {
            InitializeCriticalSection((_RTL_CRITICAL_SECTION*)self);
        }
        catch
        {
            // One specific exception code maps to -2147024882; every other code maps to
            // -2147467259.
            num = Marshal.GetExceptionCode() == -1073741801 ? -2147024882 : -2147467259;
        }
        return num;
    }

    public unsafe static int DeleteCriticalSectionSafe(ATL.CComCriticalSection* self)
    {
        // Always reports success; no error from deletion reaches the caller.
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)self);
        return 0;
    }

    /// <summary>
    /// The module instance handle is the int at offset 4 of the base module structure.
    /// </summary>
    public unsafe static HINSTANCE__* GetBaseModuleHandle(ATL.CAtlBaseModule* self) => (HINSTANCE__*)*(int*)((nint)self + 4);

    [SpecialName]
    public unsafe static ATL.CComBSTR* CComBstrAssign(
        ATL.CComBSTR* self,
        ATL.CComBSTR* src)
    {
        int num1;
        // The first word is the BSTR pointer. A null source gives a null copy. Otherwise a new
        // buffer of the same byte length is allocated, so embedded nulls and odd byte counts
        // survive the copy.
        uint num2 = (uint)*(int*)src;
        if (num2 == 0U)
        {
            num1 = 0;
        }
        else
        {
            num1 = SysAllocStringByteLen(*(int*)src, SysStringByteLen(num2));
        }
        *(int*)self = num1;
        // Failure means the source was non-null but allocation returned null. Self has already
        // been overwritten with null by then, and AtlThrow raises -2147024882.
        if (*(int*)src != 0 && num1 == 0)
        {
            AtlThrow(-2147024882);
        }
        return self;
    }

    public unsafe static ushort* CopyComBstr(ATL.CComBSTR* self)
    {
        // Returns a fresh allocation that the caller must free, or null when the wrapper holds no
        // string. Unlike CComBstrAssign, a failed allocation is returned as null without throwing.
        uint num = (uint)*(int*)self;
        if (num == 0U)
        {
            return null;
        }
        return (ushort*)SysAllocStringByteLen(*(int*)self, SysStringByteLen(num));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool IsComBstrEmpty(ATL.CComBSTR* self) => *(int*)self == 0;

    [SpecialName]
    public unsafe static ATL.CComVariant* CComVariantAssign(
        ATL.CComVariant* self,
        ATL.CComVariant* varSrc)
    {
        *(short*)self = 0;
        int num = VariantCopy((tagVARIANT*)self, (tagVARIANT*)varSrc);
        // On failure the variant is turned into VT_ERROR (10), and the failing HRESULT is stored
        // in its value slot at offset 8. This method never throws.
        if (num < 0)
        {
            *(short*)self = (short)10;
            *(int*)((nint)self + 8) = num;
        }
        return self;
    }

    /// <summary>
    /// Returns the raw VariantCopy HRESULT and leaves self as VariantCopy left it. SetVariantFrom,
    /// below, converts a failure into a VT_ERROR variant instead.
    /// </summary>
    public unsafe static int CopyVariantFrom(ATL.CComVariant* self, tagVARIANT* pSrc) => VariantCopy((tagVARIANT*)self, pSrc);

    public unsafe static void SetVariantFrom(ATL.CComVariant* self, tagVARIANT* pSrc)
    {
        int num = VariantCopy((tagVARIANT*)self, pSrc);
        if (num < 0)
        {
            *(short*)self = (short)10;
            *(int*)((nint)self + 8) = num;
        }
    }

    [SpecialName]
    public unsafe static ATL.CHandle* CHandleMove(ATL.CHandle* self, ATL.CHandle* h)
    {
        *(int*)self = 0;
        // Moves ownership: the source is zeroed so only self holds the handle afterwards. Nothing
        // self held before is closed; it is simply overwritten with 0.
        int handle = *(int*)h;
        *(int*)h = 0;
        *(int*)self = handle;
        return self;
    }

    /// <summary>
    /// Overwrites any handle already held without closing it.
    /// </summary>
    public unsafe static void AttachHandle(ATL.CHandle* self, void* h) => *(int*)self = (int)h;

    public unsafe static void* DetachHandle(ATL.CHandle* self)
    {
        // Returns the handle and leaves the holder empty. The caller becomes responsible for
        // closing it.
        int m_hFile = *(int*)self;
        *(int*)self = 0;
        return (void*)m_hFile;
    }

    public unsafe static void ReleaseWinModule(ATL._ATL_WIN_MODULE70* self)
    {
        // The atom array of the window module starts at offset 32: pointer at +32, then two
        // counters at +36 and +40. The pointer is freed only when non-null, but both counters are
        // zeroed in every case.
        ATL._ATL_WIN_MODULE70* atoms = (ATL._ATL_WIN_MODULE70*)((nint)self + 32);
        uint num = (uint)*(int*)atoms;
        if (num != 0U)
        {
            free((void*)num);
            *(int*)atoms = 0;
        }
        *(int*)((nint)atoms + 4) = 0;
        *(int*)((nint)atoms + 8) = 0;
    }

    [SpecialName]
    public unsafe static ATL.CRegKey* RegKeyMove(ATL.CRegKey* self, ATL.CRegKey* key)
    {
        *(int*)self = 0;
        // Same move pattern as CHandleMove: the source key word is cleared so only self owns the
        // registry key.
        int m_hKey = *(int*)key;
        *(int*)key = 0;
        *(int*)self = m_hKey;
        return self;
    }

    public unsafe static HKEY__* DetachRegKey(ATL.CRegKey* self)
    {
        int m_hKey = *(int*)self;
        *(int*)self = 0;
        return (HKEY__*)m_hKey;
    }

    public unsafe static void AttachRegKey(ATL.CRegKey* self, HKEY__* hKey) => *(int*)self = (int)hKey;

    public unsafe static int InitWinModule(ATL._ATL_WIN_MODULE70* pWinModule)
    {
        int num;
        // Both a null pointer and a size field other than 44 give the same error code, and no
        // field is touched in either case.
        if (pWinModule == null)
        {
            num = -2147024809;
        }
        else if (*(int*)pWinModule != 44)
        {
            num = -2147024809;
        }
        else
        {
            *(int*)((nint)pWinModule + 28) = 0;
            // The field at offset 28 is zeroed before the critical section at offset 4 is set up.
            // The result of InitCriticalSectionSafe becomes this method's result.
            num = InitCriticalSectionSafe((ATL.CComCriticalSection*)((nint)pWinModule + 4));
        }
        return num;
    }

    [SpecialName]
    public unsafe static std.g* AssignG(std.g* self, std.g* other) => self;

    [SpecialName]
    public unsafe static std.k* AssignK(std.k* self, std.k* other) => self;

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool IsSentryOk(std.y.sentry* self) => *(byte*)((nint)self + 4) != 0;

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool IsAaSentryOk(std.aa.sentry* self) => *(byte*)((nint)self + 4) != 0;

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool IsAbSentryOk(std.ab.sentry* self) => *(byte*)((nint)self + 4) != 0;

    [SpecialName]
    public unsafe static ATL.CSimpleArray* ResetStringBuffer(ATL.CSimpleArray* self)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        return self;
    }

    public unsafe static void FreeStringBuffer(ATL.CSimpleArray* self)
    {
        // Frees the data only when a pointer is held. Both branches leave the pointer and both
        // counters at zero, so calling this twice is harmless.
        int num = *(int*)self;
        if (num != 0)
        {
            free((void*)num);
            *(int*)self = 0;
            ((int*)self)[1] = 0;
            ((int*)self)[2] = 0;
        }
        else
        {
            ((int*)self)[1] = 0;
            ((int*)self)[2] = 0;
        }
    }

    /// <summary>
    /// The character count is the int at +4; GetCharAt checks its index against the same field.
    /// </summary>
    public unsafe static int GetStringLength(ATL.CSimpleArray* self) => ((int*)self)[1];

    public unsafe static void ClearStringBuffer(ATL.CSimpleArray* self)
    {
        // Same steps as FreeStringBuffer: free the data if present, then zero pointer and
        // counters.
        int num = *(int*)self;
        if (num != 0)
        {
            free((void*)num);
            *(int*)self = 0;
            ((int*)self)[1] = 0;
            ((int*)self)[2] = 0;
        }
        else
        {
            ((int*)self)[1] = 0;
            ((int*)self)[2] = 0;
        }
    }

    public unsafe static ushort* GetCharAt(ATL.CSimpleArray* self, int nIndex)
    {
        ushort* num;
        // Valid indexes run from 0 to length minus 1. Each character is 2 bytes, so with data at
        // 0x2000, index 3 gives 0x2006.
        if (nIndex >= 0 && nIndex < *(int*)((nint)self + 4))
        {
            num = (ushort*)(nIndex * 2 + *(int*)self);
        }
        else
        {
            // An out-of-range index raises a native exception with flag 1. The null assignment
            // after it is only reached if that exception is continued.
            RaiseException(3221225612U, 1U, 0U, null);
            num = null;
        }
        return num;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool IsZSentryOk(std.z.sentry* self) => *(byte*)((nint)self + 4) != 0;

    [SpecialName]
    public unsafe static CCmdCtr_HandleManager* ResetHandleManager(CCmdCtr_HandleManager* self)
    {
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        return self;
    }

    public unsafe static void NoOpRelease(CCmdCtr_HandleManager* self)
    {
    }

    /// <summary>
    /// The handle is stored and the timestamp refreshed whether or not ConnectPhone succeeded. The
    /// port is remembered only for a non-zero handle, and it is what lets GetPhoneHandle reconnect
    /// later.
    /// </summary>
    public unsafe static void* OpenComPort(CCmdCtr_HandleManager* self, ushort comPort, uint waitMs)
    {
        *(int*)((nint)self + 8) = (int)ConnectPhone(comPort, waitMs);
        *(int*)self = (int)time(null);
        uint handle = (uint)*(int*)((nint)self + 8);
        if (handle != 0U)
        {
            *(int*)((nint)self + 4) = comPort;
        }
        else
        {
            *(int*)((nint)self + 4) = 0;
        }
        return (void*)handle;
    }

    /// <summary>
    /// Port and handle are cleared before DisconnectPhone runs; the timestamp is left as it is.
    /// </summary>
    public unsafe static void CloseComPort(CCmdCtr_HandleManager* self)
    {
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        DisconnectPhone();
    }

    public unsafe static void* GetPhoneHandle(CCmdCtr_HandleManager* self, [MarshalAs(UnmanagedType.U1)] bool checkPhoneConnection, int timeInternalSecs)
    {
        // Seconds since the last connect attempt. This is computed on every call, even when no
        // check is requested.
        double num = difftime(time(null), *(int*)self);
        if (checkPhoneConnection)
        {
            uint comPort = (uint)*(int*)((nint)self + 4);
            // A reconnect needs the check flag, a remembered port and an elapsed time strictly
            // above the interval. For example, timestamp 100, now 130 and interval 20 give 30 >
            // 20, so it reconnects with a fixed 2000 wait. After CloseComPort the port is 0, so no
            // reconnect happens.
            if (comPort != 0U && num > timeInternalSecs)
            {
                *(int*)((nint)self + 8) = (int)ConnectPhone((ushort)comPort, 2000U);
                *(int*)self = (int)time(null);
            }
        }
        // Returns whatever handle is stored, which can be zero if the last connect failed.
        return (void*)*(int*)((nint)self + 8);
    }

    public unsafe static uint GetComPortNumber(CCmdCtr_HandleManager* self) => (uint)*(int*)((nint)self + 4);

    public unsafe static void* AllocateMemory(
        uint size,
        void* _P)
    {
        // Does not allocate: the supplied pointer is returned unchanged, and size is ignored.
        return _P;
    }

    /// <summary>
    /// The message text is the std::string at offset 12 of the logic_error.
    /// </summary>
    public unsafe static sbyte* GetLogicErrorMessage(std.logic_error* self) => TextCStr((std.@string*)((nint)self + 12));

    [SpecialName]
    public unsafe static ValueVector* ResetValueVector(ValueVector* self)
    {
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
        return self;
    }

    public unsafe static void FreeValueVector(ValueVector* self)
    {
        uint num = (uint)*(int*)((nint)self + 4);
        if (num != 0U)
        {
            std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
            // Each element from first to last is destroyed before the block is deleted. All three
            // pointers are zeroed afterwards in every case, so later size and capacity read as 0.
            DestroyValueElements((ParamValue*)num, (ParamValue*)*(int*)((nint)self + 8), (ValueAllocator*)self, tag);
            delete((void*)*(int*)((nint)self + 4));
        }
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
    }

    public unsafe static ValueVector.iterator* GetVectorBegin(ValueVector* self, ValueVector.iterator* result)
    {
        *(int*)result = *(int*)((nint)self + 4);
        return result;
    }

    public unsafe static uint GetVectorSize(ValueVector* self)
    {
        uint num = (uint)*(int*)((nint)self + 4);
        // Size is the byte span shifted right by 4 (divided by 16). For example, first 0x1000 and
        // last 0x1030 give 48 / 16 = 3, and an empty vector gives 0.
        return (uint)(num == 0U ? 0 : (*(int*)((nint)self + 8) - (int)num >> 4));
    }

    public unsafe static ParamValue* GetVectorData(ValueVector* self) => (ParamValue*)*(int*)((nint)self + 4);

    public unsafe static void ClearValueVector(ValueVector* self)
    {
        uint num = (uint)*(int*)((nint)self + 4);
        if (num != 0U)
        {
            std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
            DestroyValueElements((ParamValue*)num, (ParamValue*)*(int*)((nint)self + 8), (ValueAllocator*)self, tag);
            delete((void*)*(int*)((nint)self + 4));
        }
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
    }

    public unsafe static IGenericType* GetGenericTypeHandle(GenericTypeHandle* self) => (IGenericType*)*(int*)((nint)self + 4);

    [return: MarshalAs(UnmanagedType.U1)]
    [SpecialName]
    public unsafe static bool IsLessHandle(GenericTypeHandle* self, GenericTypeHandle* rhs) => (uint)*(int*)((nint)self + 4) < (uint)*(int*)((nint)rhs + 4);

    [return: MarshalAs(UnmanagedType.U1)]
    [SpecialName]
    public unsafe static bool IsGreaterHandle(GenericTypeHandle* self, GenericTypeHandle* rhs) => (uint)*(int*)((nint)self + 4) > (uint)*(int*)((nint)rhs + 4);

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool IsLessOrEqualHandle(GenericTypeHandle* self, GenericTypeHandle* rhs) => (uint)*(int*)((nint)self + 4) <= (uint)*(int*)((nint)rhs + 4);

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool IsGreaterOrEqualHandle(GenericTypeHandle* self, GenericTypeHandle* rhs) => (uint)*(int*)((nint)self + 4) >= (uint)*(int*)((nint)rhs + 4);

    [return: MarshalAs(UnmanagedType.U1)]
    [SpecialName]
    public unsafe static bool IsNotEqualHandle(GenericTypeHandle* self, GenericTypeHandle* rhs) => *(int*)((nint)self + 4) != *(int*)((nint)rhs + 4);

    [return: MarshalAs(UnmanagedType.U1)]
    [SpecialName]
    public unsafe static bool IsEqualHandle(GenericTypeHandle* self, GenericTypeHandle* rhs) => *(int*)((nint)self + 4) == *(int*)((nint)rhs + 4);

    /// <summary>
    /// Each typed box keeps its value at offset 4 and copies it to or from pVal. Doubles sit at
    /// offset 8 instead.
    /// </summary>
    public unsafe static void ReadByteValue(GenericByte* self, void* pVal) => *(byte*)pVal = *(byte*)((nint)self + 4);

    public unsafe static void WriteByteValue(GenericByte* self, void* pVal) => *(byte*)((nint)self + 4) = *(byte*)pVal;

    public unsafe static void ReadSByteValue(GenericSByte* self, void* pVal) => *(sbyte*)pVal = *(sbyte*)((nint)self + 4);

    public unsafe static void WriteSByteValue(GenericSByte* self, void* pVal) => *(sbyte*)((nint)self + 4) = *(sbyte*)pVal;

    public unsafe static void ReadUShortValue(GenericUShort* self, void* pVal) => *(ushort*)pVal = *(ushort*)((nint)self + 4);

    public unsafe static void WriteUShortValue(GenericUShort* self, void* pVal) => *(ushort*)((nint)self + 4) = *(ushort*)pVal;

    public unsafe static void ReadShortValue(GenericShort* self, void* pVal) => *(short*)pVal = *(short*)((nint)self + 4);

    public unsafe static void WriteShortValue(GenericShort* self, void* pVal) => *(short*)((nint)self + 4) = *(short*)pVal;

    public unsafe static void ReadIntValue(GenericInt* self, void* pVal) => *(int*)pVal = *(int*)((nint)self + 4);

    public unsafe static void WriteIntValue(GenericInt* self, void* pVal) => *(int*)((nint)self + 4) = *(int*)pVal;

    public unsafe static void ReadUIntValue(GenericUInt* self, void* pVal) => *(int*)pVal = *(int*)((nint)self + 4);

    public unsafe static void WriteUIntValue(GenericUInt* self, void* pVal) => *(int*)((nint)self + 4) = *(int*)pVal;

    /// <summary>
    /// The long and unsigned long boxes move 32 bits, the same width as the int boxes.
    /// </summary>
    public unsafe static void ReadLongValue(GenericLong* self, void* pVal) => *(int*)pVal = *(int*)((nint)self + 4);

    public unsafe static void WriteLongValue(GenericLong* self, void* pVal) => *(int*)((nint)self + 4) = *(int*)pVal;

    public unsafe static void ReadULongValue(GenericULong* self, void* pVal) => *(int*)pVal = *(int*)((nint)self + 4);

    public unsafe static void WriteULongValue(GenericULong* self, void* pVal) => *(int*)((nint)self + 4) = *(int*)pVal;

    public unsafe static void ReadDoubleValue(GenericDouble* self, void* pVal) => *(double*)pVal = *(double*)((nint)self + 8);

    public unsafe static void WriteDoubleValue(GenericDouble* self, void* pVal) => *(double*)((nint)self + 8) = *(double*)pVal;

    /// <summary>
    /// Strings are copied through AssignText, not byte-copied, so the destination gets its own
    /// string state.
    /// </summary>
    public unsafe static void ReadStringValue(GenericString* self, void* pVal) => AssignText((std.@string*)pVal, (std.@string*)((nint)self + 4));

    public unsafe static void WriteStringValue(GenericString* self, void* pVal) => AssignText((std.@string*)((nint)self + 4), (std.@string*)pVal);

    public unsafe static uint GetValueCapacity(ValueVector* self)
    {
        uint m_Myptr = (uint)*(int*)((nint)self + 4);
        int num;
        if (m_Myptr == 0U)
        {
            num = 0;
        }
        else
        {
            // Capacity uses the end-of-storage pointer at +12, so it is at least GetVectorSize.
            // For example, a 64-byte block gives 4.
            num = *(int*)((nint)self + 12) - (int)m_Myptr >> 4;
        }
        return (uint)num;
    }

    public unsafe static ValueVector.iterator* GetVectorEnd(ValueVector* self, ValueVector.iterator* result)
    {
        *(int*)result = *(int*)((nint)self + 8);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool ReserveValueVector(ValueVector* self, uint _Capacity)
    {
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
        // The vector is emptied first, so a zero capacity leaves it empty and returns false
        // without allocating. Anything it held before is not destroyed.
        if (_Capacity == 0)
            return false;
        // The limit 268435455 times 16 is 4294967280, which still fits in a uint. Larger requests
        // throw through ThrowValueVectorTooLong before any allocation.
        if (268435455U < _Capacity)
        {
            ThrowValueVectorTooLong(self);
        }
        uint size = _Capacity * 16U;
        int num = (int)@new(size);
        *(int*)((nint)self + 4) = num;
        *(int*)((nint)self + 8) = num;
        *(int*)((nint)self + 12) = (int)size + num;
        return true;
    }

    public unsafe static void AssignValueRange(ValueVector* self, ParamValue* _First, ParamValue* _Last)
    {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        // Only destroys the given range; no new elements are constructed here.
        DestroyValueElements(_First, _Last, (ValueAllocator*)self, tag);
    }

    public unsafe static void ReleaseValueVector(ValueVector* self)
    {
        uint num = (uint)*(int*)((nint)self + 4);
        if (num != 0U)
        {
            std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
            DestroyValueElements((ParamValue*)num, (ParamValue*)*(int*)((nint)self + 8), (ValueAllocator*)self, tag);
            delete((void*)*(int*)((nint)self + 4));
        }
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
    }

    public unsafe static ParamValue* InsertValueFill(
        ValueVector* self,
        ParamValue* _Ptr,
        uint _Count,
        ParamValue* _Val)
    {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        UninitializedFillValues(_Ptr, _Count, _Val, (ValueAllocator*)self, tag);
        // Returns the slot just past the filled run: _Ptr plus _Count times 16 bytes.
        return (ParamValue*)((int)(_Count * 16U) + (nint)_Ptr);
    }

    [SpecialName]
    public unsafe static ValueVectorStorage* CreateValueAllocator(ValueVectorStorage* self, ValueAllocator* _Al) => self;

    [SpecialName]
    public unsafe static ValueAllocator* GetValueAllocator(ValueAllocator* self) => self;

    [SpecialName]
    public unsafe static ValueVector.iterator* SetIteratorPointer(ValueVector.iterator* self, ParamValue* _Ptr)
    {
        *(int*)self = (int)_Ptr;
        return self;
    }

    public unsafe static ParamValue* GetIteratorPointer(ValueVector.iterator* self) => (ParamValue*)*(int*)self;

    /// <summary>
    /// Matches the limit checked in ReserveValueVector, so the element count times 16 cannot
    /// overflow 32 bits.
    /// </summary>
    public unsafe static uint GetMaxVectorSize(ValueVector* self) => 268435455u;

    [SpecialName]
    public unsafe static ValueAllocator* AssignValueAllocator(ValueAllocator* self, ValueAllocator* other) => self;

    public unsafe static void DeallocateValueArray(ValueAllocator* self, ParamValue* _Ptr, uint count)
    {
        // The element count is ignored; the whole block is released in one delete.
        delete((void*)_Ptr);
    }

    public unsafe static ParamValue* AllocateValues(ValueAllocator* self, uint _Count) => (ParamValue*)@new(_Count * 16U);

    [SpecialName]
    public unsafe static ValueVector.const_iterator* SetConstIteratorPointer(ValueVector.const_iterator* self, ParamValue* _Ptr)
    {
        *(int*)self = (int)_Ptr;
        return self;
    }

    public unsafe static ParamValue* GetConstIteratorPointer(ValueVector.const_iterator* self) => (ParamValue*)*(int*)self;

    public unsafe static uint GetMaxAllocSize(ValueAllocator* self) => 268435455u;

    public unsafe static ValueVector.iterator* OffsetIterator(
        ValueVector.iterator* self,
        int _Off)
    {
        *(int*)self = *(int*)self + _Off * 16;
        return self;
    }

    public unsafe static int IteratorDistance(
        ValueVector.const_iterator* self,
        ValueVector.const_iterator* _Right)
    {
        // The byte difference is shifted arithmetically by 4, so a right-hand iterator beyond self
        // gives a negative count.
        return *(int*)self - *(int*)_Right >> 4;
    }

    public unsafe static ParamValue* CopyValueRange(
        ParamValue* _First,
        ParamValue* _Last,
        ParamValue* _Dest)
    {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        return CopyValuesCore(_First, _Last, _Dest, tag);
    }

    public unsafe static void DestroyValueRange(
        ParamValue* _First,
        ParamValue* _Last,
        ValueAllocator* _Al)
    {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        DestroyValueElements(_First, _Last, _Al, tag);
    }

    public unsafe static void FillValueRange(
        ParamValue* _First,
        uint _Count,
        ParamValue* _Val,
        ValueAllocator* _Al)
    {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        UninitializedFillValues(_First, _Count, _Val, _Al, tag);
    }

    public unsafe static ParamValue* InsertValueRange(
        ValueVector* self,
        ParamValue* _First,
        ParamValue* _Last,
        ParamValue* _Ptr)
    {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        return UninitializedCopyValues(_First, _Last, _Ptr, (ValueAllocator*)self, tag);
    }

    public unsafe static ParamValue* MoveValueRange(
        ParamValue* _First,
        ParamValue* _Last,
        ParamValue* _Dest)
    {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        return MoveValuesCore(_First, _Last, _Dest, tag);
    }

    public unsafe static ParamValue* AllocateValueArray(uint _Count, ParamValue* unused) => (ParamValue*)@new(_Count * 16U);

    [SpecialName]
    public unsafe static ParamValue* AssignValuePointer(ParamValue* self, ParamValue* source)
    {
        // AssignGenericTypeHandle copies the GenericTypeHandle part; the field at offset 12 is then copied separately.
        AssignGenericTypeHandle((GenericTypeHandle*)self, (GenericTypeHandle*)source);
        *(int*)((nint)self + 12) = *(int*)((nint)source + 12);
        return self;
    }

    public unsafe static std._Nonscalar_ptr_iterator_tag CreateIteratorTag(ParamValue** first, ParamValue** second) => default(std._Nonscalar_ptr_iterator_tag);

    public unsafe static void DestroyValueElements(
        ParamValue* _First,
        ParamValue* _Last,
        ValueAllocator* _Al,
        std._Nonscalar_ptr_iterator_tag tag)
    {
        // An empty range destroys nothing. Otherwise each 16-byte element is destructed in turn
        // until _Last is reached exactly, so _Last must be reachable from _First in whole
        // elements.
        if (_First == _Last)
            return;
        do
        {
            DestructValue(_First);
            _First = (ParamValue*)((nint)_First + 16);
        }
        while (_First != _Last);
    }

    public unsafe static ParamValue* MoveValueRangeAlloc(
        ParamValue* _First,
        ParamValue* _Last,
        ParamValue* _Dest,
        ValueAllocator* _Al)
    {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        return UninitializedCopyValues(_First, _Last, _Dest, _Al, tag);
    }

    public unsafe static void ConstructValueAt(ValueAllocator* self, ParamValue* _Ptr, ParamValue* _Val)
    {
        // A null target is skipped silently; ConstructValue below applies the same guard.
        if (_Ptr == null)
            return;
        CopyConstructValue(_Ptr, _Val);
    }

    public unsafe static void DestroyValueAt(ValueAllocator* self, ParamValue* _Ptr)
    {
        DestructValue(_Ptr);
    }

    public unsafe static void ConstructValue(ParamValue* _Ptr, ParamValue* _Val)
    {
        if (_Ptr == null)
            return;
        CopyConstructValue(_Ptr, _Val);
    }

    public unsafe static void DestroyValue(ParamValue* _Ptr)
    {
        DestructValue(_Ptr);
    }

    public unsafe static void* DeleteValue(ParamValue* self, uint flags)
    {
        DestructValue(self);
        // Bit 0 of flags decides whether the memory is freed after destruction. The pointer is
        // returned either way.
        if ((flags & 1U) != 0U)
            delete((void*)self);
        return (void*)self;
    }

    public unsafe static void delete(void* ptr, void* place)
    {
    }

    /// <summary>
    /// The element count is a separate int at +16, beside the vector at +4 to +12.
    /// </summary>
    public unsafe static int GetParamsCount(CCmdParams* self) => *(int*)((nint)self + 16);

    /// <summary>
    /// The vector inside CCmdParams begins at +4. It is destroyed and its pointers are zeroed,
    /// while the count at +16 is left as it was.
    /// </summary>
    public unsafe static void ClearParams(CCmdParams* self)
    {
        CCmdParams* plhs = (CCmdParams*)((nint)self + 4);
        uint num = (uint)*(int*)plhs;
        if (num != 0U)
        {
            std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
            DestroyValueElements((ParamValue*)num, (ParamValue*)*(int*)((nint)self + 8), (ValueAllocator*)self, tag);
            delete((void*)*(int*)plhs);
        }
        *(int*)plhs = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
    }

    public unsafe static void ReleaseApiFuncPtr(ApiFuncPtrStruct* self) => DestroyText((std.@string*)self);

    public unsafe static byte ResetCommandDispatcher(CCommandDispacher* self)
    {
        // The outgoing list at offset 8 and the incoming list at offset 262188 are both reset, and
        // the method always reports 1.
        ResetParams((CCmdParams*)((nint)self + 8));
        ResetParams((CCmdParams*)((nint)self + 262188));
        return 1;
    }

    public unsafe static byte QueueSByteArg(CCommandDispacher* self, sbyte param)
    {
        // Every Queue method appends to the outgoing list and reports 1 regardless of outcome. The
        // long variants use AddParamLong or AddParamULong rather than the AddParam overloads.
        AddParam((CCmdParams*)((nint)self + 8), param);
        return 1;
    }

    public unsafe static byte QueueByteArg(CCommandDispacher* self, byte param)
    {
        AddParam((CCmdParams*)((nint)self + 8), param);
        return 1;
    }

    public unsafe static byte QueueUIntArg(CCommandDispacher* self, uint param)
    {
        AddParam((CCmdParams*)((nint)self + 8), param);
        return 1;
    }

    public unsafe static byte QueueULongArg(CCommandDispacher* self, uint param)
    {
        AddParamULong((CCmdParams*)((nint)self + 8), param);
        return 1;
    }

    public unsafe static byte QueueUShortArg(CCommandDispacher* self, ushort param)
    {
        AddParam((CCmdParams*)((nint)self + 8), param);
        return 1;
    }

    public unsafe static byte QueueShortArg(CCommandDispacher* self, short param)
    {
        AddParam((CCmdParams*)((nint)self + 8), param);
        return 1;
    }

    public unsafe static byte QueueIntArg(CCommandDispacher* self, int param)
    {
        AddParam((CCmdParams*)((nint)self + 8), param);
        return 1;
    }

    public unsafe static byte QueueLongArg(CCommandDispacher* self, int param)
    {
        AddParamLong((CCmdParams*)((nint)self + 8), param);
        return 1;
    }

    public unsafe static byte QueueDoubleArg(CCommandDispacher* self, double param)
    {
        AddParam((CCmdParams*)((nint)self + 8), param);
        return 1;
    }

    public unsafe static byte QueueBufferArg(
        CCommandDispacher* self,
        byte* pBuffer,
        int numBytes)
    {
        // QueueBufferArg uses AddParam and QueueBufferCopy uses AddParamCopy. Which one keeps its
        // own copy of the bytes is decided by those helpers.
        AddParam((CCmdParams*)((nint)self + 8), pBuffer, numBytes);
        return 1;
    }

    public unsafe static byte QueueBufferCopy(
        CCommandDispacher* self,
        byte* pBuffer,
        int numBytes)
    {
        AddParamCopy((CCmdParams*)((nint)self + 8), pBuffer, numBytes);
        return 1;
    }

    public unsafe static byte TryReadSByteArg(CCommandDispacher* self, sbyte* param)
    {
        // Every TryRead method reads the next value from the incoming list and converts the bool
        // result to 1 or 0.
        return (byte)(GetParam((CCmdParams*)((nint)self + 262188), param) ? 1 : 0);
    }

    public unsafe static byte TryReadByteArg(CCommandDispacher* self, byte* param)
    {
        return (byte)(GetParam((CCmdParams*)((nint)self + 262188), param) ? 1 : 0);
    }

    public unsafe static byte TryReadUIntArg(CCommandDispacher* self, uint* param)
    {
        return (byte)(GetParam((CCmdParams*)((nint)self + 262188), param) ? 1 : 0);
    }

    public unsafe static byte TryReadULongArg(CCommandDispacher* self, uint* param)
    {
        return (byte)(GetParamULong((CCmdParams*)((nint)self + 262188), param) ? 1 : 0);
    }

    public unsafe static byte TryReadUShortArg(CCommandDispacher* self, ushort* param)
    {
        return (byte)(GetParam((CCmdParams*)((nint)self + 262188), param) ? 1 : 0);
    }

    public unsafe static byte TryReadShortArg(CCommandDispacher* self, short* param)
    {
        return (byte)(GetParam((CCmdParams*)((nint)self + 262188), param) ? 1 : 0);
    }

    public unsafe static byte TryReadIntArg(CCommandDispacher* self, int* param)
    {
        return (byte)(GetParam((CCmdParams*)((nint)self + 262188), param) ? 1 : 0);
    }

    public unsafe static byte TryReadLongArg(CCommandDispacher* self, int* param)
    {
        return (byte)(GetParamLong((CCmdParams*)((nint)self + 262188), param) ? 1 : 0);
    }

    public unsafe static byte TryReadDoubleArg(CCommandDispacher* self, double* param)
    {
        return (byte)(GetParam((CCmdParams*)((nint)self + 262188), param) ? 1 : 0);
    }

    public unsafe static byte TryReadStringArg(CCommandDispacher* self, std.@string* param)
    {
        return (byte)(GetParam((CCmdParams*)((nint)self + 262188), param) ? 1 : 0);
    }

    public unsafe static byte TryReadBufferArg(
        CCommandDispacher* self,
        byte* pBuffer,
        int numBytes)
    {
        return (byte)(GetParam((CCmdParams*)((nint)self + 262188), pBuffer, numBytes) ? 1 : 0);
    }

    public unsafe static byte TryReadBufferCopy(
        CCommandDispacher* self,
        byte* pBuffer,
        int numBytes)
    {
        return (byte)(GetParamCopy((CCmdParams*)((nint)self + 262188), pBuffer, numBytes) ? 1 : 0);
    }

    /// <summary>
    /// 262188 + 16 = 262204, so this reads the incoming list's count field, the same field
    /// GetParamsCount reads.
    /// </summary>
    public unsafe static int GetCommandCount(CCommandDispacher* self) => *(int*)((nint)self + 262204);

    public unsafe static byte DisconnectAllServers(CCommandDispacher* self)
    {
        // The NV phone handle is cleared before the port is closed.
        SetNvPhoneHandle(self, 0);
        // The handle manager pointer lives at offset 528484. Close order is: SetNvPhoneHandle, then the COM
        // port, then all library servers.
        CloseComPort((CCmdCtr_HandleManager*)*(int*)((nint)self + 528484));
        QLIB_DisconnectAllServers();
        return 1;
    }

    public unsafe static byte IsPhoneConnected(CCommandDispacher* self)
    {
        SetNvPhoneHandle(self, 0);
        // Passing false means this check never triggers a reconnect; it tests whatever handle is
        // currently stored.
        return QLIB_IsPhoneConnected(GetPhoneHandle((CCmdCtr_HandleManager*)*(int*)((nint)self + 528484), false, 0));
    }

    public unsafe static void CheckFileExists(CCommandDispacher* self, std.@string* fileName)
    {
        // The path is converted from the native string and checked on disk. A missing file throws
        // System.Exception with the path in the message, and the method returns nothing otherwise.
        string fName = new string(TextCStr(fileName));
        if (!File.Exists(fName))
        {
            throw new Exception("File Does Not Exist: " + fName);
        }
    }

    public unsafe static double ComputePhaseGainError(
        CCommandDispacher* self,
        double phaseImbalance,
        double amplitudeImbalance)
    {
        // Multiplying by pi/180 converts the phase from degrees to radians. The result is
        // (cos(phase) / amplitude - 1) * 1024. For example, phase 0 and amplitude 0.5 give (1 /
        // 0.5 - 1) * 1024 = 1024, and phase 0 with amplitude 1 gives 0.
        double num1 = Math.Cos(phaseImbalance * 0.017453292519943295);
        // With amplitudeImbalance 0, double division yields an infinity, or NaN when the cosine is
        // also 0 (phase 90). Nothing here checks for that.
        double num3 = num1 / amplitudeImbalance - 1.0;
        return num3 * 1024.0;
    }

    public unsafe static double ComputePhaseOffsetError(
        CCommandDispacher* self,
        double phaseImbalance,
        double amplitudeImbalance)
    {
        // The result is sin(phase) * (-1 / amplitude) * 512. For example, phase 30 and amplitude 1
        // give 0.5 * -1 * 512 = -256.
        double num = Math.Sin(phaseImbalance * 0.017453292519943295);
        double amp = 1.0 / amplitudeImbalance * -1.0;
        return num * amp * 512.0;
    }
}
