/*
 * Loads the event history of a connected box in batches into a cache ordered by event id and
 * mirrors it into a list of display elements. It also exposes one page of at most 100 of those
 * elements for binding. GetAllHistoryEvents clears everything and fetches a first batch of 40
 * events. It then keeps requesting 100 events, passing the id of the cache's last entry as fromID,
 * until a batch is empty, a cached id comes back, the token is cancelled or a forced logout
 * occurs. Every batch that adds events rebuilds the visible page, and the Show methods move the
 * page index. PageText and PageTextFontSize raise PropertyChanged for the "page/total" label.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ZenteRen.Api;
using Plugin.Settings.Abstractions;
using XamarinTest;

using Xamarin.Forms;
using System.Threading;

namespace ZenteRen
{
    public class History : INotifyPropertyChanged
    {
        /// <summary>
        /// Size of the visible page and of every follow-up request after the first batch.
        /// </summary>
        private const int ITEMS_PER_PAGE = 100;

        private int m_page = 0;
        /// <summary>
        /// Keyed by event id and ordered by Helper.DescendingComparer; Elements is kept at the same
        /// indices, so both collections stay aligned.
        /// </summary>
        private SortedList<int, ServerBoxHistoryEvent> _historyCache;
        private IrasProject m_proj;
        private ServerBoxApi m_api;
        private string m_pageText;
        private double m_pageTextFontSize;
        /// <summary>
        /// Page that ShownElements was last rebuilt for; UpdateShownElements uses it to skip
        /// needless rebuilds.
        /// </summary>
        private int m_lastpage;

        public event PropertyChangedEventHandler PropertyChanged;

        public TestObservableCollection<HistoryElement> ShownElements { get; set; }
        public List<HistoryElement> Elements { get; set; }

        public History(ServerBoxApi _api)
        {
            m_api = _api;
            m_proj = m_api.Project;
            ShownElements = new TestObservableCollection<HistoryElement>();
            _historyCache = new SortedList<int, ServerBoxHistoryEvent>(new Helper.DescendingComparer());
            Elements = new List<HistoryElement>();
        }


        /// <summary>
        /// async void, so callers cannot await completion and stop it only through the token; it
        /// does nothing when the cache is missing or the API is not connected.
        /// </summary>
        public async void GetAllHistoryEvents(CancellationToken _canceltoken)
        {
            if (_historyCache == null || !m_api.IsConnected)
            {
                return;
            }

            // Starting from empty makes every later duplicate id a sign that paging has reached
            // events already loaded.
            ResetHistory();
            List<ServerBoxHistoryEvent> historyEvents = await GetHistoryEventsRequest(0, 40); ;
            InsertIntoHistoryCache(historyEvents);

            if (_canceltoken.IsCancellationRequested)
            {
                return;
            }

            await Task.Delay(250);

            while ((historyEvents != null && historyEvents.Count > 0) && !_canceltoken.IsCancellationRequested && !m_api.ForcedLogout)
            {
                int fromID = 0;
                if (_historyCache.Values.Count > 0)
                {
                    // The cache's last entry in comparer order decides where the next request
                    // starts; with an empty cache fromID stays 0.
                    fromID = _historyCache.Values[_historyCache.Values.Count - 1].id;
                }

                historyEvents = await GetHistoryEventsRequest(fromID, ITEMS_PER_PAGE);

                // InsertIntoHistoryCache returns false when a batch contains an already cached id,
                // which ends the loop as well as the method.
                if (_canceltoken.IsCancellationRequested ||
                    (!InsertIntoHistoryCache(historyEvents)))
                {
                    return;
                }

                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// Returns false for a null list or at the first event whose id is already cached; events
        /// before it in that batch stay inserted. An exception on any single event is swallowed and
        /// the loop moves on. The shown page is rebuilt only when at least one event was added.
        /// </summary>
        private bool InsertIntoHistoryCache(List<ServerBoxHistoryEvent> events)
        {
            int _insertcount = 0;

            if (events != null)
            {
                foreach (ServerBoxHistoryEvent historyEvent in events)
                {
                    try
                    {
                        if (!_historyCache.ContainsKey(historyEvent.id))
                        {
                            _historyCache.Add(historyEvent.id, historyEvent);
                            // IndexOfValue gives the sorted position of the new event, so its
                            // element goes to the same index; if it sorts third, it is inserted at
                            // index 2.
                            Elements.Insert(_historyCache.IndexOfValue(historyEvent), new HistoryElement(historyEvent));
                            _insertcount++;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch { }


                }

                if (_insertcount > 0)
                {
                    UpdateShownElements();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the history query from fromID, count and the project's export filter, sends it
        /// through WebAccess and returns the parsed events. It returns an empty list, never null,
        /// when the response fails validation or has no history.
        /// </summary>
        private async Task<List<ServerBoxHistoryEvent>> GetHistoryEventsRequest(int startEventId, int count)
        {
            string filterBase64 = "";
            string logFilterJson = Newtonsoft.Json.JsonConvert.SerializeObject(m_proj.HistorySettings.GetExportFilter());
            // Escaped, so '+', '/' and '=' of the Base64 text reach the box unchanged.
            filterBase64 = Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(logFilterJson)));

            // TimeArea, Levels, Objects and EventCodes are always sent empty; only the encoded
            // filter carries the user's selection.
            string url = m_api.Settings.BuildApiUrl(m_api.SessionString) +
                         "History=1&fromID=" + startEventId + "&count=" + count + "&TimeArea={}&Levels=[]&Objects=[]&EventCodes=[]&Filter=" + filterBase64;

            string response = await m_proj.WebAccess.RunCommandAsync(url, 54000, m_api);


            List<ServerBoxHistoryEvent> _events = new List<ServerBoxHistoryEvent>();

            JsonAPIRequestData historyResponse = Json.ConvertAndValidate<JsonAPIRequestData>(response);
            if (historyResponse != null && historyResponse.history != null)
            {
                _events = historyResponse.history;
            }

            return _events;
        }

        /// <summary>
        /// Resets the page to 0 but keeps m_lastpage, so the next UpdateShownElements still
        /// rebuilds when the old page held a full 100 items.
        /// </summary>
        public void ResetHistory()
        {
            _historyCache.Clear();
            Elements.Clear();
            ShownElements.Clear();
            m_page = 0;
        }

        #region ---------- paging ----------

        /// <summary>
        /// Font size follows text length: up to 4 characters, up to 6, or longer map to 12/10/8 on
        /// phones and 20/18/16 elsewhere; "3/12" gives 12 on a phone, "12/130" gives 10.
        /// </summary>
        public String PageText
        {
            get { return m_pageText; }
            set
            {
                if (m_pageText != value)
                {
                    m_pageText = value;

                    if (Device.Idiom == TargetIdiom.Phone)
                    {
                        if (m_pageText.Length <= 4)
                        {
                            PageTextFontSize = 12;
                        }
                        else if (m_pageText.Length <= 6)
                        {
                            PageTextFontSize = 10;
                        }
                        else
                        {
                            PageTextFontSize = 8;
                        }
                    }
                    else
                    {
                        if (m_pageText.Length <= 4)
                        {
                            PageTextFontSize = 20;
                        }
                        else if (m_pageText.Length <= 6)
                        {
                            PageTextFontSize = 18;
                        }
                        else
                        {
                            PageTextFontSize = 16;
                        }
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PageText"));
                }
            }
        }

        public double PageTextFontSize
        {
            get { return m_pageTextFontSize; }
            set
            {
                if (m_pageTextFontSize != value)
                {
                    m_pageTextFontSize = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PageTextFontSize"));
                }
            }
        }

        public void ShowFirst()
        {
            if (m_page != 0)
            {
                m_page = 0;
                UpdateShownElements();
            }
        }

        public void ShowLast()
        {
            // Page count uses ceiling division: 250 elements give (250+99)/100 = 3 pages, so the
            // last page index is 2.
            if (((Elements.Count + ITEMS_PER_PAGE - 1) / ITEMS_PER_PAGE) - 1 > m_page)
            {
                m_page = ((Elements.Count + ITEMS_PER_PAGE - 1) / ITEMS_PER_PAGE) - 1;
                UpdateShownElements();
            }
        }

        public void ShowNext()
        {
            if (((Elements.Count + ITEMS_PER_PAGE - 1) / ITEMS_PER_PAGE) - 1 > m_page)
            {
                m_page++;
                UpdateShownElements();
            }
        }

        public void ShowPrev()
        {
            if (m_page > 0)
            {
                m_page--;
                UpdateShownElements();
            }
        }

        public bool IsLoading { get; set; }

        /// <summary>
        /// PageText is refreshed first so the total stays current even when the rebuild is skipped.
        /// The rebuild is skipped when the page is unchanged and already holds 100 or 101 items, so
        /// new batches do not redraw a full page.
        /// </summary>
        private void UpdateShownElements()
        {
            IsLoading = true;
            this.PageText = (m_page + 1) + "/" + ((Elements.Count + ITEMS_PER_PAGE - 1) / ITEMS_PER_PAGE);

            if (m_lastpage == m_page && (ShownElements.Count == ITEMS_PER_PAGE || ShownElements.Count == ITEMS_PER_PAGE + 1))
            {
                return;
            }
            else
            {
                ShownElements.Clear();
                // Copies indices page*100 up to the lesser of Elements.Count and (page+1)*100;
                // page 2 of 250 elements copies indices 200 to 249.
                for (int i = m_page * ITEMS_PER_PAGE; i < Math.Min(Elements.Count, ((m_page + 1) * ITEMS_PER_PAGE)); i++)
                {
                    ShownElements.Add(Elements[i]);
                }
            }

            m_lastpage = m_page;
            IsLoading = false;
        }


        #endregion

    }

}
