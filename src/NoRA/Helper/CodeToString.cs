/*
 * Turns a Codes value into the German label shown in the UI. Twelve codes have a written label,
 * and every other value returns the enum's own name through ToString.
 */
using ZenteRen;

namespace NoRA.Helper
{
    public static class CodeToString
    {
        /// <summary>
        /// Returns the label for the twelve handled codes. Any other value gives code.ToString(): a
        /// defined member yields its name (Codes.gas gives "gas"), and an undefined numeric value
        /// cast to Codes yields its number as text.
        /// </summary>
        public static string Get(Codes code)
        {
            switch (code)
            {
                case Codes.feuer:
                    return "Feuer";
                case Codes.stoe:
                    return "Störung";
                case Codes.hinw:
                    return "Hinweis";
                case Codes.absch:
                    return "Abschaltung";
                case Codes.erkund:
                    return "Erkundung";
                case Codes.tech_al:
                    return "Techn. Al.";
                case Codes.einbruch:
                    return "Einbruch";
                case Codes.sabotage:
                    return "Sabotage";
                // The label text does not always echo the member name. Codes.alarm is shown as
                // "Voralarm", and Codes.revision below is shown as "Test".
                case Codes.alarm:
                    return "Voralarm";
                case Codes.ausgeloest:
                    return "Ausgelöst";
                case Codes.feuer_rev:
                    return "Revisionsfeuer";
                case Codes.revision:
                    return "Test";

                // These cases all share the default body, so each returns its member name exactly
                // as written, for example "stoe_bus" or "hauptalarm". To give one of them a label,
                // move it out of this group into its own case with a return above.
                case Codes.In:
                case Codes.res:
                case Codes.reserv:
                case Codes.grp:
                case Codes.ext_u:
                case Codes.ext_s:
                case Codes.int_u:
                case Codes.int_s:
                case Codes.ankunft:
                case Codes.abfahrt:
                case Codes.ntstoe:
                case Codes.ntok:
                case Codes.akkustoe:
                case Codes.akkuok:
                case Codes.meld:
                case Codes.hz:
                case Codes.uz:
                case Codes.ort:
                case Codes.ue_ab:
                case Codes.su_aus:
                case Codes.su_ab:
                case Codes.su_an:
                case Codes.tag:
                case Codes.nacht:
                case Codes.stoe_sys:
                case Codes.stoe_bus:
                case Codes.fw_ruf:
                case Codes.evaku:
                case Codes.pruefbetrieb:
                case Codes.erregt:
                case Codes.ueberfall:
                case Codes.gas:
                case Codes.out_puls:
                case Codes.linie:
                case Codes.g2m_abh:
                case Codes.g2_abh:
                case Codes.m2_abh:
                case Codes.ue_dev:
                case Codes.akku_dev:
                case Codes.netz_dev:
                case Codes.ende:
                case Codes.sync:
                case Codes.erdschl:
                case Codes.alzw:
                case Codes.akust_dev:
                case Codes.ae_dev:
                case Codes.fsd_dev:
                case Codes.ext_bus:
                case Codes.atm:
                case Codes.dkm:
                case Codes.opt_melder:
                case Codes.th_melder:
                case Codes.ion_melder:
                case Codes.diff_melder:
                case Codes.mult_melder:
                case Codes.sprinkler:
                case Codes.stoe_rev:
                case Codes.hauptalarm:
                case Codes.stoe_ue:
                case Codes.stoe_akust:
                case Codes.stoe_tuer:
                case Codes.stoe_loesch:
                case Codes.uhrzeit:
                case Codes.datum:
                case Codes.loesch_dev:
                case Codes.scharf_moegl:
                case Codes.scharf_bereit:
                case Codes.alarm_rev:
                case Codes.tech_al_rev:
                case Codes.priority:
                case Codes.steuer:
                case Codes.ausgel_test:
                case Codes.information:
                case Codes.info_1:
                case Codes.info_2:
                case Codes.info_3:
                case Codes.info_4:
                case Codes.supervision:
                case Codes.supervision_rev:
                case Codes.einbruch_rev:
                case Codes.ueberfall_rev:
                case Codes.sabotage_rev:
                case Codes.code_anzahl:
                // Catches values not listed above, including numbers outside the enum's members,
                // so the method returns a string for any input and throws for none.
                default:
                    return code.ToString();
            }
        }
    }
}
