using System.ComponentModel;
using Xamarin.Forms;

namespace ZenteRen
{
    /// <summary>
    /// One row of the event list: the event and whether it is the selected one. BackgroundColor
    /// follows IsSelected, so a bound cell shows the selection.
    /// </summary>
    public class EventItem : INotifyPropertyChanged
    {
        bool m_isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public EventInfo BaseObject { get; private set; }

        public EventItem(EventInfo _baseobj)
        {
            BaseObject = _baseobj;
        }

        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                if (m_isSelected != value)
                {
                    m_isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BackgroundColor"));
                }
            }
        }

        public Color BackgroundColor
        {
            get
            {
                if (IsSelected) return IrasColors.AktivesListElement;
                return IrasColors.ListItemBackground;
            }
        }
    }
}
