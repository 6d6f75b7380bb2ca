/*
 * Packages a combo box, a menu and a tappable element into one control that a parent view
 * configures through styled properties. The parent can set or bind item sources, the combo
 * selection, the item template, the menu's enabled flag, the combo's minimum width and an unsaved
 * flag. A tap on the element becomes the ButtonChangedClick routed event, which bubbles up through
 * ancestor controls. Named inner controls are also exposed for direct access from code.
 */
using System;
using System.Collections;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Input;

namespace TalmeLia.Views.Controls;

public partial class MapEditorMenuControl : UserControl
{

    // --- ComboBox properties ---

    public static readonly StyledProperty<IEnumerable?> ComboItemsSourceProperty =
        AvaloniaProperty.Register<MapEditorMenuControl, IEnumerable?>(nameof(ComboItemsSource));

    /// <summary>
    /// Registered as two-way by default, so a binding with no explicit Mode also writes selection
    /// changes back to its source.
    /// </summary>
    public static readonly StyledProperty<object?> ComboSelectedItemProperty =
        AvaloniaProperty.Register<MapEditorMenuControl, object?>(nameof(ComboSelectedItem), defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    public static readonly StyledProperty<IDataTemplate?> ComboItemTemplateProperty =
        AvaloniaProperty.Register<MapEditorMenuControl, IDataTemplate?>(nameof(ComboItemTemplate));

    // --- Menu properties ---

    public static readonly StyledProperty<IEnumerable?> MenuItemsSourceProperty =
        AvaloniaProperty.Register<MapEditorMenuControl, IEnumerable?>(nameof(MenuItemsSource));

    /// <summary>
    /// No default is given, so the value is false until set.
    /// </summary>
    public static readonly StyledProperty<bool> MenuIsEnabledProperty =
        AvaloniaProperty.Register<MapEditorMenuControl, bool>(nameof(MenuIsEnabled));

    /// <summary>
    /// Falls back to 50 when no value is set or bound.
    /// </summary>
    public static readonly StyledProperty<double> ComboMinWidthProperty =
        AvaloniaProperty.Register<MapEditorMenuControl, double>(nameof(ComboMinWidth), 50);

    public static readonly StyledProperty<bool> ShowUnsavedProperty =
        AvaloniaProperty.Register<MapEditorMenuControl, bool>(nameof(ShowUnsaved));

    // --- Events ---

    public static readonly RoutedEvent<RoutedEventArgs> ButtonChangedClickEvent =
        RoutedEvent.Register<MapEditorMenuControl, RoutedEventArgs>(
            nameof(ButtonChangedClick), RoutingStrategies.Bubble);

    /// <summary>
    /// Handlers are stored through the routed event system, so subscribing with += and calling
    /// AddHandler with ButtonChangedClickEvent reach the same handler list.
    /// </summary>
    public event EventHandler<RoutedEventArgs> ButtonChangedClick
    {
        add => AddHandler(ButtonChangedClickEvent, value);
        remove => RemoveHandler(ButtonChangedClickEvent, value);
    }

    public MapEditorMenuControl()
    {
        // Loads the markup that creates the named children, so it has to run before any of the
        // accessors below is used.
        InitializeComponent();
    }

    // --- Expose controls ---
    public ComboBox ComboBoxControl => this.FindControl<ComboBox>("ComboMaps")!;
    /// <summary>
    /// Each access runs a fresh name lookup; the result is not cached.
    /// </summary>
    public Avalonia.Controls.Menu MenuControl => this.FindControl<Avalonia.Controls.Menu>("MenuOptions")!;
    public MenuItem RootMenuItem => this.FindControl<MenuItem>("MenuOptionsRoot")!;

    // --- Wrapper properties ---
    public IEnumerable? ComboItemsSource
    {
        get => GetValue(ComboItemsSourceProperty);
        set => SetValue(ComboItemsSourceProperty, value);
    }

    public object? ComboSelectedItem
    {
        get => GetValue(ComboSelectedItemProperty);
        set => SetValue(ComboSelectedItemProperty, value);
    }

    public IDataTemplate? ComboItemTemplate
    {
        get => GetValue(ComboItemTemplateProperty);
        set => SetValue(ComboItemTemplateProperty, value);
    }

    public IEnumerable? MenuItemsSource
    {
        get => GetValue(MenuItemsSourceProperty);
        set => SetValue(MenuItemsSourceProperty, value);
    }

    public bool MenuIsEnabled
    {
        get => GetValue(MenuIsEnabledProperty);
        set => SetValue(MenuIsEnabledProperty, value);
    }

    public double ComboMinWidth
    {
        get => GetValue(ComboMinWidthProperty);
        set => SetValue(ComboMinWidthProperty, value);
    }

    public bool ShowUnsaved
    {
        get => GetValue(ShowUnsavedProperty);
        set => SetValue(ShowUnsavedProperty, value);
    }

    /// <summary>
    /// Turns a tap gesture into the control's own ButtonChangedClick event, so listeners do not
    /// need to handle taps themselves.
    /// </summary>
    private void ButtonChanged_Tapped(object? sender, TappedEventArgs e)
    {
        RaiseEvent(new RoutedEventArgs(ButtonChangedClickEvent));
    }
}
