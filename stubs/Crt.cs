// Stand-in for the C runtime, Windows, COM and C++ string functions that the module imported.
// Native objects live in one arena that is mapped below 2 GB, so that the module's 4-byte pointer
// slots can hold every address it hands out.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

internal unsafe partial class Module
{
    [DllImport("libc", SetLastError = true)]
    private static extern nint mmap(nint addr, nuint length, int prot, int flags, int fd, nint offset);

    private const uint ArenaSize = 512u << 20;
    private static readonly object arenaLock = new object();
    private static nint arenaBase;
    private static uint arenaUsed;
    private static readonly Dictionary<uint, Stack<nint>> freeBlocks = new Dictionary<uint, Stack<nint>>();

    /// <summary>Maps the arena at the first free low address that ends below 0x80000000.</summary>
    private static void MapArena()
    {
        // PROT_READ | PROT_WRITE; MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE | MAP_FIXED_NOREPLACE.
        for (nint at = 0x10000000; at + ArenaSize <= 0x80000000; at += 0x8000000)
        {
            nint p = mmap(at, ArenaSize, 3, 0x2 | 0x20 | 0x4000 | 0x100000, -1, 0);
            if (p == at)
            {
                arenaBase = p;
                return;
            }
        }
        throw new OutOfMemoryException("no low address range for the native arena");
    }

    /// <summary>
    /// Allocates zeroed memory below 2 GB. Each block has an 8-byte header that holds its rounded
    /// size; freed blocks of the same size are reused.
    /// </summary>
    public static void* @new(uint n)
    {
        // Memory comes back zeroed and rounded up to 16 bytes, unlike C++ operator new, whose new
        // storage holds indeterminate values.
        uint size = (n + 15u) & ~15u;
        lock (arenaLock)
        {
            if (arenaBase == 0)
                MapArena();
            nint block;
            if (freeBlocks.TryGetValue(size, out Stack<nint> list) && list.Count > 0)
                block = list.Pop();
            else
            {
                if ((ulong)arenaUsed + size + 16u > ArenaSize)
                    throw new OutOfMemoryException("native arena exhausted");
                block = arenaBase + (nint)arenaUsed + 8;
                arenaUsed += size + 16u;
            }
            *(uint*)(block - 8) = size;
            new Span<byte>((void*)block, (int)size).Clear();
            return (void*)block;
        }
    }

    public static void delete(void* p0)
    {
        if (p0 == null)
            return;
        uint size = *(uint*)((byte*)p0 - 8);
        lock (arenaLock)
        {
            if (!freeBlocks.TryGetValue(size, out Stack<nint> list))
                freeBlocks[size] = list = new Stack<nint>();
            list.Push((nint)p0);
        }
    }

    public static void free(void* p) => delete(p);

    public static void* memmove(void* d, void* s, uint n)
    {
        Buffer.MemoryCopy(s, d, n, n);
        return d;
    }

    public static long time(long* t)
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        if (t != null)
            *t = now;
        return now;
    }

    public static double difftime(long end, long start) => end - start;

    public static int InterlockedIncrement(int* p) => Interlocked.Increment(ref *p);

    public static int InterlockedExchange(int* p, int v) => Interlocked.Exchange(ref *p, v);

    private static readonly List<object> criticalSections = new List<object> { null };

    /// <summary>A critical section keeps at +0 the id of the reentrant lock it stands for.</summary>
    public static void InitializeCriticalSection(_RTL_CRITICAL_SECTION* p0)
    {
        lock (criticalSections)
        {
            *(int*)p0 = criticalSections.Count;
            criticalSections.Add(new object());
        }
    }

    public static void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0)
    {
        lock (criticalSections)
        {
            criticalSections[*(int*)p0] = null;
            *(int*)p0 = 0;
        }
    }

    private static object CriticalSectionLock(_RTL_CRITICAL_SECTION* p0)
    {
        lock (criticalSections)
            return criticalSections[*(int*)p0];
    }

    /// <summary>
    /// This is the Win32 critical section. Each Enter must be matched by a Leave on the same
    /// thread, and a thread may enter again one it already holds.
    /// </summary>
    public static void EnterCriticalSection(_RTL_CRITICAL_SECTION* p0) => Monitor.Enter(CriticalSectionLock(p0));

    public static void LeaveCriticalSection(_RTL_CRITICAL_SECTION* p0) => Monitor.Exit(CriticalSectionLock(p0));

    /// <summary>
    /// The flags and arguments are ignored here, unlike Win32, which puts them in the exception
    /// record passed to handlers.
    /// </summary>
    public static void RaiseException(uint code, uint flags, uint argc, uint* argv)
    {
        throw new SEHException("native exception 0x" + code.ToString("X8"));
    }

    public static void _com_issue_error(int hr) => throw new COMException("COM error", hr);

    public static void AtlThrow(int hr) => throw new COMException("ATL error", hr);

    // BSTR: the byte length in the 4 bytes before the text, a 2-byte NUL after it.
    public static int SysAllocStringByteLen(int s, uint bytes)
    {
        byte* block = (byte*)@new(bytes + 6u);
        *(uint*)block = bytes;
        if (s != 0)
            Buffer.MemoryCopy((void*)s, block + 4, bytes, bytes);
        return (int)(block + 4);
    }

    /// <summary>
    /// A null source gives zeroed text in this stub, unlike Windows, which leaves the new string's
    /// contents uninitialized.
    /// </summary>
    public static int SysAllocStringLen(int s, uint chars) => SysAllocStringByteLen(s, chars * 2u);

    public static int SysAllocString(ushort* s)
    {
        if (s == null)
            return 0;
        uint n = 0;
        while (s[n] != 0)
            n++;
        return SysAllocStringLen((int)s, n);
    }

    public static uint SysStringByteLen(uint bstr) => bstr == 0u ? 0u : *(uint*)(bstr - 4u);

    private static void SysFreeString(int bstr)
    {
        if (bstr != 0)
            delete((void*)(bstr - 4));
    }

    /// <summary>
    /// Each byte is widened directly to one UTF-16 unit, unlike ATL, which converts through the
    /// current ANSI code page.
    /// </summary>
    public static ushort* A2WBSTR(sbyte* text, int chars)
    {
        if (text == null)
            return null;
        if (chars == -1)
            for (chars = 0; text[chars] != 0; chars++) { }
        ushort* bstr = (ushort*)SysAllocStringLen(0, (uint)chars);
        for (int i = 0; i < chars; i++)
            bstr[i] = (byte)text[i];
        return bstr;
    }

    // VARIANT: +0 the type (8 = BSTR), +8 the value.
    public static void VariantInit(tagVARIANT* v) => *(short*)v = 0;

    /// <summary>
    /// Only a BSTR is freed; Windows VariantClear also releases interfaces, arrays and other owned
    /// values.
    /// </summary>
    public static int VariantClear(tagVARIANT* v)
    {
        if (*(short*)v == 8)
            SysFreeString(*(int*)((byte*)v + 8));
        *(short*)v = 0;
        return 0;
    }

    /// <summary>
    /// Only a BSTR gets a deep copy, and every other type is copied bit for bit; Windows
    /// VariantCopy also adds references to interfaces and copies arrays.
    /// </summary>
    public static int VariantCopy(tagVARIANT* d, tagVARIANT* s)
    {
        if (d == s)
            return 0;
        VariantClear(d);
        Buffer.MemoryCopy(s, d, 16, 16);
        int bstr = *(int*)((byte*)s + 8);
        if (*(short*)s == 8 && bstr != 0)
            *(int*)((byte*)d + 8) = SysAllocStringByteLen(bstr, SysStringByteLen((uint)bstr));
        return 0;
    }

    // std.@string and std.wstring: +4 a 16-byte inline buffer or, from a
    // capacity of 16 bytes on, a heap pointer; +20 size; +24 capacity in characters.
    private static byte* TextData(void* s, int width) =>
        *(uint*)((byte*)s + 24) * width >= 16 ? (byte*)*(int*)((byte*)s + 4) : (byte*)s + 4;

    private static void TextResize(void* s, uint n, int width)
    {
        uint capacity = *(uint*)((byte*)s + 24);
        uint size = *(uint*)((byte*)s + 20);
        if (n * width >= 16 && n > capacity)
        {
            byte* block = (byte*)@new((n + 1u) * (uint)width);
            Buffer.MemoryCopy(TextData(s, width), block, size * width, size * width);
            TextFree(s, width);
            *(int*)((byte*)s + 4) = (int)block;
            *(uint*)((byte*)s + 24) = n;
        }
        else if (capacity * width < 16)
            *(uint*)((byte*)s + 24) = (uint)(16 / width - 1);
        byte* data = TextData(s, width);
        if (n > size)
            new Span<byte>(data + size * width, (int)((n - size) * width)).Clear();
        *(uint*)((byte*)s + 20) = n;
        new Span<byte>(data + n * width, width).Clear();
    }

    private static void TextFree(void* s, int width)
    {
        if (*(uint*)((byte*)s + 24) * width >= 16)
            delete((void*)*(int*)((byte*)s + 4));
        *(uint*)((byte*)s + 24) = (uint)(16 / width - 1);
        *(uint*)((byte*)s + 20) = 0;
        new Span<byte>((byte*)s + 4, 16).Clear();
    }

    private static void TextAssign(void* d, byte* text, uint n, int width)
    {
        TextResize(d, n, width);
        Buffer.MemoryCopy(text, TextData(d, width), n * width, n * width);
    }

    public static sbyte* TextCStr(std.@string* s) => (sbyte*)TextData(s, 1);

    public static uint TextLength(std.@string* s) => *(uint*)((byte*)s + 20);

    public static sbyte* TextCharAt(std.@string* s, uint index) => (sbyte*)TextData(s, 1) + index;

    public static void ResizeText(std.@string* s, uint n) => TextResize(s, n, 1);

    public static std.@string* AssignText(std.@string* d, std.@string* s)
    {
        if (d != s)
            TextAssign(d, TextData(s, 1), TextLength(s), 1);
        return d;
    }

    public static std.@string* CopyConstructText(std.@string* d, std.@string* s)
    {
        new Span<byte>(d, 28).Clear();
        TextFree(d, 1);
        return AssignText(d, s);
    }

    public static void DestroyText(std.@string* s) => TextFree(s, 1);

    public static uint TextLength(std.wstring* s) => *(uint*)((byte*)s + 20);

    public static ushort* TextCharAt(std.wstring* s, uint index) => (ushort*)TextData(s, 2) + index;

    public static void ResizeText(std.wstring* s, uint n) => TextResize(s, n, 2);

    public static std.wstring* AssignText(std.wstring* d, std.wstring* s)
    {
        if (d != s)
            TextAssign(d, TextData(s, 2), TextLength(s), 2);
        return d;
    }

    public static std.wstring* CopyConstructText(std.wstring* d, std.wstring* s)
    {
        new Span<byte>(d, 28).Clear();
        TextFree(d, 2);
        return AssignText(d, s);
    }

    public static void DestroyText(std.wstring* s) => TextFree(s, 2);

    /// <summary>Builds a std::string from managed text, one byte a character (Latin-1).</summary>
    public static void SetText(std.@string* s, string text)
    {
        fixed (byte* p = Encoding.Latin1.GetBytes(text))
            TextAssign(s, p, (uint)text.Length, 1);
    }

    public static string GetText(std.@string* s) => Encoding.Latin1.GetString((byte*)TextCStr(s), (int)TextLength(s));

    public static void SetWText(std.wstring* s, string text)
    {
        fixed (char* p = text)
            TextAssign(s, (byte*)p, (uint)text.Length, 2);
    }

    public static string GetWText(std.wstring* s) => new string((char*)TextCharAt(s, 0), 0, (int)TextLength(s));

    // std::ios_base format flags at +12.
    public static int SetIosFlags(std.ios_base* s, int flags, int mask)
    {
        int old = *(int*)((byte*)s + 12);
        *(int*)((byte*)s + 12) = (old & ~mask) | (flags & mask);
        return old;
    }
}
