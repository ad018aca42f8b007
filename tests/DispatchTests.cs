/*
 * Exercises the command dispatcher: typed arguments queued into a raw CCommandDispacher and read
 * back, and QMSL_CommandCenter calling APIs by name with the arguments queued before them. Phones
 * come from PhoneStandIn, whose attached phones live in static state, so each test attaches the
 * port it uses and disconnects all servers at the end.
 */
using QDART.QMSL_CommandCenter;
using QDART.Stubs;
using Xunit;
using static Module;

public unsafe class DispatchTests
{
    [Fact]
    public void QueuedParametersComeBackInOrderAndResetEmptiesBothLists()
    {
        // The dispatcher is allocated raw; its queued parameter list lies at offset 8.
        CCommandDispacher* d = (CCommandDispacher*)@new((uint)sizeof(CCommandDispacher));
        for (int i = 0; i < 3; i++)
        {
            QueueSByteArg(d, -5);
            QueueByteArg(d, 200);
            QueueShortArg(d, -300);
            QueueUShortArg(d, 60000);
            QueueIntArg(d, -70000);
            QueueUIntArg(d, 4000000000u);
            QueueLongArg(d, -8);
            QueueULongArg(d, 9u);
            QueueDoubleArg(d, 2.5);
        }
        byte[] bytes = { 1, 2, 3 };
        fixed (byte* p = bytes)
            QueueBufferCopy(d, p, 3);
        // The call's arguments are the queue moved to +262188, as APICall moves it.
        memmove((byte*)d + 262188, (byte*)d + 8, 24u);
        new System.Span<byte>((byte*)d + 8, 24).Clear();
        // 27 typed values plus one buffer make 28 arguments.
        Assert.Equal(28, GetCommandCount(d));
        for (int i = 0; i < 3; i++)
        {
            sbyte c; byte uc; short s; ushort us; int n; uint u; int l; uint ul; double x;
            // A typed read returns 0 when the next argument has another type and leaves it in
            // place, so the sbyte read after it still succeeds.
            Assert.Equal(0, TryReadIntArg(d, &n));
            Assert.Equal(1, TryReadSByteArg(d, &c));
            Assert.Equal(1, TryReadByteArg(d, &uc));
            Assert.Equal(1, TryReadShortArg(d, &s));
            Assert.Equal(1, TryReadUShortArg(d, &us));
            Assert.Equal(1, TryReadIntArg(d, &n));
            // The long read likewise fails on the uint argument; long and unsigned long values
            // come back as 32-bit int and uint.
            Assert.Equal(0, TryReadLongArg(d, &l));
            Assert.Equal(1, TryReadUIntArg(d, &u));
            Assert.Equal(1, TryReadLongArg(d, &l));
            Assert.Equal(1, TryReadULongArg(d, &ul));
            Assert.Equal(1, TryReadDoubleArg(d, &x));
            Assert.Equal((-5, 200, -300, 60000, -70000, 4000000000u, -8, 9u, 2.5), (c, uc, s, us, n, u, l, ul, x));
        }
        byte[] read = new byte[3];
        fixed (byte* p = read)
            Assert.Equal(1, TryReadBufferCopy(d, p, 3));
        Assert.Equal(bytes, read);
        double none;
        // All 28 arguments have been consumed, so a further read fails.
        Assert.Equal(0, TryReadDoubleArg(d, &none));

        QueueIntArg(d, 1);
        Assert.Equal(1, ResetCommandDispatcher(d));
        Assert.Equal(0, GetParamsCount((CCmdParams*)((byte*)d + 8)));
        Assert.Equal(0, GetCommandCount(d));
    }

    [Fact]
    public void DispatchRunsKnownApisWithTheirArguments()
    {
        PhoneStandIn.Attach(5);
        var center = new QMSL_CommandCenter();
        Assert.Equal(1, center.APIExists("OpenComPort"));
        Assert.Equal(0, center.APIExists("NoSuchApi"));

        // An unknown name leaves the queue for the next call.
        center.AddParamUnsignedShort(5);
        center.AddParamUnsignedInt(100);
        Assert.Equal(0, center.APICall("NoSuchApi"));
        Assert.Equal(1, center.APICall("OpenComPort"));

        center.AddParamInt(5);
        center.AddParamUnsignedInt(100);
        // An int where OpenComPort takes an unsigned short makes the call fail.
        Assert.Equal(0, center.APICall("OpenComPort"));

        center.AddParamUnsignedShort(5);
        center.AddParamUnsignedInt(100);
        center.Reset();
        // Reset drops the queued arguments, so the call has none and fails.
        Assert.Equal(0, center.APICall("OpenComPort"));
        center.APICall("DisconnectAllServers");
    }

    [Fact]
    public void PhoneConnectsOnlyWhereOneIsAttachedAndDisconnects()
    {
        PhoneStandIn.Attach(5);
        var center = new QMSL_CommandCenter();
        center.AddParamUnsignedShort(6);
        center.AddParamUnsignedInt(100);
        // No phone is attached on port 6, so the connect fails and no phone reports connected.
        Assert.Equal(0, center.APICall("OpenComPort"));
        Assert.Equal(0, center.APICall("IsPhoneConnected"));

        center.AddParamUnsignedShort(5);
        center.AddParamUnsignedInt(100);
        Assert.Equal(1, center.APICall("OpenComPort"));
        Assert.Equal(1, center.APICall("IsPhoneConnected"));
        Assert.Equal(1, center.APICall("DisconnectAllServers"));
        Assert.Equal(0, center.APICall("IsPhoneConnected"));
    }
}
