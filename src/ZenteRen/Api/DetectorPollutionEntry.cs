namespace ZenteRen.Api
{
    /// <summary>
    /// One detector of the pollution readout. unittyp: 0 unknown, 1 none, 2 percent.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class DetectorPollutionEntry
    {
        public int id;
        public string readoutTime;
        public int bmz;
        public uint gruppe;
        public int melder;
        public int LoopNumber;
        public int DeviceAddress;
        public int DeviceType;
        public int PolDegreeValue;
        public int unittyp;

        public DetectorPollutionEntry()
        {
            readoutTime = string.Empty;
        }
    }
}
