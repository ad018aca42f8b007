using System;
using System.Collections;
using System.IO;
using System.Text;
using QDART.QMSL_CommandCenter;
using QDART.Stubs;
using Xunit;
using static Module;

public unsafe class NvTests
{
    const ushort Port = 21;
    const string Cal = "/nv/item_files/cal";
    static readonly string Data = Path.Combine(AppContext.BaseDirectory, "data");
    readonly QMSL_CommandCenter cc = new QMSL_CommandCenter();

    public NvTests()
    {
        cc.ResetPhoneHandleForNVItemHandling();
        cc.NV_ClearReadFilters();
        cc.NV_ClearWriteFilters();
        Assert.Equal((1, 0, 3), Load(cc.NV_LoadNVDefinitionFile, "nvdefs.xml"));
    }

    delegate byte LoadCall(string path, int* count, int* resultCode);

    static (byte, int, int) Load(LoadCall call, string file)
    {
        int count = 0, rc = 0;
        // Returns (ok, result code, count), in a different order from the call's arguments.
        byte ok = call(Path.Combine(Data, file), &count, &rc);
        return (ok, rc, count);
    }

    (byte, int) Set(int id, string value, int mapping = 0, int encoding = 0)
    {
        int rc;
        // The value is passed as a NUL-terminated ASCII string.
        fixed (byte* p = Encoding.ASCII.GetBytes(value + "\0"))
            return (cc.NV_SetNVValueStringByNVID(id, (sbyte*)p, mapping, encoding, &rc), rc);
    }

    delegate byte GetCall(sbyte* buffer, int* size, int* resultCode);

    /// <summary>The value string, or "rc{code}:{size}" when the call fails.</summary>
    static string Text(GetCall call, int size = 64)
    {
        // The buffer always holds 64 bytes, but a smaller size can be passed to test a short
        // buffer; on failure the size the call left is reported, for example rc3:9 when "-5 70000"
        // and its NUL need 9 bytes.
        sbyte* buffer = stackalloc sbyte[64];
        int rc;
        return call(buffer, &size, &rc) == 1 ? new string(buffer) : $"rc{rc}:{size}";
    }

    string Get(int id, int mapping = 0, int encoding = 0, int size = 64) =>
        Text((b, n, r) => cc.NV_GetNVValueStringByNVID(id, b, n, mapping, encoding, r), size);

    string Efs(int mapping = 0, int encoding = 0) =>
        Text((b, n, r) => cc.NV_GetEFSValueStringByEFSPath(Cal, b, n, mapping, encoding, r));

    string Values() => $"{Get(10)}|{Get(20)}|{Efs()}";

    void Bind()
    {
        PhoneStandIn.Attach(Port);
        PhoneStandIn.NvItems(Port).Clear();
        PhoneStandIn.EfsFiles(Port).Clear();
        cc.AddParamUnsignedShort(Port);
        cc.AddParamUnsignedInt(0);
        Assert.Equal(1, cc.APICall("OpenComPort"));
        // The port is opened first so the NV engine has a connected phone to bind to.
        cc.SetPhoneHandleForNVItemHandling();
    }

    [Fact]
    public void DefinitionsLoadAndDescribeTheItems()
    {
        sbyte* text = stackalloc sbyte[80];
        int rc, count;
        Assert.Equal(1, cc.NV_GetNVDefinitionByIndex(1, text, 80, &rc));
        // A definition reads as id, name, EFS path, then members as name:type[count]; index 1 is
        // item 20, and the EFS entry has no id.
        Assert.Equal("20,Power,,level:int16[1],gain:uint32[1]", new string(text));
        Assert.Equal(1, cc.NV_GetNVDefinitionByEFSPath(Cal, text, 80, &rc));
        Assert.Equal(",Cal,/nv/item_files/cal,offset:int8[2]", new string(text));
        var paths = new ArrayList();
        cc.NV_GetAllEFSPathNames(paths);
        Assert.Equal(new object[] { Cal }, paths.ToArray());
        cc.NV_ClearNVDefinition();
        cc.NV_GetNumOfNVDefinition(&count);
        Assert.Equal(0, count);
    }

    [Fact]
    public void ValuesReadBackAsSetInEachEncodingAndMapping()
    {
        Assert.Equal((1, 0), Set(20, "-5 70000"));
        // Mapping 1 adds member names and encoding 1 gives hexadecimal: -5 as int16 is 0xFFFB and
        // 70000 is 0x11170.
        Assert.Equal("level=0xFFFB gain=0x11170", Get(20, 1, 1));
        Assert.Equal((1, 0), Set(20, "level=0x7 gain=0x10", 1, 1));
        Assert.Equal("7 16", Get(20));

        byte[] bytes = new byte[8];
        int size = 8, rc;
        fixed (byte* p = bytes)
        {
            Assert.Equal(1, cc.NV_GetNVValueByteStreamByIndex(1, p, &size, &rc));
            // Item 20 as bytes is 7 as a little-endian int16 followed by 16 as a uint32, 6 bytes;
            // writing only its first byte to item 10 gives 7.
            Assert.Equal(new byte[] { 7, 0, 16, 0, 0, 0 }, bytes[..size]);
            Assert.Equal(1, cc.NV_SetNVValueByteStreamByNVID(10, p, 1, &rc));
        }
        Assert.Equal("7", Get(10));

        fixed (byte* p = Encoding.ASCII.GetBytes("offset=-1 offset=2\0"))
            Assert.Equal(1, cc.NV_SetEFSValueStringByEFSPath(Cal, (sbyte*)p, 1, 0, &rc));
        // With mapping 1 an array member repeats its name once per element; int8 -1 reads back as
        // 0xFF.
        Assert.Equal("0xFF 0x2", Efs(0, 1));

        Assert.Equal(1, cc.NV_ClearNVValueByNVID(20, &rc));
        // A cleared item fails with result code 2 and leaves the size at 64.
        Assert.Equal("rc2:64", Get(20));
    }

    [Fact]
    public void ValuesSurviveTheXmlSourceAndQcnFiles()
    {
        Assert.Equal((1, 0, 3), Load(cc.NV_LoadNVsFromSource, "nvsource.xml"));
        // The source file sets item 10 to 3, item 20 to -5 and 70000, and the EFS file to -1 and
        // 2.
        Assert.Equal("3|-5 70000|-1 2", Values());
        string xml = Path.GetTempFileName(), qcn = Path.GetTempFileName();
        int rc;
        Assert.Equal(1, cc.NV_WriteNVsToSource(xml, &rc));
        Assert.Equal(1, cc.NV_WriteNVsToQCN(qcn, &rc));
        cc.NV_ClearNVValues();
        Assert.Equal("rc2:64|rc2:64|rc2:64", Values());
        Assert.Equal((1, 0, 3), Load(cc.NV_LoadNVsFromSource, xml));
        Assert.Equal("3|-5 70000|-1 2", Values());
        cc.NV_ClearNVValues();
        Assert.Equal((1, 0, 3), Load(cc.NV_LoadNVsFromQCN, qcn));
        Assert.Equal("3|-5 70000|-1 2", Values());
    }

    [Fact]
    public void ValuesGoToThePhoneAndComeBack()
    {
        Bind();
        Load(cc.NV_LoadNVsFromSource, "nvsource.xml");
        int rc;
        Assert.Equal(1, cc.NV_WriteNVsToMobile(&rc));
        Assert.Equal(new byte[] { 3 }, PhoneStandIn.NvItems(Port)[10]);
        // The int8 value -1 is stored on the phone as byte 255.
        Assert.Equal(new byte[] { 255, 2 }, PhoneStandIn.EfsFiles(Port)[Cal]);
        cc.NV_ClearNVValues();
        // The path argument is ignored here; all three values come back from the phone.
        Assert.Equal((1, 0, 3), Load((_, n, r) => cc.NV_LoadNVsFromMobile(n, r), ""));
        Assert.Equal("3|-5 70000|-1 2", Values());

        Set(10, "4");
        Assert.Equal(1, cc.NV_WriteNVItemToMobileByNVID(10, &rc));
        Assert.Equal(new byte[] { 4 }, PhoneStandIn.NvItems(Port)[10]);
        PhoneStandIn.EfsFiles(Port).Clear();
        Assert.Equal(1, cc.NV_WriteEFSItemToMobile(Cal, &rc));
        Assert.Equal(1, cc.NV_WriteNVItemToMobileByIndex(2, &rc));
        Assert.Equal(new byte[] { 255, 2 }, PhoneStandIn.EfsFiles(Port)[Cal]);
    }

    [Fact]
    public void FiltersLimitWhatIsReadAndWritten()
    {
        Bind();
        PhoneStandIn.NvItems(Port)[10] = new byte[] { 1 };
        PhoneStandIn.NvItems(Port)[20] = new byte[6];
        PhoneStandIn.EfsFiles(Port)[Cal] = new byte[2];
        // The read filter passes only item 20; the count stays 0 because the lambda does not pass
        // the count pointer.
        Assert.Equal((1, 0, 0), Load((p, _, r) => cc.NV_LoadReadFilter(p, r), "filter-id20.xml"));
        Assert.Equal((1, 0, 1), Load((_, n, r) => cc.NV_LoadNVsFromMobile(n, r), ""));
        // The phone's 6 zero bytes read as "0 0", while item 10 and the EFS file stay without
        // values.
        Assert.Equal("rc2:64|0 0|rc2:64", Values());
        cc.NV_ClearReadFilters();
        Assert.Equal(3, Load((_, n, r) => cc.NV_LoadNVsFromMobile(n, r), "").Item3);

        PhoneStandIn.NvItems(Port).Clear();
        PhoneStandIn.EfsFiles(Port).Clear();
        Load((p, _, r) => cc.NV_LoadWriteFilter(p, r), "filter-cal.xml");
        int rc;
        Assert.Equal(1, cc.NV_WriteNVsToMobile(&rc));
        // The write filter lets only the EFS file through to the phone.
        Assert.Empty(PhoneStandIn.NvItems(Port));
        Assert.Single(PhoneStandIn.EfsFiles(Port));
    }

    [Fact]
    public void ErrorsGiveTheirResultCodes()
    {
        // A missing definition file throws instead of returning a result code, and the message
        // names the file.
        Exception missing = Assert.Throws<Exception>(() => Load(cc.NV_LoadNVDefinitionFile, "missing.xml"));
        Assert.Contains("missing.xml", missing.Message);
        // A source file loaded as a definition file fails with result code 6; unknown item 99
        // below gives code 1.
        Assert.Equal((0, 6, 0), Load(cc.NV_LoadNVDefinitionFile, "nvsource.xml"));
        Assert.Equal("rc1:64", Get(99));
        Set(20, "-5 70000");
        Assert.Equal("rc3:9", Get(20, size: 3));
        // Result code 4 covers the value 256 for item 10, too few values for item 20, and member
        // names out of their defined order.
        Assert.Equal((0, 4), Set(10, "256"));
        Assert.Equal((0, 4), Set(20, "1"));
        Assert.Equal((0, 4), Set(20, "gain=1 level=2", 1));

        int rc;
        Assert.Equal(0, cc.NV_WriteNVsToMobile(&rc));
        // With no phone bound yet, writing to it fails with result code 5.
        Assert.Equal(5, rc);
        Bind();
        PhoneStandIn.NvItems(Port)[10] = new byte[] { 9 };
        Assert.Equal((1, 0, 1), Load((_, n, r) => cc.NV_LoadNVsFromMobile(n, r), ""));
        // Only item 10 is on the phone, so only it loads; item 20 keeps the value set above and
        // the EFS file stays without one.
        Assert.Equal("9|-5 70000|rc2:64", Values());
    }

    [Fact]
    public void WideAndNarrowStringsConvert()
    {
        std.@string narrow = default;
        std.wstring wide = default;
        SetText(&narrow, "A\u00e9z");
        string2wstring(&wide, &narrow);
        Assert.Equal("A\u00e9z", GetWText(&wide));
        SetWText(&wide, "\u00ff\u0100");
        wstring2string(&narrow, &wide);
        Assert.Equal("\u00ff ", GetText(&narrow));
        DestroyText(&narrow);
        DestroyText(&wide);
    }

    static void Fill(XmlNvMemberVector* members, uint capacity, string names)
    {
        AllocateXmlNvMembers(members, capacity);
        foreach (string name in names.Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            // The vector's end pointer is at offset 8 and its begin pointer at offset 4; each
            // member takes 84 bytes and begins with wide strings for name, type and count.
            std.wstring* last = (std.wstring*)*(int*)((byte*)members + 8);
            SetWText(last, name);
            SetWText(last + 1, "uint8");
            SetWText(last + 2, "1");
            *(int*)((byte*)members + 8) += 84;
        }
    }

    static string Names(XmlNvMemberVector* members)
    {
        var names = new string[XmlNvMemberCount(members)];
        for (int i = 0; i < names.Length; i++)
            names[i] = GetWText((std.wstring*)(*(int*)((byte*)members + 4) + i * 84));
        return string.Join(",", names);
    }

    /// <summary>
    /// Shrinking within capacity and growing within capacity keep the same block; growing past
    /// capacity 1 moves to another block, and so does assigning an empty source.
    /// </summary>
    [Theory]
    [InlineData(3, "x,y,z", "a", true)]
    [InlineData(3, "x", "a,b", true)]
    [InlineData(1, "x", "a,b,c", false)]
    [InlineData(2, "x,y", "", false)]
    public void AssignMoContentsCopiesOnEachBranch(uint capacity, string target, string source, bool sameBlock)
    {
        XmlNvMemberVector t = default, s = default;
        Fill(&t, capacity, target);
        Fill(&s, 3, source);
        int block = *(int*)((byte*)&t + 4);
        AssignXmlNvMemberVector(&t, &s);
        // Self-assignment must leave the contents as they were.
        AssignXmlNvMemberVector(&t, &t);
        Assert.Equal(source, Names(&t));
        Assert.Equal(sameBlock, block == *(int*)((byte*)&t + 4));
        ClearXmlNvMemberVector(&t);
        ClearXmlNvMemberVector(&s);
    }
}
