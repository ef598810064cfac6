/*
 * Carries one reading of the FBF panel as five key flags and seven LED flags, each a plain
 * settable bool. A new instance has every flag false, and the copy constructor takes a
 * field-by-field snapshot of another instance.
 */
using System;

namespace ZenteRen
{
    /// <summary>
    /// Key and LED states of the fire brigade panel (FBF) as the box reports them.
    /// </summary>
    public class FbfLedStateChangeEventArgs : EventArgs
    {
        public bool IsKeyAkkustischeSignaleAb { get; set; }
        public bool IsKeyBmzRueckstellen { get; set; }
        public bool IsKeyBrandfallsteuerungAb { get; set; }
        public bool IsKeyUeAb { get; set; }
        public bool IsKeyUePruefen { get; set; }
        public bool IsLedAkkustischeSignaleAb { get; set; }
        public bool IsLedBetrieb { get; set; }
        public bool IsLedBrandfallsteuerungAb { get; set; }
        public bool IsLedLoeschanlageAusgelöst { get; set; }
        public bool IsLedRuecksetzen { get; set; }
        public bool IsLedUeAb { get; set; }
        public bool IsLedUeAusgeloest { get; set; }

        public FbfLedStateChangeEventArgs()
        {
        }

        /// <summary>
        /// Copies all twelve flags one by one, so later changes to _other do not reach the copy. A
        /// flag added to the class must be added here too, or copies leave it false. A null _other
        /// throws NullReferenceException at the first read.
        /// </summary>
        public FbfLedStateChangeEventArgs(FbfLedStateChangeEventArgs _other)
        {
            IsKeyAkkustischeSignaleAb = _other.IsKeyAkkustischeSignaleAb;
            IsKeyBmzRueckstellen = _other.IsKeyBmzRueckstellen;
            IsKeyBrandfallsteuerungAb = _other.IsKeyBrandfallsteuerungAb;
            IsKeyUeAb = _other.IsKeyUeAb;
            IsKeyUePruefen = _other.IsKeyUePruefen;
            IsLedAkkustischeSignaleAb = _other.IsLedAkkustischeSignaleAb;
            IsLedBetrieb = _other.IsLedBetrieb;
            IsLedBrandfallsteuerungAb = _other.IsLedBrandfallsteuerungAb;
            IsLedLoeschanlageAusgelöst = _other.IsLedLoeschanlageAusgelöst;
            IsLedRuecksetzen = _other.IsLedRuecksetzen;
            IsLedUeAb = _other.IsLedUeAb;
            IsLedUeAusgeloest = _other.IsLedUeAusgeloest;
        }
    }
}
