/// <summary>
/// The band table (README "Band helper"), indexed by band type. Frequencies are kept in whole kHz
/// and divided by 1000 once, so that results such as 2140 MHz come out exact.
/// </summary>
internal static class CBandHandler
{
    private readonly struct Band
    {
        public readonly int RfMode, DlFirst, DlLast, StepKHz, DlKHz, DlBase, UlOffset, UlKHz, UlBase, Turnaround;

        // DL MHz = (dlKHz + stepKHz * (N - dlBase)) / 1000; UL channel = N + ulOffset;
        // UL MHz = (ulKHz + stepKHz * (U - ulBase)) / 1000.
        public Band(int rfMode, int dlFirst, int dlLast, int stepKHz, int dlKHz, int dlBase,
            int ulOffset, int ulKHz, int ulBase, int turnaround)
        {
            RfMode = rfMode; DlFirst = dlFirst; DlLast = dlLast; StepKHz = stepKHz; DlKHz = dlKHz; DlBase = dlBase;
            UlOffset = ulOffset; UlKHz = ulKHz; UlBase = ulBase; Turnaround = turnaround;
        }
    }

    private static readonly Band[] Bands =
    {
        new Band(1, 1, 799, 30, 870000, 0, 0, 825000, 0, -73),                // 0: CDMA band class 0
        new Band(2, 0, 1199, 50, 1930000, 0, 0, 1850000, 0, -76),             // 1: CDMA band class 1
        new Band(3, 10562, 10838, 200, 0, 0, -950, 0, 0, 0),                  // 2: WCDMA band I
        new Band(4, 4357, 4458, 200, 0, 0, -225, 0, 0, 0),                    // 3: WCDMA band V
        new Band(5, 0, 599, 100, 2110000, 0, 18000, 1920000, 18000, 0),       // 4: LTE band 1
        new Band(6, 1200, 1949, 100, 1805000, 1200, 18000, 1710000, 19200, 0), // 5: LTE band 3
    };

    private static bool IsBand(int band) => band >= 0 && band < Bands.Length;

    private static bool IsDl(int band, long dlChan) =>
        IsBand(band) && dlChan >= Bands[band].DlFirst && dlChan <= Bands[band].DlLast;

    /// <summary>MHz of a DL channel; 0 for an unknown band, and with validate for an invalid channel.</summary>
    public static double QMSL_CalculateDLFrequencyInMHz(int band, int channel, bool validate)
    {
        if (!IsBand(band) || validate && !IsDl(band, channel)) return 0;
        Band b = Bands[band];
        return (b.DlKHz + (long)b.StepKHz * ((long)channel - b.DlBase)) / 1000.0;
    }

    /// <summary>MHz of an UL channel; 0 for an unknown band, and with validate unless it maps to a valid DL channel.</summary>
    public static double QMSL_CalculateULFrequencyInMHz(int band, int channel, bool validate)
    {
        if (!IsBand(band)) return 0;
        Band b = Bands[band];
        if (validate && !IsDl(band, (long)channel - b.UlOffset)) return 0;
        return (b.UlKHz + (long)b.StepKHz * ((long)channel - b.UlBase)) / 1000.0;
    }

    public static bool QMSL_IsValidChannel(int band, int channel) => IsDl(band, channel);

    public static int QMSL_BandTypeToRFMode(int bandType) => IsBand(bandType) ? Bands[bandType].RfMode : -1;

    public static int QMSL_RFModeToBandType(int rfMode)
    {
        for (int i = 0; i < Bands.Length; i++)
            if (Bands[i].RfMode == rfMode) return i;
        return -1;
    }

    public static int QMSL_CalculateULChan(int band, int dlChan) =>
        IsDl(band, dlChan) ? dlChan + Bands[band].UlOffset : -1;

    public static int QMSL_CalculateDLChan(int band, int ulChan) =>
        IsBand(band) && IsDl(band, (long)ulChan - Bands[band].UlOffset) ? ulChan - Bands[band].UlOffset : -1;

    public static int QMSL_GetTurnaroundConstant(int band) => IsBand(band) ? Bands[band].Turnaround : 0;
}
