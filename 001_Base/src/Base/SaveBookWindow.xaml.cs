/*
 * Rounded progress window for saving books: Total and Progress are dependency properties, and
 * DataContext is set to the window itself before InitializeComponent so the XAML can bind to them.
 * The stop button only sets IsStopped, and the code doing the saving has to read that flag. Total
 * must be set before the window loads, because OnFormLoaded hides the stop button for totals under
 * 100.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace Base {
  /// <summary>
  /// Логика взаимодействия для SaveBookWindow.xaml
  /// </summary>
  public partial class SaveBookWindow : Window {
    public bool IsStopped = false;

    public static readonly DependencyProperty TotalProperty = DependencyProperty.Register(
      "Total", typeof( int ), typeof( SaveBookWindow ), new PropertyMetadata( 0 ) );

    public static readonly DependencyProperty ProgressProperty =DependencyProperty.Register(
      "Progress", typeof( int ), typeof( SaveBookWindow ), new PropertyMetadata( 0 ) );

    public SaveBookWindow() {
      this.DataContext=this;
      InitializeComponent();

      this.Loaded+=OnFormLoaded;
      this.Closing+=SaveBookWindow_Closing;
    }

    private void SaveBookWindow_Closing( object sender,CancelEventArgs e ) {
    }

    private void OnFormLoaded(object s,RoutedEventArgs e) {
      // Clips the window to the border's size with 22-pixel corner radii; ActualWidth and
      // ActualHeight are only known once Loaded fires.
      this.Clip=new RectangleGeometry(new Rect(new Size(border.ActualWidth,border.ActualHeight)),22,22);

      try {
        this.Topmost=true;
      } catch {
      }
      if( Total<100 ) {
        stopButton.Visibility=Visibility.Collapsed;
      }
    }

    public int Total {
      get {
        return (int)GetValue( TotalProperty );
      }
      set {
        SetValue( TotalProperty,value );
      }
    }

    public int Progress {
      get {
        return (int)GetValue( ProgressProperty );
      }
      set {
        SetValue( ProgressProperty,value );
      }
    }

    private void stopButton_Click( object sender,RoutedEventArgs e ) {
      IsStopped=true;
    }
  }
}
