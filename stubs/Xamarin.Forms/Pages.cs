// Stand-in for Xamarin.Forms (not served here): the application, pages, navigation and alerts, headless.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    /// <summary>
    /// Headless imitation of the Xamarin.Forms application, pages and navigation. Setting MainPage,
    /// or pushing and popping on a NavigationPage, sends appearing and disappearing to the pages
    /// involved. A page finds its navigation by walking up its parents. Alerts and action sheets go
    /// to Forms.Show as Alert records, whose answer is read back as a bool or a string.
    /// </summary>
    public class Application : Element
    {
        Page _mainPage;

        public Application() { Current = this; }

        public static Application Current { get; set; }

        public Page MainPage
        {
            get => _mainPage;
            set { SetChild(_mainPage, value); _mainPage = value; value?.SendAppearing(); }
        }

        public override IEnumerable<Element> LogicalChildren { get { if (_mainPage != null) yield return _mainPage; } }
    }

    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
    }

    public class Page : VisualElement
    {
        public string Title { get; set; }
        public IList<ToolbarItem> ToolbarItems { get; }

        public Page() { ToolbarItems = new ElementCollection<ToolbarItem>(this); }

        // The navigation of the NavigationPage this page stands in, else of the application's main page.
        public INavigation Navigation
        {
            get
            {
                for (Element e = this; e != null; e = e.Parent)
                    if (e is NavigationPage n) return n;
                // Outside any NavigationPage, this stub falls back to the main page's navigation
                // or to one whose push and pop do nothing, whereas Xamarin.Forms on Android throws
                // on such a push.
                return Application.Current?.MainPage as NavigationPage ?? (INavigation)NoNavigation.Instance;
            }
        }

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        public virtual void SendAppearing() => OnAppearing();
        public virtual void SendDisappearing() => OnDisappearing();
        public virtual bool SendBackButtonPressed() => OnBackButtonPressed();

        public Task DisplayAlert(string title, string message, string cancel)
            => Forms.Show(new Alert(title, message, null, cancel, null));

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => Forms.Show(new Alert(title, message, accept, cancel, null)).ContinueWith(t => (bool)t.Result, TaskContinuationOptions.ExecuteSynchronously);

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
            => Forms.Show(new Alert(title, null, destruction, cancel, buttons)).ContinueWith(t => (string)t.Result, TaskContinuationOptions.ExecuteSynchronously);

        sealed class NoNavigation : INavigation
        {
            public static readonly NoNavigation Instance = new NoNavigation();
            public IReadOnlyList<Page> NavigationStack => new Page[0];
            public Task PushAsync(Page page) => Task.CompletedTask;
            public Task PushAsync(Page page, bool animated) => Task.CompletedTask;
            public Task<Page> PopAsync() => Task.FromResult<Page>(null);
            public Task<Page> PopAsync(bool animated) => Task.FromResult<Page>(null);
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        View _content;
        public View Content { get => _content; set { SetChild(_content, value); _content = value; } }
        public override IEnumerable<Element> LogicalChildren { get { if (_content != null) yield return _content; } }
    }

    // A real navigation stack: pushing and popping make pages appear and disappear.
    public class NavigationPage : Page, INavigation
    {
        readonly List<Page> _stack = new List<Page>();

        public NavigationPage(Page root) { Push(root); }

        public Color BarBackgroundColor { get; set; } = Color.Default;
        public Color BarTextColor { get; set; } = Color.Default;

        public IReadOnlyList<Page> NavigationStack => _stack.ToList();
        public Page CurrentPage => _stack.LastOrDefault();
        public Page RootPage => _stack.FirstOrDefault();

        public override IEnumerable<Element> LogicalChildren => _stack.ToList();

        /// <summary>
        /// Both ignore their arguments here; in Xamarin.Forms they set attached properties that the
        /// navigation bar reads.
        /// </summary>
        public static void SetHasNavigationBar(BindableObject page, bool value) { }
        public static void SetHasBackButton(BindableObject page, bool value) { }

        void Push(Page page)
        {
            _stack.Add(page);
            page.Parent = this;
        }

        public Task PushAsync(Page page) => PushAsync(page, true);

        public Task PushAsync(Page page, bool animated)
        {
            var previous = CurrentPage;
            Push(page);
            previous?.SendDisappearing();
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            if (_stack.Count < 2) return Task.FromResult<Page>(null);
            var page = CurrentPage;
            _stack.RemoveAt(_stack.Count - 1);
            page.SendDisappearing();
            CurrentPage.SendAppearing();
            return Task.FromResult(page);
        }

        public override void SendAppearing() => CurrentPage?.SendAppearing();

        public override bool SendBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed()) return true;
            if (_stack.Count < 2) return false;
            PopAsync();
            return true;
        }
    }

    // An alert or action sheet the app showed, as the host saw it, with the answer it got.
    public sealed class Alert
    {
        public Alert(string title, string message, string accept, string cancel, string[] buttons)
        {
            Title = title; Message = message; Accept = accept; Cancel = cancel; Buttons = buttons;
        }

        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public string[] Buttons { get; }
        public bool IsActionSheet => Buttons != null;
        public object Answer { get; internal set; }
        public override string ToString() => $"{Title}: {Message}";
    }
}
