/*
 * Keeps a table of NV item definitions loaded from XML, with one raw little-endian byte value per
 * definition, and moves those values to and from value strings, XML source files, a binary record
 * file and a phone. QMSL_Cmd_NV_LoadNVDefinitionFile has to run first: it builds the definition
 * array and a parallel array of value slots, and every later call finds an item by index, by
 * decimal id or by EFS path in that array. Filters are key lists consulted only by the bulk phone
 * transfers. Each public call that takes a result-code pointer reports through Result, which
 * returns 1 only for Ok.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using static Module;

/// <summary>
/// NV handling (README "NV items"). The state follows the API table; zeroed it is empty:
/// +528496 the definitions (XmlAttributeDefinition: +4 first, +8 last, +12 end of 100-byte
/// XmlAttribute), +528512 the values (+4 an array of std::string, one per definition index, empty =
/// no value; +8 its count), +528528 the read filter and +528544 the write filter (WStringVector of wstring
/// keys: an id as decimal text or an EFS path). +0 holds the bound phone handle.
/// </summary>
internal unsafe partial struct CCommandDispacher
{
    /// <summary>
    /// Codes written to the caller's result pointer; Result turns only Ok into a return value of 1.
    /// </summary>
    private const int Ok = 0, NotDefined = 1, NoValue = 2, TooSmall = 3, NoFit = 4, NoPhone = 5, BadFile = 6;
    /// <summary>
    /// Byte offsets of the two filter vectors inside the struct, passed to Passes and LoadFilter.
    /// </summary>
    private const int ReadFilter = 528528, WriteFilter = 528544;
    /// <summary>
    /// A type's index here fixes its layout: the width is 1 &lt;&lt; (index / 2) bytes and odd
    /// indexes are unsigned, so "int16" (2) is 2 signed bytes and "uint64" (7) is 8 unsigned bytes.
    /// </summary>
    private static readonly string[] Types = { "int8", "uint8", "int16", "uint16", "int32", "uint32", "int64", "uint64" };

    private static int Count(CCommandDispacher* self) => (int)XmlNvCount((XmlNvVector*)((byte*)self + 528496));

    /// <summary>
    /// The unsigned compare also rejects negative indexes, so the -1 that failed lookups return
    /// becomes 4294967295 and reads as NotDefined.
    /// </summary>
    private static bool Known(CCommandDispacher* self, int index) => (uint)index < (uint)Count(self);

    /// <summary>
    /// Definitions are 100-byte records starting at the first-element pointer at +528500; the
    /// pointer is stored as a 32-bit int.
    /// </summary>
    private static XmlAttribute* Item(CCommandDispacher* self, int index) => (XmlAttribute*)(*(int*)((byte*)self + 528500) + index * 100);

    /// <summary>
    /// Value slots are 28-byte strings parallel to the definitions, so value i belongs to
    /// definition i.
    /// </summary>
    private static std.@string* Value(CCommandDispacher* self, int index) => (std.@string*)(*(int*)((byte*)self + 528516) + index * 28);

    /// <summary>
    /// A zero-length value means no value, so an item whose size is 0 can never be reported as
    /// holding one.
    /// </summary>
    private static bool HasValue(CCommandDispacher* self, int index) => TextLength(Value(self, index)) != 0;

    /// <summary>A wstring of an item or member: +0 id / name, +28 name / type, +56 EFS path / count.</summary>
    private static string Field(void* item, int offset) => GetWText((std.wstring*)((byte*)item + offset));

    private static byte Result(int* resultCode, int code)
    {
        *resultCode = code;
        return (byte)(code == Ok ? 1 : 0);
    }

    /// <summary>The index of the item whose id (offset 0) or EFS path (56) is key, or -1.</summary>
    private static int IndexOf(CCommandDispacher* self, int offset, string key)
    {
        // Returns the first match, so duplicate ids or paths shadow later items; a null or empty
        // key never matches, not even an item whose field is empty.
        for (int i = 0; i < Count(self); i++)
            if (!string.IsNullOrEmpty(key) && Field(Item(self, i), offset) == key)
                return i;
        return -1;
    }

    /// <summary>
    /// The id is formatted the same way Decimal normalises ids at load, so an XML id of "007" is
    /// stored as "7" and IndexOfId(7) finds it.
    /// </summary>
    private static int IndexOfId(CCommandDispacher* self, int id) => IndexOf(self, 0, id.ToString(CultureInfo.InvariantCulture));

    private static List<(string name, string type, int count)> Members(XmlAttribute* item)
    {
        var members = new List<(string, string, int)>();
        // The member vector sits at +84 in the item; each member is 84 bytes holding name, type
        // and count as wstrings, and the count is parsed back from text.
        XmlNvMemberVector* vector = (XmlNvMemberVector*)((byte*)item + 84);
        byte* member = (byte*)*(int*)((byte*)vector + 4);
        for (uint i = 0; i < XmlNvMemberCount(vector); i++, member += 84)
            members.Add((Field(member, 0), Field(member, 28), int.Parse(Field(member, 56), CultureInfo.InvariantCulture)));
        return members;
    }

    /// <summary>The item's elements in order: each member's name and type index, count times.</summary>
    private static List<(string name, int type)> Elements(XmlAttribute* item)
    {
        var elements = new List<(string, int)>();
        foreach (var (name, type, count) in Members(item))
            elements.AddRange(Enumerable.Repeat((name, Array.IndexOf(Types, type)), count));
        return elements;
    }

    private static int Width(int type) => 1 << (type / 2);

    /// <summary>
    /// For the a:uint16[2], b:int8[1] example this is 2 + 2 + 1 = 5 bytes, the exact length every
    /// value setter in this file requires or produces.
    /// </summary>
    private static int SizeOf(XmlAttribute* item) => Elements(item).Sum(e => Width(e.type));

    private static string Definition(XmlAttribute* item)
    {
        // Gives text such as "10,name,,a:uint16[2],b:int8[1]": id, name, EFS path, then one
        // name:type[count] entry per member.
        var text = new StringBuilder(Field(item, 0) + "," + Field(item, 28) + "," + Field(item, 56));
        foreach (var (name, type, count) in Members(item))
            text.Append(CultureInfo.InvariantCulture, $",{name}:{type}[{count}]");
        return text.ToString();
    }

    /// <summary>The value string: encoding 0 decimal, 1 hex with 0x; mapping 0 "v v", 1 "m=v m=v".</summary>
    private static string Format(XmlAttribute* item, byte[] data, int mapping, int encoding)
    {
        var parts = new List<string>();
        int offset = 0;
        foreach (var (name, type) in Elements(item))
        {
            int bits = 8 * Width(type);
            ulong raw = 0;
            // Assembles each element from its bytes, highest offset first, so the stored bytes 34
            // 12 for a uint16 give 0x1234 = 4660.
            for (int b = bits / 8 - 1; b >= 0; b--)
                raw = raw << 8 | data[offset + b];
            offset += bits / 8;
            string text = encoding == 1 ? "0x" + raw.ToString("X", CultureInfo.InvariantCulture)
                : type % 2 == 1 ? raw.ToString(CultureInfo.InvariantCulture)
                : ((long)raw << (64 - bits) >> (64 - bits)).ToString(CultureInfo.InvariantCulture);
            parts.Add(mapping == 1 ? name + "=" + text : text);
        }
        // Elements are joined by single spaces, for example "a=4660 a=0 b=-1" with mapping 1.
        return string.Join(" ", parts);
    }

    /// <summary>Parses a value string of the form Format gives; null when it does not fit the item.</summary>
    private static byte[] Parse(XmlAttribute* item, string text, int mapping, int encoding)
    {
        var elements = Elements(item);
        // A null separator array splits on any whitespace, and dropping empty entries tolerates
        // repeated spaces; the token count must then equal the element count exactly.
        string[] tokens = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if ((uint)mapping > 1 || (uint)encoding > 1 || tokens.Length != elements.Count)
            return null;
        var data = new List<byte>();
        for (int i = 0; i < tokens.Length; i++)
        {
            var (name, type) = elements[i];
            string token = tokens[i];
            // With mapping 1 every token must carry its element's name, in element order; "b=1
            // a=2" is rejected when a comes first.
            if (mapping == 1 && !token.StartsWith(name + "=", StringComparison.Ordinal))
                return null;
            token = mapping == 1 ? token.Substring(name.Length + 1) : token;
            int bits = 8 * Width(type);
            ulong raw = 0;
            bool parsed;
            // Hex tokens need a 0x or 0X prefix and are taken as unsigned bit patterns, so 0xFF is
            // accepted for an int8 and stored as -1.
            if (encoding == 1)
                parsed = token.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                    && ulong.TryParse(token.AsSpan(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out raw);
            else if (type % 2 == 1)
                parsed = ulong.TryParse(token, NumberStyles.None, CultureInfo.InvariantCulture, out raw);
            else
            {
                // The shift keeps only values that fit the signed width: for int8, -128 >> 7 = -1
                // and 127 >> 7 = 0 pass, while 128 >> 7 = 1 and -129 >> 7 = -2 fail.
                parsed = long.TryParse(token, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long signed)
                    && signed >> (bits - 1) is 0 or -1;
                // Masks to the element's width so that negatives become their two's-complement
                // bytes; -1 as int8 becomes 0xFF.
                raw = (ulong)signed & ulong.MaxValue >> (64 - bits);
            }
            // The bits < 64 guard is needed because C# masks a ulong shift count to 6 bits, so raw
            // >> 64 would return raw instead of 0. For 16 bits, 65536 >> 16 = 1 is rejected.
            if (!parsed || bits < 64 && raw >> bits != 0)
                return null;
            // Writes low byte first, the same order that Format reads.
            for (int b = 0; b < bits / 8; b++)
                data.Add((byte)(raw >> 8 * b));
        }
        return data.ToArray();
    }

    /// <summary>
    /// The length comes from TextLength, not from a terminator, so zero bytes inside a value are
    /// kept.
    /// </summary>
    private static byte[] GetValue(CCommandDispacher* self, int index) =>
        new ReadOnlySpan<byte>(TextCStr(Value(self, index)), (int)TextLength(Value(self, index))).ToArray();

    private static void SetValue(CCommandDispacher* self, int index, ReadOnlySpan<byte> data)
    {
        // The buffer pointer is taken after ResizeText, so the copy targets the buffer as it
        // stands once resized.
        ResizeText(Value(self, index), (uint)data.Length);
        data.CopyTo(new Span<byte>(TextCStr(Value(self, index)), data.Length));
    }

    /// <summary>Copies NUL-terminated ASCII when it fits *size bytes; *size gets the bytes written or needed.</summary>
    private static byte Put(string text, sbyte* buffer, int* size, int* resultCode)
    {
        // The terminator counts, so "1 2" needs 4 bytes. *size is overwritten whether the text
        // fits or not, so a buffer of 3 gets TooSmall and *size = 4.
        bool fits = text.Length + 1 <= *size;
        *size = text.Length + 1;
        if (!fits)
            return Result(resultCode, TooSmall);
        // Encoding.ASCII replaces non-ASCII characters with '?', keeping one byte per character so
        // the length check holds.
        Encoding.ASCII.GetBytes(text, new Span<byte>(buffer, text.Length));
        buffer[text.Length] = 0;
        return Result(resultCode, Ok);
    }

    /// <summary>CheckFileExists on a path: a missing file throws with its name.</summary>
    private static void CheckFile(CCommandDispacher* self, string path)
    {
        // A temporary native string carries the path; the finally block destroys it even when
        // CheckFileExists throws. A null path is passed as "".
        std.@string name = default;
        SetText(&name, path ?? "");
        try
        {
            CheckFileExists(self, &name);
        }
        finally
        {
            DestroyText(&name);
        }
    }

    /// <summary>The NvItem elements of an XML file with the given root; throws when it is malformed.</summary>
    private static List<XElement> ReadItems(string path, string root)
    {
        // XDocument.Load throws on a missing or malformed file; only direct NvItem children of the
        // root are returned.
        XElement element = XDocument.Load(path).Root;
        if (element.Name != root)
            throw new FormatException(path + ": the root element is not " + root);
        return element.Elements("NvItem").ToList();
    }

    /// <summary>
    /// int.Parse accepts surrounding whitespace and a sign, so " +042 " becomes "42"; non-numeric
    /// text throws, which the callers turn into BadFile.
    /// </summary>
    private static string Decimal(string id) => int.Parse(id, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);

    /// <summary>An item's key in a file: (0, id as decimal text) or (56, EFS path).</summary>
    private static (int offset, string key) Key(XElement item)
    {
        // When an element has both attributes, the id wins and the EFS path is ignored.
        string id = (string)item.Attribute("id");
        if (id != null)
            return (0, Decimal(id));
        return (56, (string)item.Attribute("efsPath") ?? throw new FormatException("an NvItem has no id or efsPath: " + item));
    }

    private static (string id, string name, string efsPath, (string name, string type, int count)[] members) ReadDefinition(XElement item)
    {
        string id = (string)item.Attribute("id");
        // Missing name or efsPath attributes become empty strings; members keep document order.
        return (id == null ? "" : Decimal(id), (string)item.Attribute("name") ?? "", (string)item.Attribute("efsPath") ?? "",
            item.Elements("Member").Select(ReadMember).ToArray());
    }

    private static (string name, string type, int count) ReadMember(XElement member)
    {
        // A missing count means 1; the type must match an entry of Types exactly, case included,
        // and a missing type fails that check.
        string type = (string)member.Attribute("type");
        int count = int.Parse((string)member.Attribute("count") ?? "1", CultureInfo.InvariantCulture);
        if (Array.IndexOf(Types, type) < 0 || count < 1)
            throw new FormatException("a Member has an unknown type or a count below 1: " + member);
        return ((string)member.Attribute("name") ?? "", type, count);
    }

    // Definitions

    public static byte QMSL_Cmd_NV_LoadNVDefinitionFile(CCommandDispacher* self, string path, int* iNumOfNVItemValuesLoaded, int* iResultCode)
    {
        *iNumOfNVItemValuesLoaded = 0;
        // CheckFile runs outside the try, so its exception reaches the caller instead of becoming
        // BadFile.
        CheckFile(self, path);
        List<(string id, string name, string efsPath, (string name, string type, int count)[] members)> items;
        try
        {
            // The whole file is parsed before anything is changed, so a BadFile result leaves the
            // existing definitions and values as they were.
            items = ReadItems(path, "NvDefinitions").Select(ReadDefinition).ToList();
        }
        catch (Exception)
        {
            return Result(iResultCode, BadFile);
        }
        // Old definitions and all values go before the new ones are built; an empty file therefore
        // leaves no definitions at all.
        QMSL_Cmd_NV_ClearNVDefinition(self);
        if (items.Count == 0)
            return Result(iResultCode, Ok);
        // One block of 100 bytes per item; first, last and end pointers are set, and last then
        // advances by 100 as each item is filled.
        int first = (int)@new((uint)items.Count * 100u);
        *(int*)((byte*)self + 528500) = first;
        *(int*)((byte*)self + 528504) = first;
        *(int*)((byte*)self + 528508) = first + items.Count * 100;
        foreach (var (id, name, efsPath, members) in items)
        {
            // The arena hands out zeroed memory, which is an empty wstring and an empty vector.
            XmlAttribute* item = (XmlAttribute*)*(int*)((byte*)self + 528504);
            SetWText((std.wstring*)item, id);
            SetWText((std.wstring*)((byte*)item + 28), name);
            SetWText((std.wstring*)((byte*)item + 56), efsPath);
            XmlNvMemberVector* vector = (XmlNvMemberVector*)((byte*)item + 84);
            // Members are written only when AllocateXmlNvMembers returns true; otherwise the item
            // keeps an empty member list and a size of 0.
            if (AllocateXmlNvMembers(vector, (uint)members.Length))
                foreach (var member in members)
                {
                    // The member vector's last pointer (+8) is the write position, advanced by one
                    // 84-byte member after each fill.
                    std.wstring* last = (std.wstring*)*(int*)((byte*)vector + 8);
                    SetWText(last, member.name);
                    SetWText((std.wstring*)((byte*)last + 28), member.type);
                    SetWText((std.wstring*)((byte*)last + 56), member.count.ToString(CultureInfo.InvariantCulture));
                    *(int*)((byte*)vector + 8) += 84;
                }
            *(int*)((byte*)self + 528504) += 100;
        }
        *(int*)((byte*)self + 528516) = (int)@new((uint)items.Count * 28u);
        *(int*)((byte*)self + 528520) = items.Count;
        *iNumOfNVItemValuesLoaded = items.Count;
        return Result(iResultCode, Ok);
    }

    public static byte QMSL_Cmd_NV_GetNumOfNVDefinition(CCommandDispacher* self, int* iNumOfNVItemValuesLoaded)
    {
        *iNumOfNVItemValuesLoaded = Count(self);
        // Always succeeds; with nothing loaded the count is 0.
        return 1;
    }

    public static byte QMSL_Cmd_NV_GetNVDefinitionByIndex(CCommandDispacher* self, int iIndex, sbyte* sNVDefinition, int iSizeOfNVDef, int* iResultCode)
    {
        if (!Known(self, iIndex))
            return Result(iResultCode, NotDefined);
        // The size is passed by value, so the length that Put writes back stays inside this call.
        return Put(Definition(Item(self, iIndex)), sNVDefinition, &iSizeOfNVDef, iResultCode);
    }

    public static byte QMSL_Cmd_NV_GetNVDefinitionByEFSPath(CCommandDispacher* self, string sEFSPath, sbyte* sNVDefinition, int iSizeOfNVDef, int* iResultCode) =>
        QMSL_Cmd_NV_GetNVDefinitionByIndex(self, IndexOf(self, 56, sEFSPath), sNVDefinition, iSizeOfNVDef, iResultCode);

    public static byte QMSL_Cmd_NV_GetAllEFSPathNames(CCommandDispacher* self, ArrayList pArrayList)
    {
        // Adds only non-empty paths, in definition order; items that are keyed by id alone are
        // left out.
        for (int i = 0; i < Count(self); i++)
            if (Field(Item(self, i), 56).Length > 0)
                pArrayList.Add(Field(Item(self, i), 56));
        return 1;
    }

    /// <summary>Drops the definitions and with them the values.</summary>
    public static byte QMSL_Cmd_NV_ClearNVDefinition(CCommandDispacher* self)
    {
        // Values are destroyed first, while their array pointer and count are still valid; after
        // that the array is freed and both fields are zeroed, so a second clear destroys nothing.
        QMSL_Cmd_NV_ClearNVValues(self);
        delete((void*)*(int*)((byte*)self + 528516));
        *(int*)((byte*)self + 528516) = 0;
        *(int*)((byte*)self + 528520) = 0;
        ResetXmlNvDef((XmlAttributeDefinition*)((byte*)self + 528496));
        return 1;
    }

    // Values in memory

    public static byte QMSL_Cmd_NV_GetNVValueStringByIndex(CCommandDispacher* self, int iIndex, sbyte* iNVValueStrBuffer, int* iSzOfStrBuffer, int iMapping, int iEncoding, int* iResultCode)
    {
        // Checks run in this order: undefined index, missing value, then a mapping or encoding
        // outside 0..1, which is reported as NoFit.
        if (!Known(self, iIndex))
            return Result(iResultCode, NotDefined);
        if (!HasValue(self, iIndex))
            return Result(iResultCode, NoValue);
        if ((uint)iMapping > 1 || (uint)iEncoding > 1)
            return Result(iResultCode, NoFit);
        return Put(Format(Item(self, iIndex), GetValue(self, iIndex), iMapping, iEncoding), iNVValueStrBuffer, iSzOfStrBuffer, iResultCode);
    }

    public static byte QMSL_Cmd_NV_GetNVValueStringByNVID(CCommandDispacher* self, int iNVID, sbyte* iNVValueStrBuffer, int* iSzOfStrBuffer, int iMapping, int iEncoding, int* iResultCode) =>
        QMSL_Cmd_NV_GetNVValueStringByIndex(self, IndexOfId(self, iNVID), iNVValueStrBuffer, iSzOfStrBuffer, iMapping, iEncoding, iResultCode);

    public static byte QMSL_Cmd_NV_GetEFSValueStringByEFSPath(CCommandDispacher* self, string sEFSPath, sbyte* iEFSValueStrBuffer, int* iSzOfStrBuffer, int Mapping, int iEncoding, int* iResult) =>
        QMSL_Cmd_NV_GetNVValueStringByIndex(self, IndexOf(self, 56, sEFSPath), iEFSValueStrBuffer, iSzOfStrBuffer, Mapping, iEncoding, iResult);

    public static byte QMSL_Cmd_NV_SetNVValueStringByIndex(CCommandDispacher* self, int iIndex, sbyte* iNVValueStr, int iMapping, int iEncoding, int* iResultCode)
    {
        if (!Known(self, iIndex))
            return Result(iResultCode, NotDefined);
        // A string that does not fit the item returns NoFit before SetValue, so the previous value
        // stays.
        byte[] data = Parse(Item(self, iIndex), new string(iNVValueStr), iMapping, iEncoding);
        if (data == null)
            return Result(iResultCode, NoFit);
        SetValue(self, iIndex, data);
        return Result(iResultCode, Ok);
    }

    public static byte QMSL_Cmd_NV_SetNVValueStringByNVID(CCommandDispacher* self, int iNVId, sbyte* iNVValueStr, int iMapping, int iEncoding, int* iResultCode) =>
        QMSL_Cmd_NV_SetNVValueStringByIndex(self, IndexOfId(self, iNVId), iNVValueStr, iMapping, iEncoding, iResultCode);

    public static byte QMSL_Cmd_NV_SetEFSValueStringByEFSPath(CCommandDispacher* self, string sEFSPath, sbyte* iEFSValueStrBuffer, int Mapping, int iEncoding, int* iResult) =>
        QMSL_Cmd_NV_SetNVValueStringByIndex(self, IndexOf(self, 56, sEFSPath), iEFSValueStrBuffer, Mapping, iEncoding, iResult);

    public static byte QMSL_Cmd_NV_GetNVValueByteStreamByIndex(CCommandDispacher* self, int iIndex, byte* iNVValueBuffer, int* iSzOfBuffer, int* iResultCode)
    {
        if (!Known(self, iIndex))
            return Result(iResultCode, NotDefined);
        if (!HasValue(self, iIndex))
            return Result(iResultCode, NoValue);
        byte[] data = GetValue(self, iIndex);
        // Reports the value length like Put does, but without a terminator; a 5-byte value with a
        // buffer of 4 gives TooSmall and *iSzOfBuffer = 5.
        bool fits = data.Length <= *iSzOfBuffer;
        *iSzOfBuffer = data.Length;
        if (!fits)
            return Result(iResultCode, TooSmall);
        data.CopyTo(new Span<byte>(iNVValueBuffer, data.Length));
        return Result(iResultCode, Ok);
    }

    public static byte QMSL_Cmd_NV_GetNVValueByteStreamByNVID(CCommandDispacher* self, int iNVId, byte* iNVValueBuffer, int* iSzOfBuffer, int* iResultCode) =>
        QMSL_Cmd_NV_GetNVValueByteStreamByIndex(self, IndexOfId(self, iNVId), iNVValueBuffer, iSzOfBuffer, iResultCode);

    /// <summary>The size must be the item's size.</summary>
    public static byte QMSL_Cmd_NV_SetNVValueByteStreamByIndex(CCommandDispacher* self, int iIndex, byte* iNVValueBuffer, int iSzOfBuffer, int* iResultCode)
    {
        if (!Known(self, iIndex))
            return Result(iResultCode, NotDefined);
        // For an item of a:uint16[2], b:int8[1] only a 5-byte buffer is accepted; for a size-0
        // item an empty buffer is stored, which reads as no value.
        if (iSzOfBuffer != SizeOf(Item(self, iIndex)))
            return Result(iResultCode, NoFit);
        SetValue(self, iIndex, new ReadOnlySpan<byte>(iNVValueBuffer, iSzOfBuffer));
        return Result(iResultCode, Ok);
    }

    public static byte QMSL_Cmd_NV_SetNVValueByteStreamByNVID(CCommandDispacher* self, int iNVId, byte* iNVValueBuffer, int iSzOfBuffer, int* iResultCode) =>
        QMSL_Cmd_NV_SetNVValueByteStreamByIndex(self, IndexOfId(self, iNVId), iNVValueBuffer, iSzOfBuffer, iResultCode);

    public static byte QMSL_Cmd_NV_ClearNVValues(CCommandDispacher* self)
    {
        // Walks the stored slot count rather than Count, so it matches the value array even if the
        // definitions change; the array itself stays allocated.
        for (int i = 0; i < *(int*)((byte*)self + 528520); i++)
            DestroyText(Value(self, i));
        return 1;
    }

    public static byte QMSL_Cmd_NV_ClearNVValueByIndex(CCommandDispacher* self, int iIndex, int* iResultCode)
    {
        if (!Known(self, iIndex))
            return Result(iResultCode, NotDefined);
        DestroyText(Value(self, iIndex));
        return Result(iResultCode, Ok);
    }

    public static byte QMSL_Cmd_NV_ClearNVValueByNVID(CCommandDispacher* self, int iNVId, int* iResultCode) =>
        QMSL_Cmd_NV_ClearNVValueByIndex(self, IndexOfId(self, iNVId), iResultCode);

    // Files: XML source and QCN

    /// <summary>Stores the value of each defined item whose value fits; counts them.</summary>
    public static byte QMSL_Cmd_NV_LoadNVsFromSource(CCommandDispacher* self, string sNV_Src_XML_Path, int* piNumOfNVItemValuesLoaded, int* piResultCode)
    {
        *piNumOfNVItemValuesLoaded = 0;
        // The file is parsed completely before any value is stored, so BadFile stores nothing.
        CheckFile(self, sNV_Src_XML_Path);
        List<((int offset, string key) key, string value)> items;
        try
        {
            // e.Value concatenates all text inside the element, which Parse then splits on
            // whitespace.
            items = ReadItems(sNV_Src_XML_Path, "NvSource").Select(e => (Key(e), e.Value)).ToList();
        }
        catch (Exception)
        {
            return Result(piResultCode, BadFile);
        }
        // Items matching no definition, or whose text Parse rejects, are skipped and the result is
        // still Ok. A duplicated key is stored and counted twice, and the last one wins.
        foreach (var ((offset, key), value) in items)
        {
            int index = IndexOf(self, offset, key);
            // Source files always use plain decimal values without names (mapping 0, encoding 0).
            byte[] data = index < 0 ? null : Parse(Item(self, index), value, 0, 0);
            if (data != null)
            {
                SetValue(self, index, data);
                (*piNumOfNVItemValuesLoaded)++;
            }
        }
        return Result(piResultCode, Ok);
    }

    public static byte QMSL_Cmd_NV_WriteNVsToSource(CCommandDispacher* self, string xmlPath, int* iResultCode)
    {
        var root = new XElement("NvSource");
        for (int i = 0; i < Count(self); i++)
            if (HasValue(self, i))
            {
                XmlAttribute* item = Item(self, i);
                // An item with an id is written by id; any other item is written by efsPath, even
                // an empty one, which IndexOf never matches when the file is loaded again.
                bool byId = Field(item, 0).Length > 0;
                root.Add(new XElement("NvItem", new XAttribute(byId ? "id" : "efsPath", Field(item, byId ? 0 : 56)), Format(item, GetValue(self, i), 0, 0)));
            }
        try
        {
            // The document is built in memory first, so only saving can fail; XElement.Save
            // overwrites an existing file.
            root.Save(xmlPath);
        }
        catch (Exception)
        {
            return Result(iResultCode, BadFile);
        }
        return Result(iResultCode, Ok);
    }

    /// <summary>QCN records: int32 NV id (-1 for an EFS item), int32 path length, UTF-8 path, int32 data length, data.</summary>
    public static byte QMSL_Cmd_NV_LoadNVsFromQCN(CCommandDispacher* self, string qcnPath, int* iNumOfNVItemValuesLoaded, int* iResultCode)
    {
        *iNumOfNVItemValuesLoaded = 0;
        CheckFile(self, qcnPath);
        var records = new List<(int id, string path, byte[] data)>();
        try
        {
            using var reader = new BinaryReader(File.OpenRead(qcnPath));
            // Read fails unless exactly n bytes arrive. A negative length from the file makes
            // ReadBytes throw, and a short length field makes ReadInt32 throw; every failure
            // becomes BadFile.
            byte[] Read(int n) => reader.ReadBytes(n) is var bytes && bytes.Length == n ? bytes : throw new EndOfStreamException(qcnPath + " is truncated");
            // Records are read until the stream ends, and all of them are decoded before any value
            // is stored.
            while (reader.BaseStream.Position < reader.BaseStream.Length)
                records.Add((reader.ReadInt32(), Encoding.UTF8.GetString(Read(reader.ReadInt32())), Read(reader.ReadInt32())));
        }
        catch (Exception)
        {
            return Result(iResultCode, BadFile);
        }
        foreach (var (id, path, data) in records)
        {
            // Id -1 selects lookup by path; any other id is looked up by id, and the path is then
            // ignored.
            int index = id != -1 ? IndexOfId(self, id) : IndexOf(self, 56, path);
            // Records that are empty, undefined or not exactly the item's size are skipped without
            // an error.
            if (index >= 0 && data.Length > 0 && data.Length == SizeOf(Item(self, index)))
            {
                SetValue(self, index, data);
                (*iNumOfNVItemValuesLoaded)++;
            }
        }
        return Result(iResultCode, Ok);
    }

    public static byte QMSL_Cmd_NV_WriteNVsToQCN(CCommandDispacher* self, string sQCN_Path, int* iResultCode)
    {
        var file = new MemoryStream();
        var writer = new BinaryWriter(file);
        for (int i = 0; i < Count(self); i++)
            if (HasValue(self, i))
            {
                string id = Field(Item(self, i), 0);
                byte[] path = Encoding.UTF8.GetBytes(Field(Item(self, i), 56));
                byte[] data = GetValue(self, i);
                // Each record carries the path as well, possibly with length 0; the id is -1 only
                // for items that have no id.
                writer.Write(id.Length > 0 ? int.Parse(id, CultureInfo.InvariantCulture) : -1);
                writer.Write(path.Length);
                writer.Write(path);
                writer.Write(data.Length);
                writer.Write(data);
            }
        try
        {
            // All records are encoded in memory and written in one call, which replaces any
            // existing file.
            File.WriteAllBytes(sQCN_Path, file.ToArray());
        }
        catch (Exception)
        {
            return Result(iResultCode, BadFile);
        }
        return Result(iResultCode, Ok);
    }

    // Filters

    /// <summary>An empty filter passes every item; otherwise one of its keys is the item's id or EFS path.</summary>
    private static bool Passes(CCommandDispacher* self, int filter, XmlAttribute* item)
    {
        WStringVector* keys = (WStringVector*)((byte*)self + filter);
        // Keys are 28-byte wstrings starting at the vector's pointer at +4; one key can match
        // either the item's id or its path.
        for (uint i = 0; i < BufferSize(keys); i++)
        {
            string key = GetWText((std.wstring*)(*(int*)((byte*)keys + 4) + (int)i * 28));
            if (key == Field(item, 0) || key == Field(item, 56))
                return true;
        }
        // A key list with entries but no match rejects the item; only an empty list lets every
        // item through.
        return BufferSize(keys) == 0;
    }

    /// <summary>Adds a filter file's keys: the old keys are copied into a block with room for all.</summary>
    private static byte LoadFilter(CCommandDispacher* self, int filter, string path, int* resultCode)
    {
        CheckFile(self, path);
        List<string> added;
        try
        {
            // Keys are normalised the same way as at load, so an id of "007" in a filter matches
            // the item with id "7".
            added = ReadItems(path, "NvFilter").Select(e => Key(e).key).ToList();
        }
        catch (Exception)
        {
            return Result(resultCode, BadFile);
        }
        WStringVector* keys = (WStringVector*)((byte*)self + filter);
        WStringVector grown = default;
        // Keys are appended, not replaced, and not deduplicated. When AllocateBuffer returns false
        // the list is left as it was and Ok is still returned.
        if (AllocateBuffer(&grown, BufferSize(keys) + (uint)added.Count))
        {
            // Copies the old keys into the new block, then writes the added keys after them; the
            // returned pointer is the first free slot.
            std.wstring* last = InsertRangeAt(&grown, (std.wstring*)*(int*)((byte*)keys + 4), (std.wstring*)*(int*)((byte*)keys + 8), (std.wstring*)*(int*)((byte*)&grown + 4));
            foreach (string key in added)
            {
                SetWText(last, key);
                last = (std.wstring*)((byte*)last + 28);
            }
            *(int*)((byte*)&grown + 8) = (int)last;
            // The old storage is cleared before the new vector is copied over it, so the list owns
            // only the grown block.
            ClearBuffer(keys);
            *keys = grown;
        }
        return Result(resultCode, Ok);
    }

    public static byte QMSL_Cmd_NV_LoadReadFilter(CCommandDispacher* self, string sFilter_XML_Path, int* iResultCode) =>
        LoadFilter(self, ReadFilter, sFilter_XML_Path, iResultCode);

    public static byte QMSL_Cmd_NV_LoadWriteFilter(CCommandDispacher* self, string sFilter_XML_Path, int* iResultCode) =>
        LoadFilter(self, WriteFilter, sFilter_XML_Path, iResultCode);

    public static byte QMSL_Cmd_NV_ClearReadFilters(CCommandDispacher* self)
    {
        // An empty read filter lets every item through in QMSL_Cmd_NV_LoadNVsFromMobile.
        ClearBuffer((WStringVector*)((byte*)self + ReadFilter));
        return 1;
    }

    public static byte QMSL_Cmd_NV_ClearWriteFilters(CCommandDispacher* self)
    {
        ClearBuffer((WStringVector*)((byte*)self + WriteFilter));
        return 1;
    }

    // The phone

    /// <summary>Reads or writes one item on a phone: by NV id when it has one, else by EFS path.</summary>
    private static bool Transfer(void* phone, XmlAttribute* item, byte* data, int* size, bool write)
    {
        // For items with an id the EFS path is never used; for reads, *size goes in as the buffer
        // length and comes back as the length the phone gave.
        string id = Field(item, 0);
        if (id.Length > 0)
        {
            int nvId = int.Parse(id, CultureInfo.InvariantCulture);
            return (write ? QLIB_WriteNVItem(phone, nvId, data, *size) : QLIB_ReadNVItem(phone, nvId, data, size)) != 0;
        }
        std.@string path = default;
        // The EFS path is narrowed to a temporary string that is destroyed after the call,
        // whatever its result.
        wstring2string(&path, (std.wstring*)((byte*)item + 56));
        byte ok = write ? QLIB_WriteEFSFile(phone, TextCStr(&path), data, *size) : QLIB_ReadEFSFile(phone, TextCStr(&path), data, size);
        DestroyText(&path);
        return ok != 0;
    }

    private static bool WriteItem(CCommandDispacher* self, int index)
    {
        byte[] data = GetValue(self, index);
        int size = data.Length;
        fixed (byte* p = data)
            return Transfer((void*)*(int*)self, Item(self, index), p, &size, true);
    }

    /// <summary>Reads every defined item that passes the read filter; items the phone does not hold are skipped.</summary>
    public static byte QMSL_Cmd_NV_LoadNVsFromMobile(CCommandDispacher* self, int* iNumOfNVItemValuesLoaded, int* iResultCode)
    {
        *iNumOfNVItemValuesLoaded = 0;
        // A zero handle means no phone is bound; nothing is read and the count stays 0.
        if (*(int*)self == 0)
            return Result(iResultCode, NoPhone);
        for (int i = 0; i < Count(self); i++)
        {
            XmlAttribute* item = Item(self, i);
            // The buffer is exactly the item's size, and a read counts only if the phone returns
            // that same size.
            byte[] data = new byte[SizeOf(item)];
            int size = data.Length;
            bool read;
            fixed (byte* p = data)
                read = size > 0 && Passes(self, ReadFilter, item) && Transfer((void*)*(int*)self, item, p, &size, false) && size == data.Length;
            if (read)
            {
                SetValue(self, i, data);
                (*iNumOfNVItemValuesLoaded)++;
            }
        }
        return Result(iResultCode, Ok);
    }

    /// <summary>Writes every valued item that passes the write filter; stops at the first refusal.</summary>
    public static byte QMSL_Cmd_NV_WriteNVsToMobile(CCommandDispacher* self, int* iResultCode)
    {
        // Items are written in definition order; writes completed before a refusal are kept.
        if (*(int*)self == 0)
            return Result(iResultCode, NoPhone);
        for (int i = 0; i < Count(self); i++)
            if (HasValue(self, i) && Passes(self, WriteFilter, Item(self, i)) && !WriteItem(self, i))
                return Result(iResultCode, NoPhone);
        return Result(iResultCode, Ok);
    }

    public static byte QMSL_Cmd_NV_WriteNVItemToMobileByIndex(CCommandDispacher* self, int iIndex, int* iResultCode)
    {
        // The phone is checked before the index; the write filter is not applied to a single-item
        // write, and a refused write is reported as NoPhone.
        if (*(int*)self == 0)
            return Result(iResultCode, NoPhone);
        if (!Known(self, iIndex))
            return Result(iResultCode, NotDefined);
        if (!HasValue(self, iIndex))
            return Result(iResultCode, NoValue);
        return Result(iResultCode, WriteItem(self, iIndex) ? Ok : NoPhone);
    }

    /// <summary>
    /// An id with no definition gives -1, reported as NotDefined unless no phone is bound.
    /// </summary>
    public static byte QMSL_Cmd_NV_WriteNVItemToMobileByNVID(CCommandDispacher* self, int iNVId, int* iResultCode) =>
        QMSL_Cmd_NV_WriteNVItemToMobileByIndex(self, IndexOfId(self, iNVId), iResultCode);

    /// <summary>
    /// The path is matched against the definitions' EFS paths; an empty path never matches.
    /// </summary>
    public static byte QMSL_Cmd_NV_WriteEFSItemToMobile(CCommandDispacher* self, string sEFSPath, int* iResultCode) =>
        QMSL_Cmd_NV_WriteNVItemToMobileByIndex(self, IndexOf(self, 56, sEFSPath), iResultCode);
}
