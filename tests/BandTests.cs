/*
 * Checks CManagedBandHelper's channel and frequency conversions, turnaround constants and RF-mode
 * mapping for band types 0 to 5, and what it returns for bands and channels it does not know.
 * Unvalidated results come from CBandHandler's static functions, whose last argument turns channel
 * validation on or off.
 */
using QDART.bandhelper;
using Xunit;

public class BandTests
{
    [Fact]
    public void Band_FrequenciesAndChannelsOfEachSystem()
    {
        var h = new CManagedBandHelper();

        // CDMA band class 0 and 1: UL channel = DL channel.
        Assert.Equal(873.0, h.CalculateDLFrequency(0, 100));
        // Band class 0 channel 100 is 873.0 MHz down and 828.0 MHz up, 45 MHz apart; the
        // unvalidated call further down puts channel 0 at 870.0.
        Assert.Equal(100, h.CalculateULChan(0, 100));
        Assert.Equal(828.0, h.CalculateULFrequency(0, 100));
        Assert.Equal(1931.25, h.CalculateDLFrequency(1, 25));
        Assert.Equal(-73.0, h.GetTurnaroundConstant(0));
        Assert.Equal(-76.0, h.GetTurnaroundConstant(1));

        // WCDMA band I and V.
        Assert.Equal(2140.0, h.CalculateDLFrequency(2, 10700));
        // Downlink channel 10700 gives 2140.0 MHz, a fifth of the channel number; its uplink
        // channel 9750 is 950 lower and gives 1950.0.
        Assert.Equal(9750, h.CalculateULChan(2, 10700));
        Assert.Equal(10700, h.CalculateDLChan(2, 9750));
        Assert.Equal(1950.0, h.CalculateULFrequency(2, 9750));
        // Band type 3 follows the same fifth-of-channel rule: 4400 gives 880.0, and its uplink
        // channel is 225 lower at 4175.
        Assert.Equal(880.0, h.CalculateDLFrequency(3, 4400));
        Assert.Equal(4175, h.CalculateULChan(3, 4400));
        Assert.Equal(835.0, h.CalculateULFrequency(3, 4175));
        Assert.True(h.IsValidChannel(2, 10562));
        Assert.True(h.IsValidChannel(2, 10838));

        // LTE band 1 and 3.
        Assert.Equal(2140.0, h.CalculateDLFrequency(4, 300));
        // LTE uplink channels here sit 18000 above the downlink ones: 300 becomes 18300 and 1575
        // becomes 19575.
        Assert.Equal(18300, h.CalculateULChan(4, 300));
        Assert.Equal(1950.0, h.CalculateULFrequency(4, 18300));
        Assert.Equal(1842.5, h.CalculateDLFrequency(5, 1575));
        Assert.Equal(19575, h.CalculateULChan(5, 1575));
        Assert.Equal(1575, h.CalculateDLChan(5, 19575));
        Assert.Equal(1747.5, h.CalculateULFrequency(5, 19575));
        Assert.Equal(0.0, h.GetTurnaroundConstant(4));

        // RF mode <-> band type.
        Assert.Equal(3, h.BandTypeToRFMode(2));
        // Band type 2 maps to RF mode 3; the loop checks that mapping band types 0 to 5 to an RF
        // mode and back returns each band type.
        for (int band = 0; band < 6; band++)
            Assert.Equal(band, h.RFModeToBandType(h.BandTypeToRFMode(band)));
    }

    [Fact]
    public void Band_UnknownBandsAndChannelsOutOfRange()
    {
        var h = new CManagedBandHelper();

        // Unknown band.
        Assert.Equal(0.0, h.CalculateDLFrequency(6, 300));
        Assert.Equal(0.0, h.CalculateULFrequency(-1, 300));
        Assert.False(h.IsValidChannel(6, 300));
        Assert.Equal(-1, h.CalculateULChan(6, 300));
        Assert.Equal(-1, h.CalculateDLChan(-1, 300));
        Assert.Equal(-1, h.BandTypeToRFMode(6));
        // RF modes 0 and 7 have no band type.
        Assert.Equal(-1, h.RFModeToBandType(0));
        Assert.Equal(-1, h.RFModeToBandType(7));
        Assert.Equal(0.0, h.GetTurnaroundConstant(9));

        // Channel out of range, validated (the front always validates).
        Assert.False(h.IsValidChannel(2, 5));
        Assert.False(h.IsValidChannel(0, 0));
        Assert.False(h.IsValidChannel(5, 1950));
        Assert.Equal(0.0, h.CalculateDLFrequency(2, 5));
        // 10700 is a downlink channel of band type 2, so it fails both as an uplink channel here
        // and as the uplink input of CalculateDLChan.
        Assert.Equal(0.0, h.CalculateULFrequency(2, 10700));
        Assert.Equal(-1, h.CalculateULChan(2, 5));
        Assert.Equal(-1, h.CalculateDLChan(2, 10700));

        // Without validation the formula applies to any channel; an unknown band still gives 0.
        Assert.Equal(1.0, CBandHandler.QMSL_CalculateDLFrequencyInMHz(2, 5, false));
        Assert.Equal(1.0, CBandHandler.QMSL_CalculateULFrequencyInMHz(2, 5, false));
        Assert.Equal(870.0, CBandHandler.QMSL_CalculateDLFrequencyInMHz(0, 0, false));
        Assert.Equal(0.0, CBandHandler.QMSL_CalculateDLFrequencyInMHz(2, 5, true));
        Assert.Equal(0.0, CBandHandler.QMSL_CalculateDLFrequencyInMHz(6, 300, false));
        Assert.Equal(0.0, CBandHandler.QMSL_CalculateULFrequencyInMHz(6, 300, false));
    }
}
