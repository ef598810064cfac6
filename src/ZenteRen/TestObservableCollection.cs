/*
 * Adds a way to make bound views reload an observable collection as a whole, and declares an
 * EventInfo subtype that adds no members.
 */
using System;
using Xamarin.Forms;

using System.Collections.ObjectModel;

using ZenteRen;
using ZenteRen.Api;
using Newtonsoft.Json;
using SQLite;

using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Rg.Plugins.Popup.Pages;

using XamarinTest.Controls;
using SignaturePad.Forms;
using System.Net.Http;
using Uri = System.Uri;
using System.Runtime.CompilerServices;
using System.Xml.XPath;

namespace ZenteRen
{
    public class TestObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Raises a Reset notification without changing the contents, so listeners rebuild from the
        /// current items even when nothing was added or removed.
        /// </summary>
        public void ForceUpdate()
        {
            this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }

    public class OverviewItem : EventInfo
    {
        public OverviewItem()
        {

        }
    }
}
