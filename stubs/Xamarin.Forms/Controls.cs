// Stands in for Xamarin.Forms (controls): the views, layouts and items views that the XAML uses, with their properties and events. It draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum TextAlignment { Start, Center, End }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum ClearButtonVisibility { Never, WhileEditing }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum SelectionMode { None, Single, Multiple }
    public enum ListViewSelectionMode { None, Single }
    public enum ListViewCachingStrategy { RetainElement, RecycleElement, RecycleElementAndDataTemplate }
    public enum SeparatorVisibility { Default, None }
    public enum ItemsLayoutOrientation { Vertical, Horizontal }
    public enum SnapPointsType { None, Mandatory, MandatorySingle }
    public enum SnapPointsAlignment { Start, Center, End }

    /// <summary>
    /// A collection whose items get the owner as their parent.
    /// </summary>
    public class ElementCollection<T> : ObservableCollection<T> where T : class
    {
        readonly Element owner;

        public ElementCollection(Element owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (item is Element element)
                element.Parent = owner;
        }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Transparent);
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1.0);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1.0);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null, propertyChanged: (b, o, n) => (n as Style)?.ApplyTo((VisualElement)b));
        ResourceDictionary resources;

        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public double Width { get; private set; } = -1;
        public double Height { get; private set; } = -1;

        public ResourceDictionary Resources
        {
            get => resources ??= new ResourceDictionary();
            set
            {
                resources = value;
                RefreshResourcesDeep();
            }
        }

        internal override ResourceDictionary OwnResources => resources;

        /// <summary>
        /// Only the width and height of the bounds are kept and X and Y are dropped. Xamarin.Forms
        /// keeps the whole rectangle in Bounds and raises SizeChanged when the size changes.
        /// </summary>
        public void Layout(Rectangle bounds)
        {
            Width = bounds.Width;
            Height = bounds.Height;
            OnSizeAllocated(Width, Height);
        }

        protected virtual void OnSizeAllocated(double width, double height)
        {
        }
    }

    public interface IGestureRecognizer
    {
    }

    public sealed class TapGestureRecognizer : Element, IGestureRecognizer
    {
        public event EventHandler Tapped;

        /// <summary>
        /// Only Tapped is raised, with empty arguments. This stub has no Command or
        /// CommandParameter, whereas the Xamarin.Forms recognizer also runs its Command when
        /// tapped.
        /// </summary>
        public void SendTapped(View sender)
        {
            Tapped?.Invoke(sender, EventArgs.Empty);
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));

        public View()
        {
            GestureRecognizers = new ElementCollection<IGestureRecognizer>(this);
        }

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers { get; }
    }

    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout), false);

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }

        public void ForceLayout()
        {
            if (Width >= 0)
                Layout(new Rectangle(0, 0, Width, Height));
        }
    }

    [ContentProperty(nameof(Children))]
    public abstract class Layout<T> : Layout where T : View
    {
        protected Layout()
        {
            Children = new ElementCollection<T>(this);
        }

        public IList<T> Children { get; }

        public override IEnumerable<Element> LogicalChildren => Children;
    }

    /// <summary>
    /// Children are kept but never measured or placed, and there is no Spacing property as there is
    /// in Xamarin.Forms.
    /// </summary>
    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);

        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
    }

    public sealed class RowDefinition
    {
        public GridLength Height { get; set; }
    }

    public sealed class ColumnDefinition
    {
        public GridLength Width { get; set; }
    }

    /// <summary>
    /// Only Row, Column and ColumnSpan are attached here, while Xamarin.Forms Grid also has
    /// RowSpan. No child is ever placed in a cell.
    /// </summary>
    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);

        public IList<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public IList<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
    }

    [ContentProperty(nameof(Content))]
    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null, propertyChanged: (b, o, n) =>
        {
            if (n is View view)
                view.Parent = (Element)b;
        });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public override IEnumerable<Element> LogicalChildren => Content == null ? Enumerable.Empty<Element>() : new[] { Content };
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), default(Color));
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
    }

    public class ScrollView : ContentView
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);

        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
    }

    public class RefreshView : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(RefreshView), false, BindingMode.TwoWay, (b, o, n) =>
        {
            var view = (RefreshView)b;
            if ((bool)n && view.Command != null && view.Command.CanExecute(null))
                view.Command.Execute(null);
        });
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(RefreshView));

        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Label), default(Color));
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Label), 14.0);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(Label));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(Label));
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(Label));
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(Label), LineBreakMode.WordWrap);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Label), default(Thickness));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    }

    /// <summary>
    /// Keeps an element's enabled state in step with its command's CanExecute.
    /// </summary>
    internal static class CommandState
    {
        public static void Follow(BindableObject element, object oldCommand, object newCommand, Func<object> parameter, BindableProperty enabled)
        {
            void Update(object sender, EventArgs e) => element.SetValueCore(enabled, ((ICommand)sender).CanExecute(parameter()));
            if (oldCommand is ICommand old)
                old.CanExecuteChanged -= Update;
            if (newCommand is ICommand command)
            {
                command.CanExecuteChanged += Update;
                Update(command, EventArgs.Empty);
            }
        }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Button));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Button), default(Color));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Button));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Button), null, propertyChanged: (b, o, n) =>
            CommandState.Follow(b, o, n, () => ((Button)b).CommandParameter, IsEnabledProperty));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public event EventHandler Clicked;

        public void SendClicked()
        {
            if (!IsEnabled)
                return;
            Command?.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue)
        {
            OldTextValue = oldTextValue;
            NewTextValue = newTextValue;
        }

        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    /// <summary>
    /// There is no Completed event here, unlike the Xamarin.Forms Entry, so only TextChanged
    /// reports edits.
    /// </summary>
    public class Entry : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Entry), null, BindingMode.TwoWay, (b, o, n) =>
            ((Entry)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Entry), default(Color));
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(Entry));
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(Entry), Keyboard.Default);
        public static readonly BindableProperty ClearButtonVisibilityProperty = BindableProperty.Create(nameof(ClearButtonVisibility), typeof(ClearButtonVisibility), typeof(Entry));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public ClearButtonVisibility ClearButtonVisibility { get => (ClearButtonVisibility)GetValue(ClearButtonVisibilityProperty); set => SetValue(ClearButtonVisibilityProperty, value); }

        public event EventHandler<TextChangedEventArgs> TextChanged;
    }

    /// <summary>
    /// No CheckedChanged event is raised here, unlike the Xamarin.Forms CheckBox, so only the
    /// IsChecked property and its bindings see changes.
    /// </summary>
    public class CheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay);

        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
    }

    /// <summary>
    /// Only Source is kept and nothing is loaded from it. There is no Aspect property as there is
    /// on the Xamarin.Forms Image.
    /// </summary>
    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(Image));

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(BoxView), default(Color));

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    /// <summary>
    /// Source is only stored and no page is loaded. There are no Navigating or Navigated events as
    /// in Xamarin.Forms.
    /// </summary>
    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView));

        public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    }

    public class IndicatorView : View
    {
        public static readonly BindableProperty IndicatorColorProperty = BindableProperty.Create(nameof(IndicatorColor), typeof(Color), typeof(IndicatorView), default(Color));
        public static readonly BindableProperty SelectedIndicatorColorProperty = BindableProperty.Create(nameof(SelectedIndicatorColor), typeof(Color), typeof(IndicatorView), default(Color));
        public static readonly BindableProperty IndicatorSizeProperty = BindableProperty.Create(nameof(IndicatorSize), typeof(double), typeof(IndicatorView), 6.0);

        public Color IndicatorColor { get => (Color)GetValue(IndicatorColorProperty); set => SetValue(IndicatorColorProperty, value); }
        public Color SelectedIndicatorColor { get => (Color)GetValue(SelectedIndicatorColorProperty); set => SetValue(SelectedIndicatorColorProperty, value); }
        public double IndicatorSize { get => (double)GetValue(IndicatorSizeProperty); set => SetValue(IndicatorSizeProperty, value); }
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };

        public static ImageSource FromUri(Uri uri) => uri.IsAbsoluteUri ? new UriImageSource { Uri = uri } : throw new ArgumentException("uri is relative");

        /// <summary>
        /// Only URIs whose scheme starts with "http" become a UriImageSource here, and any other
        /// string becomes a file source. Xamarin.Forms sends every absolute URI that is not a file
        /// URI to FromUri.
        /// </summary>
        public static implicit operator ImageSource(string source) => Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http") ? FromUri(uri) : FromFile(source);

        public static implicit operator ImageSource(Uri uri) => uri == null ? null : uri.IsAbsoluteUri ? FromUri(uri) : FromFile(uri.OriginalString);
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }

        public override string ToString() => "File: " + File;
    }

    public sealed class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }

        public override string ToString() => "Uri: " + Uri;
    }

    public abstract class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(Uri url) => url == null ? null : new UrlWebViewSource { Url = url.AbsoluteUri };

        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
    }

    public class UrlWebViewSource : WebViewSource
    {
        public string Url { get; set; }

        public override string ToString() => "Url: " + Url;
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public string Html { get; set; }

        public override string ToString() => "Html: " + Html;
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IEnumerable<object> previousSelection, IEnumerable<object> currentSelection)
        {
            PreviousSelection = previousSelection.ToList();
            CurrentSelection = currentSelection.ToList();
        }

        public IReadOnlyList<object> PreviousSelection { get; }
        public IReadOnlyList<object> CurrentSelection { get; }
    }

    public interface IItemsLayout
    {
    }

    public class GridItemsLayout : IItemsLayout
    {
        public ItemsLayoutOrientation Orientation { get; set; }
        public int Span { get; set; } = 1;
    }

    public class LinearItemsLayout : IItemsLayout
    {
        public ItemsLayoutOrientation Orientation { get; set; }
        public SnapPointsType SnapPointsType { get; set; }
        public SnapPointsAlignment SnapPointsAlignment { get; set; }
    }

    /// <summary>
    /// Realises one element per item of an items source through a template (or selector), kept current as the source changes, from any thread.
    /// </summary>
    internal sealed class ItemRealizer
    {
        readonly Element owner;
        INotifyCollectionChanged watched;

        public ItemRealizer(Element owner)
        {
            this.owner = owner;
        }

        public List<Element> Elements { get; private set; } = new List<Element>();
        public IEnumerable Source { get; private set; }
        public DataTemplate Template { get; private set; }

        public void Reset(IEnumerable source, DataTemplate template)
        {
            if (watched != null)
                watched.CollectionChanged -= SourceChanged;
            Source = source;
            Template = template;
            watched = source as INotifyCollectionChanged;
            Elements = new List<Element>();
            if (watched != null)
                watched.CollectionChanged += SourceChanged;
            Rebuild();
        }

        void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(Rebuild);
        }

        void Rebuild()
        {
            List<object> items;
            while (true)
            {
                try
                {
                    items = Source?.Cast<object>().ToList() ?? new List<object>();
                    break;
                }
                catch (InvalidOperationException)
                {
                }
            }
            var old = new Dictionary<object, Element>(ReferenceEqualityComparer.Instance);
            foreach (var element in Elements)
                old.TryAdd(element.BindingContext ?? element, element);
            Elements = items.Select(item => old.TryGetValue(item, out var existing) ? existing : Create(item)).ToList();
        }

        Element Create(object item)
        {
            var template = Template is DataTemplateSelector selector ? selector.SelectTemplate(item, owner) : Template;
            var element = template?.CreateContent() as Element ?? new Label { Text = item?.ToString() };
            element.BindingContext = item;
            element.Parent = owner;
            return element;
        }
    }

    /// <summary>
    /// Every item gets its element as soon as ItemsSource or ItemTemplate is set or the source
    /// changes, with no virtualisation. Xamarin.Forms creates item views only as they scroll into
    /// view.
    /// </summary>
    public class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView), null, propertyChanged: (b, o, n) => ((ItemsView)b).Realize());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null, propertyChanged: (b, o, n) => ((ItemsView)b).Realize());
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.Create(nameof(EmptyView), typeof(object), typeof(ItemsView), null, propertyChanged: (b, o, n) =>
        {
            if (n is Element element)
                element.Parent = (Element)b;
        });
        public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Create(nameof(ItemsLayout), typeof(IItemsLayout), typeof(ItemsView));
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ItemsView));
        internal readonly ItemRealizer Realizer;

        public ItemsView()
        {
            Realizer = new ItemRealizer(this);
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object EmptyView { get => GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }
        public IItemsLayout ItemsLayout { get => (IItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }

        /// <summary>The view realised for each item, in the items' order.</summary>
        public IReadOnlyList<Element> RealizedItems => Realizer.Elements;

        public override IEnumerable<Element> LogicalChildren => Realizer.Elements.Count > 0 || !(EmptyView is Element empty) ? Realizer.Elements : new[] { empty };

        void Realize()
        {
            Realizer.Reset(ItemsSource, ItemTemplate);
        }
    }

    /// <summary>
    /// Only IndicatorView is added here. Xamarin.Forms CarouselView also has Position and
    /// CurrentItem, so no item is ever current in this stub.
    /// </summary>
    public class CarouselView : ItemsView
    {
        public static readonly BindableProperty IndicatorViewProperty = BindableProperty.Create(nameof(IndicatorView), typeof(IndicatorView), typeof(CarouselView));

        public IndicatorView IndicatorView { get => (IndicatorView)GetValue(IndicatorViewProperty); set => SetValue(IndicatorViewProperty, value); }
    }

    /// <summary>
    /// The selected items of a view: the bound list itself, raising SelectionChanged when changed through it.
    /// </summary>
    internal sealed class SelectionList : Collection<object>
    {
        readonly SelectableItemsView owner;
        readonly IList<object> items;

        public SelectionList(SelectableItemsView owner, IList<object> items) : base(items)
        {
            this.owner = owner;
            this.items = items;
        }

        void Change(Action change)
        {
            var previous = items.ToList();
            change();
            owner.RaiseSelectionChanged(previous, items.ToList());
        }

        protected override void InsertItem(int index, object item) => Change(() => base.InsertItem(index, item));

        protected override void RemoveItem(int index) => Change(() => base.RemoveItem(index));

        protected override void ClearItems() => Change(() => base.ClearItems());
    }

    public class SelectableItemsView : ItemsView
    {
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SelectableItemsView));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SelectableItemsView), null, BindingMode.TwoWay, (b, o, n) =>
            ((SelectableItemsView)b).RaiseSelectionChanged(o == null ? new object[0] : new[] { o }, n == null ? new object[0] : new[] { n }));
        public static readonly BindableProperty SelectedItemsProperty = BindableProperty.Create(nameof(SelectedItems), typeof(IList<object>), typeof(SelectableItemsView), null, BindingMode.OneWay);

        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public IList<object> SelectedItems
        {
            get
            {
                if (!(GetValue(SelectedItemsProperty) is IList<object> items))
                    SetValueCore(SelectedItemsProperty, items = new List<object>());
                // Each read wraps the stored list in a new SelectionList, so two reads give
                // different objects, though changes through either reach the same list and raise
                // SelectionChanged. Xamarin.Forms returns the same stored list on every read.
                return new SelectionList(this, items);
            }
            set => SetValue(SelectedItemsProperty, value);
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        internal void RaiseSelectionChanged(IEnumerable<object> previous, IEnumerable<object> current)
        {
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(previous, current));
        }
    }

    public class CollectionView : SelectableItemsView
    {
    }

    public abstract class Cell : Element
    {
    }

    [ContentProperty(nameof(View))]
    public class ViewCell : Cell
    {
        View view;

        public View View
        {
            get => view;
            set
            {
                view = value;
                view.Parent = this;
            }
        }

        public override IEnumerable<Element> LogicalChildren => view == null ? Enumerable.Empty<Element>() : new[] { view };
    }

    public class ListView : ItemsView
    {
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView));
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView));
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListViewSelectionMode), typeof(ListView), ListViewSelectionMode.Single);

        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public ListViewCachingStrategy CachingStrategy { get; set; }

        /// <summary>A pull to refresh: refreshing starts and the refresh command runs.</summary>
        public void BeginRefresh()
        {
            if (!IsPullToRefreshEnabled)
                return;
            // No Refreshing event is raised here, unlike the Xamarin.Forms ListView. Only
            // IsRefreshing and RefreshCommand show that a refresh began.
            SetValueCore(IsRefreshingProperty, true);
            if (RefreshCommand != null && RefreshCommand.CanExecute(null))
                RefreshCommand.Execute(null);
        }
    }
}
