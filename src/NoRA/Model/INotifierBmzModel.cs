/*
 * Exposes event data, summary flags, display levels and objects as read-only properties. Three
 * events announce new data, box configuration changes and test status changes, so subscribers know
 * when to read the properties again. ConnectionColor depends on an earlier GetConnectionStatus
 * call, so callers fetch the status text first and read the colour after it.
 */
using ZenteRen;
using System;
using System.Collections.Generic;


namespace NoRA.Model
{
    public interface INotifierBmzModel
    {
        List<NoraEreignis> Ereignisse { get; }
        List<NoraEreignis> CloneEreignisse();
        event EventHandler NewData;
        event EventHandler BoxConfigurationChanged;
        event EventHandler TestStatusChanged;

        bool Sammelfeuer { get; }
        bool Sammelstoerung { get; }
        bool SammelAbschaltung { get; }
        bool SammelTest { get; }

        bool IrasConnected { get; }
        bool BedienungMoeglich { get; }

        bool NORAGUIRangeSupported { get; }
        bool NORASingleDetectorSupport { get; }
        List<NoraAnzeigeEbene> AnzeigeEbenen { get; }
        List<NoraObjekt> AlleObjekte { get; }
        
        string StatusLockImg { get; }

        /// <summary>
        /// Colour of the status text of the last GetConnectionStatus call.
        /// </summary>
        Xamarin.Forms.Color ConnectionColor { get; }
        string GetConnectionStatus();
        void Close();
    }
}
