/*
 * Holds the display state that the panel views bind to, and turns their button presses into calls
 * on DisplayController. Each text, colour and visibility property raises PropertyChanged only when
 * the new value differs, so callers can set the same value again and again without redrawing
 * bindings. Most commands are created on first read and stored in a shared list, so
 * UpdateCommandsCanExecute can re-query all of them together on the main thread. Select, Ok,
 * Cancel, Digit and direct-switch are gated by BedienungMoeglich, which reads the license info and
 * SecureState from ServerBoxApi. MainPage drives the timer and the Close call through the
 * forwarding methods.
 */
using NoRA.Controller;
using System.ComponentModel;
using Xamarin.Forms;
using System.Windows.Input;
using System.Collections.Generic;

namespace NoRA.View
{
    /// <summary>
    /// MainPage returns this through GetMainViewModel as IMainViewModel, and PortraitView accepts
    /// it as one; INotifyPropertyChanged is what lets the XAML bindings follow the setters below.
    /// </summary>
    public class MainViewModel : IMainViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Receives every button action as well as the timer and close calls; it is assigned only
        /// in the constructor.
        /// </summary>
        DisplayController controller;
        /// <summary>
        /// Read only by BedienungMoeglich, for the license entry and SecureState.
        /// </summary>
        ZenteRen.ServerBoxApi serverboxApi;

        public MainViewModel(DisplayController controller, ZenteRen.ServerBoxApi serverboxApi)
        {
            this.controller = controller;
            this.serverboxApi = serverboxApi;

            // The logo starts visible. No handler can be attached during construction, so the
            // notification raised here reaches nobody; views read the value when they bind.
            DisplayShowLogo = true;

            // This list must exist before any command getter runs, because AddCommand and
            // UpdateCommandsCanExecute lock on it, and locking on null throws.
            myCommands = new List<Command>();

            // The field already defaults to false, so the setter's change check skips the
            // notification here.
            ShowProjectSettingsButton = false;
        }
        /// <summary>
        /// MainPage calls this from OnDisappearing; it only forwards to the controller.
        /// </summary>
        public void StopUpdateTimer()
        {
            controller.StopUpdateTimer();
        }
        /// <summary>
        /// MainPage calls this from OnAppearing, so the timer runs again each time the page returns
        /// to screen.
        /// </summary>
        public void StartUpdateTimer()
        {
            controller.StartUpdateTimer();
        }
        /// <summary>
        /// MainPage calls this when the page loses its parent; the controller does the actual
        /// shutdown.
        /// </summary>
        public void Close()
        {
            controller.Close();
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every setter passes its own property name as a literal. That name must match the binding
        /// path in the XAML, or the view will not update.
        /// </summary>
        void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Decides whether a panel-operating command may run. The parameters "Wartung" and
        /// "WeitereMeldungen" are always allowed. Anything else, including a null parameter, is
        /// allowed only when the "w" entry under "NF3x/5x" in the license info is "1" and the box
        /// is not in SecureState, the same rule as the model's menu.
        /// </summary>
        private bool BedienungMoeglich(object param)
        {
            // A null param skips this block and goes straight to the license check. Select, Ok and
            // Cancel always pass null, so the two exempt names never apply to them.
            if (param != null)
            {
                //Neue Parameter zur Menüauswahl wurden befüllt
                string strParam = param.ToString();
                // Example: "Wartung" returns true here whatever the license or SecureState; "3"
                // falls through to the license check. The comparison is exact and case-sensitive.
                if ((strParam == "Wartung") || (strParam == "WeitereMeldungen"))
                    return true;
            }

            // Both conditions must hold: the entry is exactly "1" and SecureState is false. Any
            // other entry value, such as "0", disables every command that is not exempt.
            if (serverboxApi._Lizenzeinfo["NF3x/5x"]["w"] == "1" && !serverboxApi.SecureState)
                return true;

            return false;
        }

        #region CanExecuteChanged
        /// <summary>
        /// The gated commands compute their state from the license info and SecureState, and
        /// neither raises an event here. Bound buttons therefore only enable or disable when this
        /// method is called. Only commands already created through AddCommand are in the list.
        /// </summary>
        public void UpdateCommandsCanExecute()
        {
            //Ausführung erzwingen, damit MessageBox in UWP-Version nicht mit Zugriffsfehler abstürzt.
            Device.BeginInvokeOnMainThread(() =>
            {
                // This uses the same lock as AddCommand, so a getter creating a command cannot
                // change the list during the loop.
                lock (myCommands)
                {
                    foreach (Command cmd in myCommands)
                    {
                        // ChangeCanExecute raises CanExecuteChanged, which makes bound buttons
                        // call their canExecute delegate again.
                        cmd.ChangeCanExecute();
                    }
                }
            });
        }
        #endregion

        #region Parameter Setter/Getter

        #region Connection

        private string _ConnectionText;
        private Color _ConnectionColor;

        /// <summary>
        /// Like every setter in this class, it assigns and notifies only on a real change; setting
        /// the same text twice raises one notification, not two.
        /// </summary>
        public string ConnectionText
        {
            get { return _ConnectionText; }
            set
            {
                if (value != _ConnectionText)
                {
                    _ConnectionText = value;
                    OnPropertyChanged("ConnectionText");
                }
            }
        }

        /// <summary>
        /// Color is a struct compared by value, so assigning a new but equal colour raises nothing.
        /// </summary>
        public Xamarin.Forms.Color ConnectionColor
        {
            get { return _ConnectionColor; }
            set
            {
                if (value != _ConnectionColor)
                {
                    _ConnectionColor = value;
                    OnPropertyChanged("ConnectionColor");
                }
            }
        }


        #endregion

        #region Anzeige
        private bool _displayShowLogo;
        private bool _displayShowEvents;
        private bool _displayShowInput;

        private bool _DisplayShowListView;

        /// <summary>
        /// Only the logo flag starts true, set by the constructor; the other three display flags
        /// start false.
        /// </summary>
        public bool DisplayShowLogo
        {
            get { return _displayShowLogo; }
            set
            {
                if (_displayShowLogo != value)
                {
                    _displayShowLogo = value;
                    OnPropertyChanged("DisplayShowLogo");
                }
            }
        }

        /// <summary>
        /// The value is stored in _displayShowEvents, while the notification and any binding use
        /// the name DisplayShowTextlines.
        /// </summary>
        public bool DisplayShowTextlines
        {
            get { return _displayShowEvents; }
            set
            {
                if (_displayShowEvents != value)
                {
                    _displayShowEvents = value;
                    OnPropertyChanged("DisplayShowTextlines");
                }
            }
        }

        public bool DisplayShowInput
        {
            get { return _displayShowInput; }
            set
            {
                if (_displayShowInput != value)
                {
                    _displayShowInput = value;
                    OnPropertyChanged("DisplayShowInput");
                }
            }
        }
        public bool DisplayShowListView
        {
            get { return _DisplayShowListView; }
            set
            {
                if (value != _DisplayShowListView)
                {
                    _DisplayShowListView = value;
                    OnPropertyChanged("DisplayShowListView");
                }
            }
        }

        #endregion

        #region Displaytexte

        private string _EventDisplayZeile1;
        private string _EventDisplayZeile2;
        private string _EventDisplayZeile3;
        private string _EventDisplayZeile4;
        private string _EventDisplayZeile5;
        private string _EventDisplayZeile6;

        public string DisplayZeile1
        {
            get { return _EventDisplayZeile1; }
            set
            {
                if (value != _EventDisplayZeile1)
                {
                    _EventDisplayZeile1 = value;
                    OnPropertyChanged("DisplayZeile1");
                }
            }
        }
        public string DisplayZeile2
        {
            get { return _EventDisplayZeile2; }
            set
            {
                if (value != _EventDisplayZeile2)
                {
                    _EventDisplayZeile2 = value;
                    OnPropertyChanged("DisplayZeile2");
                }
            }
        }
        public string DisplayZeile3
        {
            get { return _EventDisplayZeile3; }

            set
            {
                if (value != _EventDisplayZeile3)
                {
                    _EventDisplayZeile3 = value;
                    OnPropertyChanged("DisplayZeile3");
                }
            }
        }
        public string DisplayZeile4
        {
            get { return _EventDisplayZeile4; }
            set
            {
                if (value != _EventDisplayZeile4)
                {
                    _EventDisplayZeile4 = value;
                    OnPropertyChanged("DisplayZeile4");
                }
            }
        }
        public string DisplayZeile5
        {
            get { return _EventDisplayZeile5; }
            set
            {
                if (value != _EventDisplayZeile5)
                {
                    _EventDisplayZeile5 = value;
                    OnPropertyChanged("DisplayZeile5");
                }
            }
        }
        public string DisplayZeile6
        {
            get { return _EventDisplayZeile6; }
            set
            {
                if (value != _EventDisplayZeile6)
                {
                    _EventDisplayZeile6 = value;
                    OnPropertyChanged("DisplayZeile6");
                }
            }
        }

        #endregion

        #region Input

        private string _InputTitle;
        private string _InputLabel1;
        private string _InputLabel2;
        private string _InputEntryText1;
        private string _InputEntryText2;

        /// <summary>
        /// The input title, labels and entry texts all start null until they are set.
        /// </summary>
        public string InputTitle
        {
            get { return _InputTitle; }
            set
            {
                if (value != _InputTitle)
                {
                    _InputTitle = value;
                    OnPropertyChanged("InputTitle");
                }
            }
        }
        public string InputLabel1
        {
            get { return _InputLabel1; }
            set
            {
                if (value != _InputLabel1)
                {
                    _InputLabel1 = value;
                    OnPropertyChanged("InputLabel1");
                }
            }
        }
        public string InputLabel2
        {
            get { return _InputLabel2; }
            set
            {
                if (value != _InputLabel2)
                {
                    _InputLabel2 = value;
                    OnPropertyChanged("InputLabel2");
                }
            }
        }
        /// <summary>
        /// A binding can write typed text back through this public setter, which then notifies in
        /// the same way as a programmatic change.
        /// </summary>
        public string InputEntryText1
        {
            get { return _InputEntryText1; }
            set
            {
                if (value != _InputEntryText1)
                {
                    _InputEntryText1 = value;
                    OnPropertyChanged("InputEntryText1");
                }
            }
        }
        public string InputEntryText2
        {
            get { return _InputEntryText2; }
            set
            {
                if (value != _InputEntryText2)
                {
                    _InputEntryText2 = value;
                    OnPropertyChanged("InputEntryText2");
                }
            }
        }

        #endregion

        #region InputEntryVisible

        private bool _EntryIsVisible1;
        private bool _EntryIsVisible2;

        /// <summary>
        /// Visibility of the two input entries is separate from DisplayShowInput; both start false.
        /// </summary>
        public bool EntryIsVisible1
        {
            get { return _EntryIsVisible1; }
            set
            {
                if (value != _EntryIsVisible1)
                {
                    _EntryIsVisible1 = value;
                    OnPropertyChanged("EntryIsVisible1");
                }
            }
        }

        public bool EntryIsVisible2
        {
            get { return _EntryIsVisible2; }
            set
            {
                if (value != _EntryIsVisible2)
                {
                    _EntryIsVisible2 = value;
                    OnPropertyChanged("EntryIsVisible2");
                }
            }
        }
        #endregion

        #region Coloring

        private Color _EntryBgColor1;
        private Color _EntryTxtColor1;
        private Color _EntryBgColor2;
        private Color _EntryTxtColor2;

        private Color _SammelFeuerColor;
        private Color _SammelStoerungColor;
        private Color _SammelAbschaltungColor;
        private Color _SammelTestColor;
        private Color _BetriebColor;

        /// <summary>
        /// The entry colours come in pairs, a background and a text colour for each entry. Each
        /// notifies under its own name, so one can change without refreshing the other.
        /// </summary>
        public Color EntryBgColor1
        {
            get { return _EntryBgColor1; }
            set
            {
                if (value != _EntryBgColor1)
                {
                    _EntryBgColor1 = value;
                    OnPropertyChanged("EntryBgColor1");
                }
            }
        }

        public Color EntryTxtColor1
        {
            get { return _EntryTxtColor1; }
            set
            {
                if (value != _EntryTxtColor1)
                {
                    _EntryTxtColor1 = value;
                    OnPropertyChanged("EntryTxtColor1");
                }
            }
        }
        public Color EntryBgColor2
        {
            get { return _EntryBgColor2; }
            set
            {
                if (value != _EntryBgColor2)
                {
                    _EntryBgColor2 = value;
                    OnPropertyChanged("EntryBgColor2");
                }
            }
        }

        public Color EntryTxtColor2
        {
            get { return _EntryTxtColor2; }
            set
            {
                if (value != _EntryTxtColor2)
                {
                    _EntryTxtColor2 = value;
                    OnPropertyChanged("EntryTxtColor2");
                }
            }
        }
        /// <summary>
        /// The group-status colours each notify separately, so a change to one status colour does
        /// not re-render the others.
        /// </summary>
        public Color SammelFeuerColor
        {
            get { return _SammelFeuerColor; }
            set
            {
                if (value != _SammelFeuerColor)
                {
                    _SammelFeuerColor = value;
                    OnPropertyChanged("SammelFeuerColor");
                }
            }
        }
        public Color SammelStoerungColor
        {
            get { return _SammelStoerungColor; }
            set
            {
                if (value != _SammelStoerungColor)
                {
                    _SammelStoerungColor = value;
                    OnPropertyChanged("SammelStoerungColor");
                }
            }
        }
        public Color SammelAbschaltungColor
        {
            get { return _SammelAbschaltungColor; }
            set
            {
                if (value != _SammelAbschaltungColor)
                {
                    _SammelAbschaltungColor = value;
                    OnPropertyChanged("SammelAbschaltungColor");
                }
            }
        }

        public Color SammelTestColor
        {
            get { return _SammelTestColor; }
            set
            {
                if (value != _SammelTestColor)
                {
                    _SammelTestColor = value;
                    OnPropertyChanged("SammelTestColor");
                }
            }
        }
        public Color BetriebColor
        {
            get { return _BetriebColor; }
            set
            {
                if (value != _BetriebColor)
                {
                    _BetriebColor = value;
                    OnPropertyChanged("BetriebColor");
                }
            }
        }
        #endregion

        #region Status Locked

        private ImageSource m_statusLockImg;
        public ImageSource StatusLockImg
        {
            get { return m_statusLockImg; }
            set
            {
                // ImageSource is a class, so this compares references: a new ImageSource for the
                // same image still counts as a change and notifies.
                if (m_statusLockImg != value)
                {
                    m_statusLockImg = value;
                    // Same effect as OnPropertyChanged, with the null check folded into ?.Invoke.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StatusLockImg"));
                }
            }
        }

        #endregion

        #region ProjectSettings
        private bool _ShowProjectSettingsButton;

        /// <summary>
        /// This is only a visibility flag for the button. ProjektSettingsCommand does not check it,
        /// so the command runs whenever it is invoked.
        /// </summary>
        public bool ShowProjectSettingsButton
        {
            get { return _ShowProjectSettingsButton; }
            set
            {
                if (value != _ShowProjectSettingsButton)
                {
                    _ShowProjectSettingsButton = value;
                    OnPropertyChanged("ShowProjectSettingsButton");
                }
            }
        }

        #endregion

        #endregion

        #region Commands
        /// <summary>
        /// Holds every command created through AddCommand so UpdateCommandsCanExecute can refresh
        /// them together. It also serves as the lock object for both methods.
        /// </summary>
        List<Command> myCommands;

        /// <summary>
        /// Wraps the delegates in a Xamarin.Forms Command and registers it while holding the lock.
        /// A null canExecute becomes a delegate that always returns true, so such commands are
        /// always enabled.
        /// </summary>
        ICommand AddCommand(System.Action<object> execute, System.Func<object, bool> canExecute)
        {
            lock (myCommands)
            {
                if (canExecute == null)
                {
                    canExecute = (param =>
                        true
                    );
                }

                Command cmd = new Command(execute, canExecute);

                // Entries are never removed. Each getter below adds its command the first time it
                // is read, while its backing field is still null.
                myCommands.Add(cmd);

                return cmd;
            }
        }


        #region Downcommand

        ICommand _downCommand;

        /// <summary>
        /// There is no canExecute, so this command is always enabled; the same holds for Up, Left,
        /// Right and NextLevel.
        /// </summary>
        public ICommand DownCommand
        {
            get
            {
                if (_downCommand == null)
                {
                    _downCommand = AddCommand((param =>
                    {
                        // The command parameter is ignored; only the button event reaches the
                        // controller.
                        controller.ButtonDown();
                    }), null);
                }
                return _downCommand;
            }
        }
        #endregion

        #region Upcommand

        ICommand _upCommand;

        public ICommand UpCommand
        {
            get
            {
                if (_upCommand == null)
                {
                    _upCommand = AddCommand((param =>
                    {
                        controller.ButtonUp();
                    }), null);
                }
                return _upCommand;
            }
        }
        #endregion

        #region Leftcommand

        ICommand _leftCommand;

        public ICommand LeftCommand
        {
            get
            {
                if (_leftCommand == null)
                {
                    _leftCommand = AddCommand((param =>
                    {
                        controller.ButtonLeft();
                    }), null);
                }
                return _leftCommand;
            }
        }
        #endregion

        #region Rightcommand

        ICommand _rightCommand;

        public ICommand RightCommand
        {
            get
            {
                if (_rightCommand == null)
                {
                    _rightCommand = AddCommand((param =>
                    {
                        controller.ButtonRight();
                    }), null);
                }
                return _rightCommand;
            }
        }
        #endregion

        #region Selectcommand

        ICommand _selectCommand;

        public ICommand SelectCommand
        {
            get
            {
                if (_selectCommand == null)
                {
                    _selectCommand = AddCommand((param =>
                    {
                        controller.ButtonSelect();
                    }),
                    (param => BedienungMoeglich(null)));
                }
                return _selectCommand;
            }
        }
        #endregion

        #region NextLevelcommand

        ICommand _nextLevelCommand;

        public ICommand NextLevelCommand
        {
            get
            {
                if (_nextLevelCommand == null)
                {
                    _nextLevelCommand = AddCommand((param =>
                    {
                        controller.ButtonNextLevel();
                    }), null);
                }
                return _nextLevelCommand;
            }
        }
        #endregion

        #region Okcommand

        ICommand _okCommand;

        public ICommand OkCommand
        {
            get
            {
                if (_okCommand == null)
                {
                    _okCommand = AddCommand((param =>
                    {
                        controller.ButtonOk();
                    }),
                    (param => BedienungMoeglich(null)));
                }
                return _okCommand;
            }
        }
        #endregion

        #region Cancelcommand

        ICommand _cancelCommand;

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = AddCommand((param =>
                    {
                        controller.ButtonCancel();
                    }),
                    (param => BedienungMoeglich(null)));
                }
                return _cancelCommand;
            }
        }
        #endregion

        #region Digitcommand

        ICommand _digitCommand;

        public ICommand DigitCommand
        {
            get
            {
                if (_digitCommand == null)
                {
                    _digitCommand = AddCommand((param =>
                    {
                        controller.ButtonDigit(param);
                    }),
                    (param => BedienungMoeglich(param)));
                }
                return _digitCommand;
            }
        }
        #endregion

        #region Direktschaltcommand

        ICommand _direktSchaltCommand;

        public ICommand DirektSchaltCommand
        {
            get
            {
                if (_direktSchaltCommand == null)
                {
                    _direktSchaltCommand = AddCommand((param =>
                    {
                        controller.DirektSchaltBefehl(param);
                    }),
                   (param =>
                   {
                       return BedienungMoeglich(param);
                   }));
                }
                return _direktSchaltCommand;
            }
        }

        #endregion

        #region ProjektSettingsCommand

        ICommand _ProjektSettingsCommand;

        public ICommand ProjektSettingsCommand
        {
            get
            {
                if (_ProjektSettingsCommand == null)
                {
                    // Built directly with new Command instead of AddCommand. It is therefore not
                    // in myCommands, has no canExecute, is always enabled and is never refreshed
                    // by UpdateCommandsCanExecute.
                    _ProjektSettingsCommand = new Command((param) =>
                        {
                            controller.ProjektSettingsBefehl();
                        });
                }
                return _ProjektSettingsCommand;
            }
        }

        #endregion

        #endregion

    }
}
