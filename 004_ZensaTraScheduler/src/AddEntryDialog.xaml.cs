/*
 * A WPF window that edits a time block's name, priority, random flag and timing. On OK it closes
 * only once the name is non-empty and the time editor reports no errors. Callers then read the
 * four properties. Name and priority are dependency properties; the random flag and time come
 * straight from the controls.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZensaTra.Scheduler
{
    /// <summary>
    /// Interaction logic for AddEntryDialog.xaml
    /// </summary>
    public partial class TimeBlockEditorDialog : Window
    {
        /// <summary>
        /// Registered with no default, so the name is null until it is set or bound.
        /// </summary>
        public static readonly DependencyProperty TimeBlockNameProperty =
            DependencyProperty.Register("TimeBlockName", typeof(string), typeof(TimeBlockEditorDialog));
        /// <summary>
        /// A new block starts at priority 1.
        /// </summary>
        public static readonly DependencyProperty PriorityProperty =
            DependencyProperty.Register("Priority", typeof(int), typeof(TimeBlockEditorDialog), new FrameworkPropertyMetadata(1));


        TimeBlock _timeBlock;
        public string TimeBlockName { get { return (string)GetValue(TimeBlockNameProperty); } set { SetValue(TimeBlockNameProperty, value); } }
        public int Priority { get { return (int)GetValue(PriorityProperty); } set { SetValue(PriorityProperty, value); } }

        /// <summary>
        /// IsChecked is a nullable bool; comparing it with true maps the unset state to false.
        /// </summary>
        public bool IsRandomTimeBlock { get { return rbTypeRnd.IsChecked == true; } }
        public Time Time { get { return timeEditor.Time; } }

        public TimeBlockEditorDialog()
        {
            InitializeComponent();

            Title = "New TimeBlock";
        }

        public TimeBlockEditorDialog(TimeBlock tb)
        {
            _timeBlock = tb;
            DataContext = tb;

            TimeBlockName = tb.Name;
            Priority = tb.Priority;

            InitializeComponent();

            // Done after InitializeComponent because timeEditor and the radio buttons exist only
            // then.
            timeEditor.Time = tb.Timing;
            rbTypeRnd.IsChecked = tb.IsRandom;
        }

        /// <summary>
        /// A missing name is reported first, and the time editor is checked only after that. Any
        /// message from CheckSanity keeps the window open; only setting DialogResult to true closes
        /// it.
        /// </summary>
        private void OKClickHandler(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(TimeBlockName))
            {
                MessageBox.Show("You have to set a name!");
            }
            else
            {
                string errors = timeEditor.CheckSanity();
                if (!string.IsNullOrEmpty(errors))
                {
                    MessageBox.Show(errors, "Error");
                }
                else
                    DialogResult = true;
            }
        }
    }
}
