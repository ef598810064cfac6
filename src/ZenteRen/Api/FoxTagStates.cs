/*
 * Serializable request and result shapes for revision and test mode, detector pollution data,
 * generated documents, element info, revision notes and overview entries, plus an export filter
 * and test-mode object lists. Most are plain field bags with constructor defaults. JSONGenDocs
 * adds image properties chosen from its own data, and JSONRevisionOverviewElement adds view state
 * that raises change notifications for binding.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ZenteRen.Api
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    [DebuggerDisplay("{Debdisp}")]
    public class FoxTagStates
    {
        public int id;
        public string FoxTagState;
        public string FoxTagErrorText;
        /// <summary>
        /// Shows id and state in the debugger; id 4 with state X displays as "4 X".
        /// </summary>
        public string Debdisp => id.ToString()+" "+FoxTagState;

        public FoxTagStates()
        {
            // id starts at -1 and both texts empty rather than null.
            id = -1;
            FoxTagState = "";
            FoxTagErrorText = "";
        }
    }

    /// <summary>
    /// Object to send when requesting revision/testmode
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class JSONRevisionRequestData
    {
        public string revModeVersion;
        public List<JSONRevisionEvent> revItems;
        public List<JSONRevisionElementInTest> revTestMode;
        public int FoxTagCount;
        public int FoxTagSendState;

        public JSONRevisionRequestData()
        {
            revModeVersion = string.Empty;
            revItems = new List<JSONRevisionEvent>();
            revTestMode = new List<JSONRevisionElementInTest>();
            // FoxTagCount starts at -1, apart from a real count of zero, and FoxTagSendState at 0;
            // both lists start empty.
            FoxTagCount = -1;
            FoxTagSendState = 0;
        }
    }

    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class JSONDetectorPollutionData
    {
        public string id;
        public int state;

        public List<DetectorPollutionEntry> items;

        public JSONDetectorPollutionData()
        {
            // state keeps its default 0; id and items start empty.
            id = string.Empty;
            items = new List<DetectorPollutionEntry>();
        }
    }

    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class JSONGenDocs
    {
        public int id { get; set; }
        public string UniqDocKey { get; set; }
        public int UserID { get; set; }
        public string DocTyp { get; set; }
        public string Extension { get; set; }
        public string MimeTyp { get; set; }
        public string Date { get; set; }
        public string DownloadName { get; set; }
        public string UserName { get; set; }
        public bool Erasable { get; set; }

        public Xamarin.Forms.ImageSource ImgDownload
        {
            get
            {
                // Always the same download image, independent of the document.
                return XamarinTest.App.GetResourceIMG("download.png");
            }
        }
        public Xamarin.Forms.ImageSource ImgDelete
        {
            get
            {
                // Only erasable documents get the trash-can image; all others get the
                // alltransp.png resource instead.
                if (Erasable == true)
                {
                    return XamarinTest.App.GetResourceIMG("trash_can.png");
                }
                else
                {
                    return XamarinTest.App.GetResourceIMG("alltransp.png");
                }
            }
        }
    }

    public class JSONElementInfo
    {
        public string CamLink { get; set; }
        public string AddDocuments { get; set; }
        public string RelDocuments { get; set; }


        public string mapKey { get; set; }
        public bool extMapKeyUsed { get; set; }
    }

    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class JSONRevisionNoteElement
    {
        public int id { get; set; }
        public int bmz { get; set; }
        public int gruppe { get; set; }
        public int melder { get; set; }
        public string name { get; set; }
        public string text { get; set; }
        public int FlagID { get; set; }
        public int DeviceType { get; set; }
    }

    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class JSONRevisionOverviewElement : System.ComponentModel.INotifyPropertyChanged
    {
        #region JSONRevisionOverviewElement
        public int orderID;

        public string buttonName;

        public int bmz;

        public uint gruppe;

        public int melder;

        public int typ;

        public bool Notes;

        public int[] Flags;
        #endregion JSONRevisionOverviewElement

        /// <summary>
        /// Only boRevFeuer raises this event; the public fields above change without notification,
        /// so bound views update only for that property.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


        #region Anzeigezusatze
        /// <summary>
        /// View state outside the server data region above; starts as true.
        /// </summary>
        public bool boIsCollapsed = true;

        bool m_boRevFeuer;
        public bool boRevFeuer
        {
            get
            {
                return m_boRevFeuer;
            }
            set
            {
                // The event fires only on a real change, so setting the same value twice raises it
                // once.
                if (m_boRevFeuer != value)
                {
                    m_boRevFeuer = value;
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(boRevFeuer)));
                }
            }
        }
        #endregion

        public JSONRevisionOverviewElement()
        {
            buttonName = string.Empty;
            // An empty array rather than null, so code reading Flags can iterate without a null
            // check.
            Flags = new int[0];
        }
    }
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class ExportFilter
    {
        public TimeFilter TimeArea;
        public List<LevelFilter> Levels;
        public List<ObjectFilter> Objects;
        public List<EventFilter> EventCodes;

        public ExportFilter()
        {
            // The time range starts with empty From and To strings and every list empty, so an
            // unused filter still has all members present.
            TimeArea = new TimeFilter();

            Levels = new List<LevelFilter>();
            Objects = new List<ObjectFilter>();
            EventCodes = new List<EventFilter> ();
        }
    }

    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class TimeFilter
    {
        public string From;
        public string To;

        public TimeFilter()
        {
            From = string.Empty;
            To = string.Empty;
        }
    }

    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class LevelFilter
    {
        public int Id;//Stufe
        public int InComing; // 0 - nicht vorhanden, 1 - Vorhanden -> Gekommen
        public int OutGoing; // 0 - nicht vorhanden , 1 - Vorhanden -> Gegangen
    }

    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class ObjectFilter
    {
        public int Bmz;
        public int Gruppe;
        public int Melder;
        public bool InComing;
        public bool OutGoing;
    }

    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class EventFilter
    {
        public int Id;//Events
        public bool InComing;
        public bool OutGoing;
    }


    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class BedienungsObject
    {
        public int BMZ;
        public long Group;
        public int Detector;
        public int Type;
        public bool State;
    }

    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class BedienungTestMode
    {
        public List<BedienungsObject> TestModeObjects;

        public BedienungTestMode()
        {
            // Starts with an empty list so objects can be added at once.
            TestModeObjects = new List<BedienungsObject>();
        }
    }

}
