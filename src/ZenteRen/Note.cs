namespace ZenteRen
{
    /// <summary>
    /// The note and flags of one object in a maintenance round (flag 1 = not testable, 2 = update
    /// route card). An id of 0 means the note is not stored on the box.
    /// </summary>
    public class Note
    {
        public int bmz;
        public long gruppe;
        public int melder;
        public string text;
        public int[] Flags;
        public int id;
        public int DeviceType;

        public Note()
        {
            text = "";
            Flags = new int[] { };
        }
    }
}
