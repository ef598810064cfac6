/*
 * Builds a panel that turns test mode on or off for alarm groups, either for a typed group range
 * or for all groups, and reports progress in a status line. Each button handler cancels the
 * previous run's token and starts runcommand with a new one, so only the latest run keeps sending.
 * runcommand picks the matching group items, sends one command per group and polls that item until
 * its TestModeActive flag matches, stopping on timeout or cancellation. Aborting the header page
 * raises Close.
 */
using ZenteRen;
using ZenteRen.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace XamarinTest.Controls
{
    /// <summary>
    /// Range Test Mode
    /// </summary>
    class RangeTestModeControl : Grid
    {

        XamarinFormsHeaderScrollPage m_headerpage;
        IrasProject m_project;
        Grid m_filtergrid;
        Entry m_EntryFrom;
        Entry m_EntryTo;
        Button m_rangeon;
        Button m_rangeoff;
        Button m_allon;
        Button m_alloff;
        Label m_status;

        const int SEPERATORSIZE = 1;
        /// <summary>
        /// Holds the source for the run in progress. getNextTokenAndCancelLast replaces it on every
        /// button press.
        /// </summary>
        CancellationTokenSource m_canelationtokensource =  new CancellationTokenSource();

        /// <summary>
        /// Raised only when the header page's abort is triggered.
        /// </summary>
        public event EventHandler Close;

        /// <summary>
        /// Puts the header page in the single cell of this grid and places the filter grid in the
        /// header page's scroll view.
        /// </summary>
        public RangeTestModeControl(IrasProject _proj)
        {
            m_project = _proj;          
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            VerticalOptions = LayoutOptions.FillAndExpand;

            var fontcolor = IrasColors.GliederungselementTextcolor;
         
            m_headerpage = new XamarinFormsHeaderScrollPage("","","","","");
            m_headerpage.BackgroundColor = IrasColors.GliederungselementBackground;
            Children.Add(m_headerpage);
            m_headerpage.ShowDelete = false;
            m_headerpage.ShowSave = false;
            m_headerpage.EventHandlerAbort += M_headerpage_Abort; 
            m_headerpage.Title = Txt.Get(Text.RangeTestModeSammeltestmode);
  
            m_filtergrid = new Grid()
            {                
                RowSpacing = 3,
                ColumnSpacing = 3
            };

            m_filtergrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            m_filtergrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Twelve rows, filled in order by the counter i: 0 status, 1 separator (1 px), 2 range
            // caption, 3 from, 4 to, 5 range on, 6 range off, 7 separator (1 px), 8 an empty 25 px
            // gap, 9 all caption, 10 all on, 11 all off.
            m_filtergrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            m_filtergrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
            m_filtergrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            m_filtergrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            m_filtergrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            m_filtergrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            m_filtergrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            m_filtergrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });          
            m_filtergrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) });
            m_filtergrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            m_filtergrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            m_filtergrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });



            // Receives both caption labels through ref. Each addLine call overwrites it, and it is
            // not read afterwards.
            Label temp = new Label();
            m_status = new Label();

            int i = 0;

            XamarinFormCommon.addLine(m_filtergrid,Txt.Get(Text.RangeTestModeStatus), XamarinFormCommon.NormalFont, fontcolor, ref m_status, i++, "multiselect_status");
            m_status.Text = Txt.Get(Text.RangeTestModeBereit);
            XamarinFormCommon.createSeperator(m_filtergrid, i++);
            
            XamarinFormCommon.addLine(m_filtergrid,Txt.Get(Text.RangeTestModeBereich), XamarinFormCommon.NormalFont, fontcolor, ref temp, i++,"");
            XamarinFormCommon.addEntry(m_filtergrid, Txt.Get(Text.RangeTestModeGruppeVon), XamarinFormCommon.NormalFont, fontcolor, ref m_EntryFrom,"multiselect_entryfrom",false ,i++);
            XamarinFormCommon.addEntry(m_filtergrid, Txt.Get(Text.RangeTestModeGruppeBis), XamarinFormCommon.NormalFont, fontcolor, ref m_EntryTo, "multiselect_entryto", false, i++);
            // The numeric keyboard does not stop other text being entered, so the range handlers
            // parse the entries again with TryParse.
            m_EntryFrom.Keyboard = Keyboard.Numeric;
            m_EntryTo.Keyboard =  Keyboard.Numeric;

            m_rangeon = XamarinFormCommon.addButton(m_filtergrid, Txt.Get(Text.RangeTestModeTestbetriebEin), "multiselect_buttonrangeon", XamarinFormCommon.NormalFont, i++);
            m_rangeon.Clicked += M_rangeon_Clicked;
            m_rangeoff = XamarinFormCommon.addButton(m_filtergrid, Txt.Get(Text.RangeTestModeTestbetriebAus), "multiselect_buttonrangeoff", XamarinFormCommon.NormalFont, i++);
            m_rangeoff.Clicked += M_rangeoff_Clicked;
            XamarinFormCommon.createSeperator(m_filtergrid, i++);
            // Skips row 8 so that the 25 px row stays empty as a gap.
            i++;
            XamarinFormCommon.addLine(m_filtergrid, Txt.Get(Text.RangeTestModeAlle), XamarinFormCommon.NormalFont, fontcolor, ref temp, i++,"");
            m_allon = XamarinFormCommon.addButton(m_filtergrid, Txt.Get(Text.RangeTestModeTestBetriebAlleEin), "multiselect_buttonallon", XamarinFormCommon.NormalFont, i++);
            m_allon.Clicked += M_allon_Clicked;
            m_alloff = XamarinFormCommon.addButton(m_filtergrid, Txt.Get(Text.RangeTestModeTestBetriebAlleAus), "multiselect_buttonalloff", XamarinFormCommon.NormalFont, i++);
            m_alloff.Clicked += M_alloff_Clicked;

            m_headerpage.VerticalOptions = LayoutOptions.FillAndExpand;
            m_headerpage.ScrollView.Content = m_filtergrid;
            m_headerpage.UseScrollView = true;          

        }

        /// <summary>
        /// Shows "sent pos/total" in black. For example, _pos 2 and _total 5 give the sent text
        /// followed by " 2/5".
        /// </summary>
        void updateProgress(int _pos, int _total) 
        {
           
            updateStatusText(Txt.Get(Text.RangeTestModeGesendet) + " " + _pos.ToString() + "/" + _total.ToString(), Color.Black);
        }

        /// <summary>
        /// Cancels the running run's token before creating a new source. The old loop sees
        /// IsCancellationRequested at its next check, after the await it is in, and stops sending.
        /// </summary>
        private CancellationToken getNextTokenAndCancelLast()
        {
           if (m_canelationtokensource != null)  m_canelationtokensource.Cancel();
           
            m_canelationtokensource = new CancellationTokenSource();
            return m_canelationtokensource.Token;
        }

        /// <summary>
        /// Covers groups 1 to int.MaxValue, so a group numbered 0 or below is never included.
        /// </summary>
        private void M_alloff_Clicked(object sender, EventArgs e)
        {
            runcommand(false, 1, int.MaxValue, getNextTokenAndCancelLast());
        }

        private void M_allon_Clicked(object sender, EventArgs e)
        {
            runcommand(true, 1, int.MaxValue,getNextTokenAndCancelLast());
        }

        /// <summary>
        /// If either entry does not parse, nothing is sent and the status is left as it was. If
        /// from is greater than to, no item matches, and the run shows 0/0.
        /// </summary>
        private void M_rangeoff_Clicked(object sender, EventArgs e)
        {
            int gruppevon;
            int gruppebis;

            if (int.TryParse(m_EntryFrom.Text, out gruppevon) && int.TryParse(m_EntryTo.Text, out gruppebis)) 
            {
                runcommand(false, gruppevon, gruppebis,getNextTokenAndCancelLast());
            }
        }

        private void M_rangeon_Clicked(object sender, EventArgs e)
        {
            int gruppevon;
            int gruppebis;

            if (int.TryParse(m_EntryFrom.Text, out gruppevon) && int.TryParse(m_EntryTo.Text, out gruppebis))
            {
               
                runcommand(true, gruppevon, gruppebis,getNextTokenAndCancelLast());
            }
        }

        /// <summary>
        /// If _EndState is null or EinzelTestModeWirktAufAlle is 0, the check only looks at items
        /// of the given group that have RevFeuer set and Melder &gt; 0. Otherwise any such item in
        /// any group counts. In that case a single pending fire makes every group report true.
        /// </summary>
        private bool GetPendingFireState(uint _gruppe)
        {
          if(m_project.Api._EndState == null || m_project.Api._EndState.EinzelTestModeWirktAufAlle == 0)
            {
                return m_project.Api.OverViewManager.Gruppen.RevItemList.Where(x => x.Gruppe == _gruppe && x.RevFeuer && x.Melder > 0).FirstOrDefault() != null;
            }
          else
             return m_project.Api.OverViewManager.Gruppen.RevItemList.Where(x =>  x.RevFeuer && x.Melder > 0).FirstOrDefault() != null;

        }

        /// <summary>
        /// Runs the command groups one after another. The SecureState check comes first, so nothing
        /// is sent and the status turns red while it is set.
        /// </summary>
        private async void runcommand(bool _on, int _from, int _to, CancellationToken _token)
        {
            if (m_project.Api.SecureState)
            {
                updateStatusText(Txt.Get(Text.isSecureStateOn),Color.Red);
                return;
            }

            List<IRevItem> commandlist = new List<IRevItem>();
            // Switching on, a missing end state, or TestModeEndWith == 0 selects every group item
            // (Melder == 0) in the range whose TestModeActive differs from _on. Switching off with
            // TestModeEndWith set also drops groups with a pending fire. Both lists are sorted by
            // group.
            if (_on || m_project.Api._EndState == null || m_project.Api._EndState.TestModeEndWith == 0)
            {
                commandlist = m_project.Api.OverViewManager.Gruppen.RevItemList.Where(
                                                    x => x.Melder == 0 &&
                                                     x.Gruppe >= _from &&
                                                     x.Gruppe <= _to &&
                                                     x.TestModeActive != _on).OrderBy(z => z.Gruppe).ToList();
            }
            else
            {
                commandlist = m_project.Api.OverViewManager.Gruppen.RevItemList.Where(
                                                 x => x.Melder == 0 &&
                                                 x.Gruppe >= _from &&
                                                 x.Gruppe <= _to &&
                                                 x.TestModeActive != _on && !GetPendingFireState(x.Gruppe)).OrderBy(z => z.Gruppe).ToList();

            }

            // Shows 0/count before sending. An empty list leaves 0/0 as the final status.
            updateProgress(0, commandlist.Count);
      

            for (int i = 0; i < commandlist.Count && _token.IsCancellationRequested == false;i++)
            {            
                // Numbers are zero-padded to fixed widths. For example, BMZ 3, group 42 and Melder
                // 0 give "03", "00000042" and "00".
                Dictionary<string, string> parameters = new Dictionary<string, string>()
                {
                    {"BMZ", string.Format("{0}",commandlist[i].BMZ.ToString("00")) },
                    {"GRUPPE", string.Format("{0}",commandlist[i].Gruppe.ToString("00000000")) },
                    {"MELDER", string.Format("{0}",commandlist[i].Melder.ToString("00")) },
                    {"TYPE", "C7" }
                };

                if (_on)
                {
                    // Marks the item as awaiting confirmation and starts the API's wait timer
                    // before the on command is sent. The off command sets neither.
                    commandlist[i].boInTestModeGeschaltetErwarteBestaetigung = true;
                    m_project.Api.TimerWarteAufTestBestaetigung();
                    await m_project.Api.ExecuteCommand("BEF_TESTBETRIEB_EIN", "0C", parameters);
                }
                else
                {
                    await m_project.Api.ExecuteCommand("BEF_TESTBETRIEB_AUS", "0D", parameters);        
                }

                bool success = false;

                // Polls every 100 ms, up to 400 times, for about 40 s. This loop only reads
                // TestModeActive, so success depends on the item's flag being changed outside it.
                for (int j = 0; j < 400 && _token.IsCancellationRequested == false; j++)//maxwait 40sec
                {
                    await Task.Delay(100);
                
                    if (commandlist[i].TestModeActive == _on)
                    {
                        success = true;
                        break;
                    }
                }
               
                // The first group that doesn't confirm, or a cancellation during the wait, stops
                // the whole run; the rest are not sent. Only the unconfirmed group reports a
                // timeout; a cancelled run leaves the status to the run that replaced it.
                if (!success)
                {
                    if (!_token.IsCancellationRequested)
                        updateStatusText(Txt.Get(Text.RangeTestModeTimeoutError),Color.Red);
                    break;                
                }
                                
                // Counts a group as sent only after it is confirmed. For example, three confirmed
                // groups show 1/3, 2/3 and 3/3.
                updateProgress(i+1, commandlist.Count);
            }                 
        }      
        
        private void updateStatusText(string _text, Color _color)
        {
            m_status.Text = _text;
            m_status.TextColor = _color;
        }
        /// <summary>
        /// Raises Close without cancelling the token, so a run in progress keeps sending.
        /// </summary>
        private void M_headerpage_Abort(object sender, EventArgs e)
        {
            OnClose();
        }


        void OnClose()
        {
            // The null-conditional call makes closing without any subscriber a no-op.
            Close?.Invoke(this, EventArgs.Empty);
        }
    }

}
