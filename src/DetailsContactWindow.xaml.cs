/*
 * Dialog that edits one Contact through data binding: the window's DataContext is the Contact it
 * exposes, and OK or Cancel sets DialogResult, which closes the window and becomes the value
 * ShowDialog returns.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace DatabaseSample
{
    /// <summary>
    /// Interaction logic for DetailsContactWindow.xaml
    /// </summary>
    public partial class DetailsContactWindow : Window
    {
        public Contact Contact { get; set; }

        /// <summary>
        /// For Insert
        /// </summary>
        public DetailsContactWindow()
        {
            InitializeComponent();
            // A fresh Contact with ContactID 0, which the caller reads back from the Contact
            // property after OK.
            this.Contact = new Contact();
            this.DataContext = this.Contact;
        }

        /// <summary>
        /// For Update
        /// </summary>
        /// <param name="contact"></param>
        public DetailsContactWindow(Contact contact)
        {
            InitializeComponent();
            // The caller's own instance is bound, so bound edits land on that object, not on a
            // copy.
            this.Contact = contact;
            this.DataContext = this.Contact;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
