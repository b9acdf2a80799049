// Stands in for Xamarin.Forms (pages): pages, navigation stacks, Shell, menu items, the application and its alerts. It draws nothing.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Models Xamarin.Forms pages without drawing anything. Pushes and pops only edit in-memory
    /// page lists. Pushes, pops, the current-item setters and the MainPage setter call
    /// Application.UpdateShownPage. That method works out the one visible page and, once SendStart
    /// has run, moves appearing and disappearing to it. Page.Navigation climbs the parents to the
    /// nearest NavigationPage or ShellSection stack. Alerts go out through MessagingCenter.
    /// </summary>
    public enum ToolbarItemOrder { Default, Primary, Secondary }
    public enum FlyoutDisplayOptions { AsSingleItem, AsMultipleItems }

    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task<Page> PopAsync();
        Task PushModalAsync(Page page);
        Task<Page> PopModalAsync();
    }

    /// <summary>
    /// A stack of pages owned by a NavigationPage or a Shell section; modal pages go on the application's one modal stack.
    /// </summary>
    internal sealed class StackNavigation : INavigation
    {
        readonly Element owner;
        readonly bool throwAtRoot;
        internal readonly List<Page> Stack = new List<Page>();

        public StackNavigation(Element owner, bool throwAtRoot)
        {
            this.owner = owner;
            this.throwAtRoot = throwAtRoot;
        }

        public IReadOnlyList<Page> NavigationStack => Stack;
        public IReadOnlyList<Page> ModalStack => Application.Current.ModalPages;

        public Task PushAsync(Page page)
        {
            if (owner == null)
                throw new InvalidOperationException("PushAsync is not supported globally, please use a NavigationPage.");
            Stack.Add(page);
            page.Parent = owner;
            Application.Current?.UpdateShownPage();
            // This gives back a task that is already complete. In Xamarin.Forms a push or pop
            // finishes only after the platform has shown the change.
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            if (Stack.Count <= 1)
            {
                if (throwAtRoot)
                    throw new InvalidOperationException("Can't pop last page off stack");
                return Task.FromResult<Page>(null);
            }
            var page = Stack[Stack.Count - 1];
            Stack.RemoveAt(Stack.Count - 1);
            Application.Current?.UpdateShownPage();
            return Task.FromResult(page);
        }

        public Task PushModalAsync(Page page)
        {
            var application = Application.Current;
            application.ModalPages.Add(page);
            page.Parent = application;
            application.UpdateShownPage();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync()
        {
            var application = Application.Current;
            if (application.ModalPages.Count == 0)
                throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var page = application.ModalPages[application.ModalPages.Count - 1];
            application.ModalPages.Remove(page);
            application.UpdateShownPage();
            return Task.FromResult(page);
        }
    }

    public interface IConfigPlatform
    {
    }

    public interface IPlatformElementConfiguration<out TPlatform, out TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
        TElement Element { get; }
    }

    internal sealed class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
        public PlatformElementConfiguration(TElement element)
        {
            Element = element;
        }

        public TElement Element { get; }
    }

    public class Page : VisualElement
    {
        public const string AlertSignalName = "Xamarin.SendAlert";
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));
        static readonly StackNavigation Unhosted = new StackNavigation(null, false);

        public Page()
        {
            ToolbarItems = new ElementCollection<ToolbarItem>(this);
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public IList<ToolbarItem> ToolbarItems { get; }

        public virtual INavigation Navigation
        {
            get
            {
                for (var element = Parent; element != null; element = element.Parent)
                {
                    if (element.ChildNavigation != null)
                        return element.ChildNavigation;
                }
                return Unhosted;
            }
        }

        public override IEnumerable<Element> LogicalChildren => ToolbarItems;

        public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform => new PlatformElementConfiguration<T, Page>(this);

        public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);

        /// <summary>Hands the alert to whoever listens for <see cref="AlertSignalName"/>; with no one listening it counts as cancelled.</summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var arguments = new AlertArguments(title, message, accept, cancel);
            // In Xamarin.Forms the alert task stays pending until the platform answers, and it
            // waits while the page is not yet shown. This stub never waits.
            if (MessagingCenter.Deliver(this, AlertSignalName, typeof(Page), typeof(AlertArguments), new object[] { this, arguments }) == 0)
                arguments.SetResult(false);
            return arguments.Result.Task;
        }

        public void SendAppearing() => OnAppearing();

        public void SendDisappearing() => OnDisappearing();

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null, propertyChanged: (b, o, n) =>
        {
            if (n is View view)
                view.Parent = (Element)b;
        });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(Content == null ? Enumerable.Empty<Element>() : new[] { Content });
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), default(Color));
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), default(Color));
        readonly StackNavigation pages;

        public NavigationPage()
        {
            pages = new StackNavigation(this, false);
        }

        public NavigationPage(Page root) : this()
        {
            pages.Stack.Add(root);
            root.Parent = this;
        }

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Page CurrentPage => pages.Stack.LastOrDefault();

        internal override INavigation ChildNavigation => pages;

        public override IEnumerable<Element> LogicalChildren => pages.Stack;
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem));
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(MenuItem));
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(MenuItem), true);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuItem), null, propertyChanged: (b, o, n) =>
            CommandState.Follow(b, o, n, () => ((MenuItem)b).CommandParameter, IsEnabledProperty));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public event EventHandler Clicked;

        public void Activate()
        {
            if (!IsEnabled)
                return;
            Command?.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ToolbarItem : MenuItem
    {
        public ToolbarItemOrder Order { get; set; }
        public int Priority { get; set; }
    }

    public class BaseShellItem : Element
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(BaseShellItem));
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(BaseShellItem));

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ImageSource Icon { get => (ImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
    }

    public class ShellContent : BaseShellItem
    {
        public DataTemplate ContentTemplate { get; set; }
        public object Content { get; set; }

        /// <summary>The page, made from the template the first time it is asked for.</summary>
        public Page GetOrCreateContent()
        {
            if (Content == null)
            {
                var page = (Page)ContentTemplate.CreateContent();
                page.Parent = this;
                Content = page;
            }
            return (Page)Content;
        }

        public override IEnumerable<Element> LogicalChildren => Content is Element page ? new[] { page } : Enumerable.Empty<Element>();
    }

    [ContentProperty(nameof(Items))]
    public class ShellSection : BaseShellItem
    {
        readonly StackNavigation pages;
        ShellContent currentItem;

        public ShellSection()
        {
            pages = new StackNavigation(this, true);
            var items = new ElementCollection<ShellContent>(this);
            items.CollectionChanged += (s, e) => currentItem ??= items.FirstOrDefault();
            Items = items;
        }

        public IList<ShellContent> Items { get; }

        public ShellContent CurrentItem
        {
            get => currentItem;
            set
            {
                currentItem = value;
                Application.Current?.UpdateShownPage();
            }
        }

        public IReadOnlyList<Page> Stack
        {
            get
            {
                if (pages.Stack.Count == 0 && CurrentItem != null)
                    pages.Stack.Add(CurrentItem.GetOrCreateContent());
                return pages.Stack;
            }
        }

        internal override INavigation ChildNavigation => pages;

        public override IEnumerable<Element> LogicalChildren => Items.Concat<Element>(pages.Stack.Skip(1));

        public static implicit operator ShellSection(ShellContent shellContent)
        {
            var section = new ShellSection { Title = shellContent.Title, Icon = shellContent.Icon };
            section.Items.Add(shellContent);
            return section;
        }
    }

    [ContentProperty(nameof(Items))]
    public class ShellItem : BaseShellItem
    {
        ShellSection currentItem;

        public ShellItem()
        {
            var items = new ElementCollection<ShellSection>(this);
            items.CollectionChanged += (s, e) => currentItem ??= items.FirstOrDefault();
            Items = items;
        }

        public IList<ShellSection> Items { get; }

        public ShellSection CurrentItem
        {
            get => currentItem;
            set
            {
                currentItem = value;
                Application.Current?.UpdateShownPage();
            }
        }

        public override IEnumerable<Element> LogicalChildren => Items;

        public static implicit operator ShellItem(ShellSection shellSection)
        {
            if (shellSection.Parent is ShellItem parent)
            {
                parent.CurrentItem = shellSection;
                return parent;
            }
            var item = new ShellItem();
            item.Items.Add(shellSection);
            return item;
        }

        public static implicit operator ShellItem(MenuItem menuItem) => new MenuShellItem(menuItem);
    }

    public class FlyoutItem : ShellItem
    {
        public FlyoutDisplayOptions FlyoutDisplayOptions { get; set; }
    }

    /// <summary>A menu item placed among the Shell's items: a flyout entry that runs the item.</summary>
    public sealed class MenuShellItem : ShellItem
    {
        internal MenuShellItem(MenuItem menuItem)
        {
            MenuItem = menuItem;
            Title = menuItem.Text;
            menuItem.Parent = this;
        }

        public MenuItem MenuItem { get; }
    }

    [ContentProperty(nameof(Items))]
    public class Shell : Page
    {
        public static readonly BindableProperty ForegroundColorProperty = BindableProperty.Create(nameof(ForegroundColor), typeof(Color), typeof(Shell), default(Color));
        public static readonly BindableProperty TitleColorProperty = BindableProperty.Create(nameof(TitleColor), typeof(Color), typeof(Shell), default(Color));
        public static readonly BindableProperty UnselectedColorProperty = BindableProperty.Create(nameof(UnselectedColor), typeof(Color), typeof(Shell), default(Color));
        public static readonly BindableProperty FlyoutBackgroundColorProperty = BindableProperty.Create(nameof(FlyoutBackgroundColor), typeof(Color), typeof(Shell), default(Color));
        public static readonly BindableProperty FlyoutHeaderProperty = BindableProperty.Create(nameof(FlyoutHeader), typeof(object), typeof(Shell), null, propertyChanged: (b, o, n) =>
        {
            if (n is Element header)
                header.Parent = (Element)b;
        });
        ShellItem currentItem;

        public Shell()
        {
            var items = new ElementCollection<ShellItem>(this);
            items.CollectionChanged += (s, e) => currentItem ??= items.FirstOrDefault(i => !(i is MenuShellItem));
            Items = items;
        }

        public static Shell Current => Application.Current?.MainPage as Shell;

        public IList<ShellItem> Items { get; }
        public Color ForegroundColor { get => (Color)GetValue(ForegroundColorProperty); set => SetValue(ForegroundColorProperty, value); }
        public Color TitleColor { get => (Color)GetValue(TitleColorProperty); set => SetValue(TitleColorProperty, value); }
        public Color UnselectedColor { get => (Color)GetValue(UnselectedColorProperty); set => SetValue(UnselectedColorProperty, value); }
        public Color FlyoutBackgroundColor { get => (Color)GetValue(FlyoutBackgroundColorProperty); set => SetValue(FlyoutBackgroundColorProperty, value); }
        public object FlyoutHeader { get => GetValue(FlyoutHeaderProperty); set => SetValue(FlyoutHeaderProperty, value); }
        public DataTemplate ItemTemplate { get; set; }
        public DataTemplate MenuItemTemplate { get; set; }
        public bool FlyoutIsPresented { get; set; }

        public ShellItem CurrentItem
        {
            get => currentItem;
            set
            {
                currentItem = value;
                Application.Current?.UpdateShownPage();
            }
        }

        /// <summary>The top page of the current section.</summary>
        public Page CurrentPage => CurrentItem?.CurrentItem?.Stack.LastOrDefault();

        public override INavigation Navigation => CurrentItem?.CurrentItem?.ChildNavigation ?? base.Navigation;

        public override IEnumerable<Element> LogicalChildren => Items.Concat<Element>(FlyoutHeader is Element header ? new[] { header } : Enumerable.Empty<Element>());
    }

    public class Application : Element
    {
        static Application current;
        ResourceDictionary resources;
        Page mainPage;
        Page shownPage;
        bool started;
        OSAppTheme requestedTheme;

        public Application()
        {
            current = this;
        }

        public static Application Current { get => current; set => current = value; }

        internal List<Page> ModalPages { get; } = new List<Page>();

        public Page MainPage
        {
            get => mainPage;
            set
            {
                mainPage = value;
                value.Parent = this;
                UpdateShownPage();
            }
        }

        public ResourceDictionary Resources
        {
            get => resources ??= new ResourceDictionary();
            set
            {
                resources = value;
                RefreshAll();
            }
        }

        internal override ResourceDictionary OwnResources => resources;

        /// <summary>The system theme; the host changes it, which raises RequestedThemeChanged.</summary>
        public OSAppTheme RequestedTheme
        {
            get => requestedTheme;
            // This setter exists only in this stub. In Xamarin.Forms, RequestedTheme is read-only
            // and comes from the platform or from UserAppTheme.
            set
            {
                if (requestedTheme == value)
                    return;
                requestedTheme = value;
                RequestedThemeChanged?.Invoke(this, new AppThemeChangedEventArgs(value));
                RefreshAll();
            }
        }

        public event EventHandler<AppThemeChangedEventArgs> RequestedThemeChanged;

        /// <summary>The page a person sees now: the top modal page, else the main page's current one.</summary>
        public Page ShownPage
        {
            get
            {
                var page = ModalPages.Count > 0 ? ModalPages[ModalPages.Count - 1] : MainPage;
                while (page is NavigationPage || page is Shell)
                    page = page is NavigationPage navigation ? navigation.CurrentPage : ((Shell)page).CurrentPage;
                return page;
            }
        }

        public override IEnumerable<Element> LogicalChildren => ModalPages.Prepend(MainPage).Where(p => p != null);

        /// <summary>Called by the platform once the application shows: OnStart, then the first page appears.</summary>
        public void SendStart()
        {
            OnStart();
            started = true;
            UpdateShownPage();
        }

        /// <summary>
        /// Pages get appearing and disappearing only from here. That happens once SendStart has
        /// run, and only when the shown page changes. In Xamarin.Forms the platform renderers raise
        /// them, and Page also exposes Appearing and Disappearing events, which this stub lacks.
        /// </summary>
        internal void UpdateShownPage()
        {
            if (!started)
                return;
            var now = ShownPage;
            if (now == shownPage)
                return;
            var old = shownPage;
            shownPage = now;
            old?.SendDisappearing();
            now?.SendAppearing();
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class XmlnsDefinitionAttribute : Attribute
    {
        public XmlnsDefinitionAttribute(string xmlNamespace, string clrNamespace)
        {
            XmlNamespace = xmlNamespace;
            ClrNamespace = clrNamespace;
        }

        public string XmlNamespace { get; }
        public string ClrNamespace { get; }
    }
}

namespace Xamarin.Forms.Internals
{
    public class AlertArguments
    {
        public AlertArguments(string title, string message, string accept, string cancel)
        {
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
        }

        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public TaskCompletionSource<bool> Result { get; } = new TaskCompletionSource<bool>();

        public void SetResult(bool result) => Result.TrySetResult(result);
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class iOS : IConfigPlatform
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    using FormsElement = Xamarin.Forms.Page;

    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.Create("UseSafeArea", typeof(bool), typeof(FormsElement), false);

        public static IPlatformElementConfiguration<iOS, FormsElement> SetUseSafeArea(this IPlatformElementConfiguration<iOS, FormsElement> config, bool value)
        {
            config.Element.SetValue(UseSafeAreaProperty, value);
            return config;
        }
    }
}
