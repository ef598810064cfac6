/*
 * Int-backed cell identifiers numbered 1 to 8, so the default value 0 matches no named member.
 */
namespace ZenteRen.Api
{
    public enum FBFCellID_e : int
    {
        UEEAusgeloest = 1,
        LoeschanlageAusgeloest = 2,
        BrandfallSteuerungAb = 3,
        AkustischeSignaleAb = 4,
        BMZRueckstellen = 5,
        UEEAb = 6,
        UEENrPruefen = 7,
        BedienfeldInBetrieb = 8
    }
}
