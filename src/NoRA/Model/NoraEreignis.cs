/*
 * Builds event records from the ZenteRen API's Ereignis and EventInfo types, and plain object
 * records with loop and device address. The short NoraEreignis constructors chain into the full
 * one, which fills in the unknown layer and a code name from CodeToString.
 * EventInfoEreignisConverter first builds an event from an EventInfo. FromDetails then overwrites
 * its location and texts from an EventInfoDetail. It fills in the code from the detail category
 * only when the info carried code_anzahl. Equality and hashing of events use type, panel, group,
 * detector and code only.
 */
using ZenteRen;
using System;

namespace NoRA.Model
{
    public class NoraEreignis
    {
        public int Ebene;
        public DeviceType Typ;
        public Codes Code;
        public string Codename;
        public int Zentrale;
        public long Gruppe;
        public int Melder;
        /// <summary>
        /// Starts empty in every constructor; only FromDetails fills it.
        /// </summary>
        public string GruppenText;    // Bereichs/Gruppen-Klartext als Ziel/Ursache
        public string MelderText;     // Melder-Klartext als Ziel/Ursache

        /// <summary>
        /// Uses type DEV_GRPMELD and code code_anzahl, so only the location is known.
        /// </summary>
        public NoraEreignis(int zentrale, long gruppe, int melder)
            : this(DeviceType.DEV_GRPMELD, Codes.code_anzahl, zentrale, gruppe, melder)
        { }
        
        public NoraEreignis(DeviceType typ, Codes code, int zentrale, long gruppe, int melder)
            : this(Constants.LAYER_UNKNOWN, typ, code, Helper.CodeToString.Get(code), zentrale, gruppe, melder, "")
        { }
        
        /// <summary>
        /// The text parameter goes into MelderText, not GruppenText.
        /// </summary>
        public NoraEreignis(int ebene, DeviceType typ, Codes code, string codename, int zentrale, long gruppe, int melder, string text)
        {
            Ebene = ebene;
            Typ = typ;
            Code = code;
            Codename = codename;
            Zentrale = zentrale;
            Gruppe = gruppe;
            Melder = melder;
            GruppenText = "";
            MelderText = text;
        }


        public NoraEreignis(ZenteRen.Api.Ereignis ereignis)
            : this(ereignis.Objekt.typ, ereignis.Code, ereignis.Objekt.bmz, ereignis.Objekt.gruppe, ereignis.Objekt.melder)
        { }


        public override string ToString()
        {
            return $"({Typ})[{Code}]{Zentrale}-{Gruppe}/{Melder},\"{GruppenText}\",\"{MelderText}\"";
        }

        /// <summary>
        /// Ebene, Codename and both texts are ignored, so an event built from details can equal one
        /// built from bare info.
        /// </summary>
        public override bool Equals(object obj)
        {
            NoraEreignis other = obj as NoraEreignis;
            if (other == null)
                return false;
            return other.Typ == Typ
                && other.Zentrale == Zentrale
                && other.Gruppe == Gruppe
                && other.Melder == Melder
                && other.Code == Code;
        }

        /// <summary>
        /// Mixes the same five fields that Equals compares, by shifting left eight bits before
        /// adding each one. Events that are equal therefore get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return (((((((((0 << 8) + (ushort)Typ) << 8) + Zentrale) << 8) + (int)Gruppe) << 8) + Melder) << 8) + (byte)Code;
        }
    }


    public class EventInfoEreignisConverter
    {
        public static NoraEreignis FromInfo(ZenteRen.EventInfo info)
        {
            int melder = info.Melder;
            // melder is passed by ref because GetTyp may move its value into the type and reset
            // it.
            DeviceType typ = GetTyp((ushort)info.Typ, ref melder);
            
            return new NoraEreignis(info.LayerId, typ, info.Code, Helper.CodeToString.Get(info.Code), info.BMZ, info.Gruppe, melder, "");
        }


        public static NoraEreignis FromDetails(ZenteRen.EventInfo info, ZenteRen.EventInfoDetail details)
        {
            NoraEreignis result = FromInfo(info);
            // code_anzahl from the info is replaced by a code derived from the detail category;
            // any other code is kept.
            if (result.Code == Codes.code_anzahl)
            {
                result.Code = GetCodeFromDetails(details);
            }
            // Codename always takes the raw category text, even when Code came from the info.
            result.Codename = details.Category;
            result.Zentrale = details.BMZ;
            result.Gruppe = details.Gruppe;
            result.Melder = details.Melder;
            result.GruppenText = details.Text;
            // Same detector text as the objects of the overview.
            result.MelderText = details.FreeText ?? details.Details;
            return result;
        }

        /// <summary>
        /// Raw types below 147, other than 33, collapse to DEV_GRPMELD. Type 33 takes its real type
        /// from the detector number, which becomes 0. Types 147 and up pass through. Example: typ
        /// 33 with melder 150 gives type 150 and melder 0; typ 20 with melder 5 gives DEV_GRPMELD
        /// and melder 5.
        /// </summary>
        private static DeviceType GetTyp(int typ, ref int melder)
        {
            if (typ < 147 && typ != 33)
                typ = (int)DeviceType.DEV_GRPMELD;
            if (typ == 33)
            {
                typ = melder;
                melder = 0;
            }
            return (DeviceType)typ;
        }


        private static Codes GetCode(ZenteRen.EventInfo info)
        {
            if (info.Code != Codes.code_anzahl)
                return info.Code;
            switch (info.LayerId)
            {
                case Constants.LAYER_FIRE:
                    return Codes.feuer;
                case Constants.LAYER_FAULT:
                    return Codes.stoe;
                case Constants.LAYER_DISABLE:
                    return Codes.absch;
                default:
                    return Codes.code_anzahl;
            }
        }


        private static Codes GetCodeFromDetails(ZenteRen.EventInfoDetail details)
        {
            // Matching ignores case, so "Feuer" and "FEUER" both give feuer. Any other category
            // yields code_anzahl.
            switch (details.Category.ToLower())
            {
                case "feuer":
                    return Codes.feuer;
                case "störung":
                    return Codes.stoe;
                case "abschaltung":
                    return Codes.absch;
                case "revision":
                    return Codes.revision;
            }
            return Codes.code_anzahl;
        }
    }

    /// <summary>
    /// Like an event but without code or layer, and with loop and device address added.
    /// </summary>
    public class NoraObjekt
    {
        public DeviceType Typ;
        public int Zentrale;
        public long Gruppe;
        public int Melder;
        public string GruppenText;    // Bereichs/Gruppen-Klartext als Ziel/Ursache
        public string MelderText;     // Melder-Klartext als Ziel/Ursache
        public int Loop;
        public int DeviceAdresse;

        public NoraObjekt(DeviceType typ, int zentrale, long gruppe, int melder, int loop, int devadr)
        {
            Typ = typ;
            Zentrale = zentrale;
            Gruppe = gruppe;
            Melder = melder;
            Loop = loop;
            DeviceAdresse = devadr;
            GruppenText = string.Empty;
            MelderText = string.Empty;
        }

        /// <summary>
        /// Chains to the base constructor first, then replaces its empty texts.
        /// </summary>
        public NoraObjekt(DeviceType typ, int zentrale, long gruppe, int melder, int loop, int devadr, string grpText, string mldText)
            : this(typ, zentrale, gruppe, melder, loop, devadr)
        {
            GruppenText = grpText;
            MelderText = mldText;
        }

        public override string ToString()
        {
            return $"L {Loop}[{DeviceAdresse}]: ({Typ}){Zentrale}-{Gruppe}/{Melder},\"{GruppenText}\",\"{MelderText}\"";
        }
    }
}
