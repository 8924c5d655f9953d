/*
 * Records a keyboard shortcut into the two-way Gesture string. Focusing the display box starts
 * recording and shows RecordHint. The next non-modifier key pressed while at least one modifier is
 * held is formatted through HotkeyGesture.Format. Escape restores the gesture held when focus
 * arrived, and Delete or Backspace clear it. Each of these outcomes then clears keyboard focus.
 * UpdateDisplayText does all redrawing and also sets HasGesture, and the change callbacks route
 * into it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Detour.Core.Input;

namespace Detour.Views.Controls;

public partial class HotkeyInput
{
    /// <summary>
    /// BindsTwoWayByDefault lets a plain binding write recorded gestures back to its source.
    /// OnGestureChanged redraws even while recording, so a newly formatted gesture replaces the
    /// hint at once.
    /// </summary>
    public static readonly DependencyProperty GestureProperty =
        DependencyProperty.Register(
            nameof(Gesture),
            typeof(string),
            typeof(HotkeyInput),
            new FrameworkPropertyMetadata(
                string.Empty,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnGestureChanged));

    /// <summary>
    /// RecordHint and NotSetText redraw through OnDisplayMetadataChanged, which skips the redraw
    /// while recording so the hint on screen is not overwritten.
    /// </summary>
    public static readonly DependencyProperty RecordHintProperty =
        DependencyProperty.Register(
            nameof(RecordHint),
            typeof(string),
            typeof(HotkeyInput),
            new PropertyMetadata(string.Empty, OnDisplayMetadataChanged));

    public static readonly DependencyProperty NotSetTextProperty =
        DependencyProperty.Register(
            nameof(NotSetText),
            typeof(string),
            typeof(HotkeyInput),
            new PropertyMetadata(string.Empty, OnDisplayMetadataChanged));

    /// <summary>
    /// ClearHint has no change callback and is not read anywhere in this code-behind.
    /// </summary>
    public static readonly DependencyProperty ClearHintProperty =
        DependencyProperty.Register(
            nameof(ClearHint),
            typeof(string),
            typeof(HotkeyInput),
            new PropertyMetadata(string.Empty));

    /// <summary>
    /// HasGesture is written only by UpdateDisplayText, through the private setter.
    /// </summary>
    public static readonly DependencyProperty HasGestureProperty =
        DependencyProperty.Register(
            nameof(HasGesture),
            typeof(bool),
            typeof(HotkeyInput),
            new PropertyMetadata(false));

    /// <summary>
    /// Snapshot of Gesture taken on focus; Escape restores it, and null falls back to an empty
    /// string.
    /// </summary>
    private string? _gestureBeforeRecord;
    /// <summary>
    /// True from GotFocus until LostFocus; OnDisplayMetadataChanged checks it.
    /// </summary>
    private bool _isRecording;

    public HotkeyInput()
    {
        InitializeComponent();
        // Default values raise no change callbacks, so the initial text has to be drawn here.
        UpdateDisplayText();
    }

    public string Gesture
    {
        get => (string)GetValue(GestureProperty);
        // The null-to-empty conversion applies only to assignments through this wrapper; bindings
        // call SetValue on the dependency property directly.
        set => SetValue(GestureProperty, value ?? string.Empty);
    }

    public string RecordHint
    {
        get => (string)GetValue(RecordHintProperty);
        set => SetValue(RecordHintProperty, value);
    }

    public string NotSetText
    {
        get => (string)GetValue(NotSetTextProperty);
        set => SetValue(NotSetTextProperty, value);
    }

    public string ClearHint
    {
        get => (string)GetValue(ClearHintProperty);
        set => SetValue(ClearHintProperty, value);
    }

    public bool HasGesture
    {
        get => (bool)GetValue(HasGestureProperty);
        private set => SetValue(HasGestureProperty, value);
    }

    private static void OnGestureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is HotkeyInput input)
        {
            input.UpdateDisplayText();
        }
    }

    private static void OnDisplayMetadataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is HotkeyInput input && !input._isRecording)
        {
            input.UpdateDisplayText();
        }
    }

    private void DisplayBox_OnGotFocus(object sender, RoutedEventArgs e)
    {
        _isRecording = true;
        _gestureBeforeRecord = Gesture;
        DisplayBox.Text = RecordHint;
        // Selecting the hint text keeps it highlighted while waiting for a key.
        DisplayBox.SelectAll();
    }

    private void DisplayBox_OnLostFocus(object sender, RoutedEventArgs e)
    {
        _isRecording = false;
        UpdateDisplayText();
    }

    /// <summary>
    /// The first click on an unfocused box only focuses it. Marking the click handled stops any
    /// further handling of it by the box.
    /// </summary>
    private void DisplayBox_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (!DisplayBox.IsFocused)
        {
            DisplayBox.Focus();
            e.Handled = true;
        }
    }

    private void DisplayBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Tab is left unhandled so focus can still move out of the control.
        if (e.Key == Key.Tab)
        {
            return;
        }

        // Every other key is handled, so keystrokes never reach the TextBox as typed text.
        e.Handled = true;

        if (e.Key == Key.Escape)
        {
            Gesture = _gestureBeforeRecord ?? string.Empty;
            Keyboard.ClearFocus();
            return;
        }

        // Delete and Backspace both clear the gesture rather than record it.
        if (e.Key == Key.Delete || e.Key == Key.Back)
        {
            Gesture = string.Empty;
            Keyboard.ClearFocus();
            return;
        }

        // With Alt held WPF reports Key.System and the real key in SystemKey.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;

        // A modifier pressed on its own keeps recording. Alt alone arrives as Key.System with
        // SystemKey set to LeftAlt or RightAlt, and both are matched here.
        if (IsModifierKey(key))
        {
            return;
        }

        // Keyboard.Modifiers reads the live modifier state. For example, Ctrl+Shift+K gives
        // Format(Control|Shift, K), while a bare K returns here and recording continues.
        var modifiers = Keyboard.Modifiers;
        if (modifiers == ModifierKeys.None)
        {
            return;
        }

        Gesture = HotkeyGesture.Format(modifiers, key);
        Keyboard.ClearFocus();
    }

    /// <summary>
    /// Empties the gesture, then focuses the box so a new one can be recorded.
    /// </summary>
    private void ClearButton_OnClick(object sender, RoutedEventArgs e)
    {
        Gesture = string.Empty;
        DisplayBox.Focus();
    }

    /// <summary>
    /// HasGesture is false for empty or whitespace gestures. GetDisplayText receives NotSetText
    /// along with the gesture.
    /// </summary>
    private void UpdateDisplayText()
    {
        HasGesture = !string.IsNullOrWhiteSpace(Gesture);
        DisplayBox.Text = HotkeyGesture.GetDisplayText(Gesture, NotSetText);
    }

    private static bool IsModifierKey(Key key)
    {
        return key is Key.LeftCtrl or Key.RightCtrl
            or Key.LeftAlt or Key.RightAlt
            or Key.LeftShift or Key.RightShift
            or Key.LWin or Key.RWin
            or Key.System;
    }
}
