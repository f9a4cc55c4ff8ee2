// Stand-in for the Rg.Plugins.Popup package (not served here): own code written from the app's calls,
// not the vendor's. Popup pages on a stack of their own, above the navigation stack: pushing one makes
// it appear, popping the top one makes it disappear.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage { }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Pages;

    public static class PopupNavigation
    {
        public static PopupNavigationService Instance { get; } = new PopupNavigationService();
    }

    public class PopupNavigationService
    {
        readonly List<PopupPage> stack = new List<PopupPage>();

        // The back button closes the top popup unless the popup handles it itself.
        public PopupNavigationService()
        {
            Forms.BackButtonLayers.Add(() =>
            {
                if (stack.Count == 0) return false;
                if (!stack[stack.Count - 1].SendBackButtonPressed()) PopAsync();
                return true;
            });
        }

        /// <summary>The popups shown, the bottom one first.</summary>
        public IReadOnlyList<PopupPage> PopupStack => stack.ToArray();

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (stack.Contains(page)) throw new InvalidOperationException("This popup is already shown.");
            stack.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (stack.Count == 0) throw new InvalidOperationException("No popup is shown.");
            var page = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            page.SendDisappearing();
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    using Rg.Plugins.Popup.Pages;
    using Rg.Plugins.Popup.Services;

    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true) =>
            PopupNavigation.Instance.PushAsync(page, animate);

        public static Task PopPopupAsync(this INavigation sender, bool animate = true) =>
            PopupNavigation.Instance.PopAsync(animate);
    }
}
