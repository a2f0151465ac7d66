/*
 * A WPF dialog window that shows a text, an icon kind and a button set held in three dependency
 * properties, and can be dragged from its title area. The OK and Cancel handlers set DialogResult
 * to true or false. Once the native window exists, a hook on its window procedure adjusts every
 * proposed move so the dialog stays within a host window's bounds. The hook is removed again when
 * the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace App.Dialogs
{
  public sealed partial class MessageDialog : Window
  {
    /// <summary>
    /// Holds the source that OnSourceInitialized hooks, so that OnClosed can remove the same hook;
    /// it stays null until the native window exists.
    /// </summary>
    private HwndSource hwndSource;

    public MessageDialog()
    {
      InitializeComponent();
    }

    public static readonly DependencyProperty IndicatorProperty = DependencyProperty.Register(b.au(964785442), typeof (MessageBoxImage), typeof (MessageDialog), new PropertyMetadata(MessageBoxImage.None));
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(b.au(964785618), typeof (string), typeof (MessageDialog), new PropertyMetadata(string.Empty));
    public static readonly DependencyProperty ButtonProperty = DependencyProperty.Register(b.au(964785625), typeof (MessageBoxButton), typeof (MessageDialog), new PropertyMetadata(MessageBoxButton.OK));

    public MessageBoxImage Indicator {
      get => (MessageBoxImage) GetValue(IndicatorProperty);
      set => SetValue(IndicatorProperty, value);
    }

    public string Text
        {
            get => (string) GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

    public MessageBoxButton Button {
      get => (MessageBoxButton) GetValue(ButtonProperty);
      set => SetValue(ButtonProperty, value);
    }

    /// <summary>
    /// The hook is added here because the native handle is only available once the source has been
    /// initialized.
    /// </summary>
    protected override void OnSourceInitialized(EventArgs e)
    {
      base.OnSourceInitialized(e);

      var interopHelper = new WindowInteropHelper(this);
      hwndSource = HwndSource.FromHwnd(interopHelper.Handle);
      hwndSource.AddHook(WndProc);
    }

    protected override void OnClosed(EventArgs e)
    {
      // Relies on OnSourceInitialized having run first, since that is the only place hwndSource is
      // set.
      hwndSource.RemoveHook(WndProc);
      base.OnClosed(e);
    }

    private void OnTitleMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.ChangedButton == MouseButton.Left)
      {
        DragMove();
      }
    }

    private void OnOkClick(object sender, RoutedEventArgs e)
    {
      // On a window shown with ShowDialog, setting DialogResult closes it and makes ShowDialog
      // return this value.
      DialogResult = true;
    }

    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
    {
      // Only this message is handled: lparam points to a structure laid out as WindowPosition,
      // which is read, clamped and written back so the window uses the adjusted position.
      if (msg == 0x0046)
      {
        Window hostWindow = GetHostWindow();

        if (hostWindow != null)
        {
          var pos = (WindowPosition) Marshal.PtrToStructure(lparam, typeof (WindowPosition));
          
          double rightBorder = hostWindow.Left + hostWindow.Width;
          double bottomBorder = hostWindow.Top + hostWindow.Height;

          // Example: host Left 100 and Width 400 give rightBorder 500. For a dialog 150 wide, a
          // proposed x of 420 gives 570, which is at least 500, so x becomes 350; a proposed x of
          // 80 becomes 100.
          if (pos.PosX <= hostWindow.Left)
          {
            pos.PosX = (int) hostWindow.Left;
          }
          else if (pos.PosX + Width >= rightBorder)
          {
            pos.PosX = (int) (rightBorder - Width);
          }

          if (pos.PosY <= hostWindow.Top)
          {
            pos.PosY = (int) hostWindow.Top;
          }
          else if (pos.PosY + Height >= bottomBorder)
          {
            pos.PosY = (int) (bottomBorder - Height);
          }

          Marshal.StructureToPtr(pos, lparam, false);
        }
      }

      // Returns zero without setting handled, so default processing continues with the adjusted
      // position.
      return IntPtr.Zero;
    }

    private Window GetHostWindow()
    {
      // Adopts the main window as owner only when there is no owner yet, the main window is not
      // this dialog and it is visible. Otherwise it returns the existing Owner, which may be null,
      // and WndProc then leaves the position unchanged.
      Window w = Application.Current?.MainWindow;

      if (Owner == null && w != this && w?.IsVisible == true)
      {
        Owner = w;
      }

      return Owner;
    }

    /// <summary>
    /// Sequential layout keeps the field order that Marshal uses to read and write the native
    /// structure in place.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct WindowPosition
    {
      public IntPtr Handle;
      public IntPtr InsertAfter;
      public int PosX;
      public int PosY;
      public int Width;
      public int Height;
      public int Flags;
    }
  }
}
