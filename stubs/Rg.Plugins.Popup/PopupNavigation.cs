// Stand-in for Rg.Plugins.Popup (package not served here): Contracts.IPopupNavigation and
// Services.PopupNavigation, the called members only.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// Keeps the popups shown over the current page; the last one is on top. The device host
    /// reads PopupStack to show them.
    /// </summary>
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();

        private class PopupNavigationImpl : IPopupNavigation
        {
            private readonly List<PopupPage> m_stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack
            {
                get
                {
                    lock (m_stack)
                    {
                        return m_stack.ToArray();
                    }
                }
            }

            public Task PushAsync(PopupPage page, bool animate = true)
            {
                // The popup hangs below the application like a page, so bindings, resources and
                // Device calls reach it.
                page.Parent = Application.Current;
                lock (m_stack)
                {
                    m_stack.Add(page);
                }
                ((IPageController)page).SendAppearing();
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                PopupPage page;
                lock (m_stack)
                {
                    if (m_stack.Count == 0)
                        throw new InvalidOperationException("No page in PopupStack");
                    page = m_stack[m_stack.Count - 1];
                    m_stack.RemoveAt(m_stack.Count - 1);
                }
                ((IPageController)page).SendDisappearing();
                return Task.CompletedTask;
            }
        }
    }
}
