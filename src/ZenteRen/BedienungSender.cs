using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenteRen.Api;

namespace ZenteRen.IrasBasicCommon.ServerBox
{
    /// <summary>
    /// Sends an operation (command and object range) to the box: one generic operation "C01" per
    /// object of Bereich.From..To.
    /// </summary>
    public class BedienungSender
    {
        private ServerBoxApi m_api;

        public BedienungSender(ServerBoxApi api)
        {
            m_api = api;
        }

        /// <summary>
        /// The range runs over panel, group and detector; an end below its start counts as the
        /// start alone. Returns true only when the box accepted every command.
        /// </summary>
        public async Task<bool> Send(Bedienung bedienung)
        {
            // EinAusBedienung picks its command on each read, so it is read once for the whole
            // range.
            Bedienung.Command befehl = bedienung.Befehl;
            EreignisObject von = bedienung.Bereich.From;
            EreignisObject bis = bedienung.Bereich.To;
            bool result = true;

            for (int bmz = von.bmz; bmz <= Math.Max(von.bmz, bis.bmz); bmz++)
            {
                for (long gruppe = von.gruppe; gruppe <= Math.Max(von.gruppe, bis.gruppe); gruppe++)
                {
                    for (int melder = von.melder; melder <= Math.Max(von.melder, bis.melder); melder++)
                    {
                        // Same fields as the main app's operation: BMZ 2, group 8, detector 2
                        // digits, the type as 4 hex digits.
                        Dictionary<string, string> parameters = new Dictionary<string, string>();
                        parameters.Add("BMZ", String.Format("{0:00}", bmz));
                        parameters.Add("Group", String.Format("{0:00000000}", gruppe));
                        parameters.Add("Detector", String.Format("{0:00}", melder));
                        parameters.Add("Type", String.Format("{0:X4}", (UInt16)von.typ));

                        Log.Write(LogCategory.Api, "C01 " + befehl + " " + bmz + "-" + gruppe + "/" + melder + " " + von.typ);
                        if (!await m_api.ExecuteCommand("C01", String.Format("{0:X2}", (int)befehl), parameters))
                        {
                            result = false;
                        }
                    }
                }
            }
            return result;
        }
    }
}
