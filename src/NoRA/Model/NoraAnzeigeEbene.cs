/*
 * Holds the Id, Name and Code of one display layer, with unknown-layer defaults.
 */
namespace NoRA.Model
{
    public class NoraAnzeigeEbene
    {
        public int Id { get; set; } = ZenteRen.Constants.LAYER_UNKNOWN;
        public string Name { get; set; } = string.Empty;
        public ZenteRen.Codes Code { get; set; } = ZenteRen.Codes.code_anzahl;
    }
}
