/*
 * Describes events and ranges of them. EreignisObject addresses one object by bmz, gruppe, melder
 * and device type, and Ereignis pairs such an object with a Codes value, derived from a layer
 * number where one is given. ZustandsBereich holds a Code and a From/To box over those fields and
 * tests events against it with Includes. After ResetState it counts matching events through
 * RegisterEvent to report whether none, some or all addresses of the box are active.
 */
namespace ZenteRen.Api
{
    public class EreignisObject
    {
        public int bmz;
        public long gruppe;
        public int melder;
        public DeviceType typ;

        public EreignisObject() : this(0, 0, 0, DeviceType.DEV_UNKNOWN)
        {
        }

        public EreignisObject(EventInfo info) : this(info.BMZ, info.Gruppe, info.Melder, info.Typ)
        {
        }

        public EreignisObject(int bmz, long gruppe, int melder, DeviceType typ)
        {
            this.bmz = bmz;
            this.gruppe = gruppe;
            this.melder = melder;
            this.typ = typ;
        }

        public static DeviceType GetTyp(int infoMelder)
        {
            // Values at or above DEV_UNKNOWN minus 100 are taken as a device type themselves;
            // anything lower counts as a detector number of a DEV_GRPMELD object, and GetMelder
            // applies the same threshold, returning 0 in the device-type case.
            return infoMelder >= (int)DeviceType.DEV_UNKNOWN - 100 ? (DeviceType)infoMelder : DeviceType.DEV_GRPMELD;
        }

        public static int GetMelder(int infoMelder)
        {
            return infoMelder >= (int)DeviceType.DEV_UNKNOWN - 100 ? 0 : infoMelder;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return string.Format("{0}({1}-{2}/{3})", typ, bmz, gruppe, melder);
        }
    }

    public class Ereignis
    {
        public Codes Code { get; set; }

        public EreignisObject Objekt { get; set; }

        public Ereignis()
        {
        }
        
        public Ereignis(int ebene, EventInfo info)
            : this(ebene, new EreignisObject(info))
        {
        }
        
        public Ereignis(int ebene, EreignisObject obj)
        {
            Code = GetCode(ebene);
            Objekt = obj;
        }

        public Ereignis(Codes code, EreignisObject obj)
        {
            Code = code;
            Objekt = obj;
        }

        private static Codes GetCode(int ebene)
        {
            // Only the three layer constants map to real codes; any other layer falls back to
            // Codes.code_anzahl, the same value a fresh ZustandsBereich carries.
            switch (ebene)
            {
                case Constants.LAYER_FIRE: return Codes.feuer;
                case Constants.LAYER_FAULT: return Codes.stoe;
                case Constants.LAYER_DISABLE: return Codes.absch;
                default: return Codes.code_anzahl;
            }
        }

        public object Clone()
        {
            Ereignis clone = (Ereignis)MemberwiseClone();
            // Objekt must be set here, since it is cloned rather than shared with the source.
            clone.Objekt = (EreignisObject)Objekt.Clone();
            return clone;
        }

        public override string ToString()
        {
            return string.Format("[{0}] {1}", Code, Objekt.ToString());
        }
    }

    public class ZustandsBereich
    {
        public Codes Code { get; set; }
        public EreignisObject From { get; set; }
        public EreignisObject To { get; set; }

        public bool IgnoreMelder { get; set; }

        public ActivityState State { get; set; }
        public string Text { get; set; }

        public ZustandsBereich()
        {
            Code = Codes.code_anzahl;
            From = new EreignisObject();
            To = new EreignisObject();
            State = ActivityState.Inactive;
            Text = string.Empty;
        }

        public bool Includes(Ereignis ereignis)
        {
            // Every bound is inclusive and every field must lie in its range; IgnoreMelder drops
            // only the melder check. Example: From 1-3/0 and To 1-5/0 with IgnoreMelder include
            // event 1-4/7 of the same code and a type in range, but not 1-6/0.
            return Code == ereignis.Code
                && From.typ <= ereignis.Objekt.typ
                && To.typ >= ereignis.Objekt.typ
                && From.bmz <= ereignis.Objekt.bmz
                && To.bmz >= ereignis.Objekt.bmz
                && From.gruppe <= ereignis.Objekt.gruppe
                && To.gruppe >= ereignis.Objekt.gruppe
                && (IgnoreMelder || (From.melder <= ereignis.Objekt.melder  && !(To.melder < ereignis.Objekt.melder)));
        }

        public override string ToString()
        {
            // A non-blank Text replaces the generated range description.
            return string.IsNullOrWhiteSpace(Text)
            ?string.Format("[{0}] {1}({2}-{3}/{4}) - {5}({6}-{7}/{8})", Code, From.typ, From.bmz, From.gruppe, From.melder, To.typ, To.bmz, To.gruppe, To.melder)
            :Text;
        }

        private long m_numEventsInBereich;
        private long m_maxEventsInBereich;

        public enum ActivityState
        {
            Inactive,
            PartiallyActive,
            FullyActive
        }

        public void ResetState()
        {
            // Must run after From and To are set and before RegisterEvent, since it fixes the
            // count that means fully active.
            State = ActivityState.Inactive;
            m_numEventsInBereich = 0;

            // A reversed or equal bound counts as one value. Example: bmz 1..1, gruppe 3..5,
            // melder 0..0 gives 1*3*1 = 3 addresses; the type range is not part of the product.
            long numBmz = To.bmz>From.bmz ? To.bmz-From.bmz : 0; numBmz++;
            long numGrps = To.gruppe>From.gruppe ? To.gruppe-From.gruppe : 0; numGrps++;
            long numMlds = To.melder>From.melder ? To.melder-From.melder : 0; numMlds++;
            m_maxEventsInBereich = numBmz * numGrps * numMlds;
        }

        public bool RegisterEvent(Ereignis ereignis)
        {
            bool inBereich = Includes(ereignis);
            // Every included event raises the counter, a repeated one too.
            if (inBereich)
                m_numEventsInBereich++;

            if (m_numEventsInBereich == 0)
                State = ActivityState.Inactive;
            else if (m_numEventsInBereich == m_maxEventsInBereich)
                State = ActivityState.FullyActive;
            else
                State = ActivityState.PartiallyActive;

            return inBereich;
        }

        public object Clone()
        {
            ZustandsBereich clone = (ZustandsBereich)MemberwiseClone();
            clone.From = (EreignisObject)From.Clone();
            clone.To = (EreignisObject)To.Clone();
            return clone;
        }
    }
}
