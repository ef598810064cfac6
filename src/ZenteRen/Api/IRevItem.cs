/*
 * Describes an item identified by BMZ, Gruppe and Melder numbers plus a type and a media key. It
 * carries settable note data, flags, a check percentage, and test-mode and fire flags. Gruppe is
 * unsigned while BMZ and Melder are signed.
 */
namespace ZenteRen.Api
{
    public interface IRevItem
    {
        int BMZ { get; }
        uint Gruppe { get; }
        int Melder { get; }
        int Typ { get; }
        string MediaKey { get; }
        int NoteID { get; set; }
        bool boInTestModeGeschaltetErwarteBestaetigung { get; set; }
        bool boTestModeAktiv { get; set; }
        bool HasNote { get; set; }
        string Note { get; set; }
        bool NoteIsCached { get; set; }
        int[] SettedFlags { get; set; }
        bool boRevFeuer { get; set; }
        double CheckPercent { get; set; }
        bool ZoneDet0EventReceived { get; set; }
        bool RevFeuer { get; set; }
        bool ControlActivated { get; set; }
        bool TestModeActive { get; set; }
    }
}
