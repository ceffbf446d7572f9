/*
 * Shows a note block in a rich text box inside its own window, and closes that window on Escape or
 * when focus rests on the window itself. The caller sets NoteBlock before the window loads,
 * because the Loaded handler puts that block into the box's document and then moves focus into the
 * box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

#pragma warning disable CS0108
namespace Base
{
    /// <summary>
    /// Логика взаимодействия для NoteWindow.xaml
    /// </summary>
    public partial class NoteWindow : Window
    {
        /// <summary>
        /// Backing dependency property for NoteBlock; it defaults to null.
        /// </summary>
        public static readonly DependencyProperty NoteBlockProperty =
    DependencyProperty.Register("NoteBlock", typeof(Block), typeof(NoteWindow), new PropertyMetadata(null));

        public Block NoteBlock
        {
            get
            {
                return (Block)GetValue(NoteBlockProperty);
            }

            set
            {
                SetValue(NoteBlockProperty, value);
            }
        }

        public NoteWindow()
        {
            this.InitializeComponent();
            Loaded += NoteWindow_Loaded;
            noteBox.Loaded += NoteBox_Loaded;
            noteBox.LostKeyboardFocus += NoteBox_LostKeyboardFocus;
            KeyDown += NoteWindow_KeyDown;
        }

        void NoteWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets an explicit width one unit above the box's width as laid out in the window,
            // before the note goes in.
            noteBox.Width = noteBox.ActualWidth + 1;
            // Places the block given through NoteBlock, so NoteBlock has to be set before the
            // window's Loaded event.
            noteBox.Document.Blocks.Add(NoteBlock);
            noteBox.Focus();
        }

        void NoteBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Closes only if the window itself, not the box, holds focus at the moment the box
            // finishes loading.
            if (IsFocused) Close();
        }

        void NoteBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The same check runs after the box loses keyboard focus: the window closes only when
            // focus is then on the window itself.
            if (IsFocused) Close();
        }

        void NoteWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }
    }
}
#pragma warning restore CS0108
