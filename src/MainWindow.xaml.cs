/*
 * Main contact window: it loads all contacts into Contacts at start, shows the selected contact's
 * details and phones, and sends add, update and delete through one ContactDB instance, saving each
 * change at once with SaveChanges. After an add or an update, btnFilter_Click reloads the list
 * using the filter text box.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace DatabaseSample
{
    public partial class MainWindow : Window
    {
        ContactDB db = new ContactDB();
        /// <summary>
        /// This is the same object as db's internal list, so later selects on db replace its
        /// contents.
        /// </summary>
        List<Contact> contactList;
        public ObservableCollection<Contact> Contacts { get; set; }
        private Contact selectedContact;

        public MainWindow()
        {
            InitializeComponent();
            contactList = db.SelectAll();
            Contacts = new ObservableCollection<Contact>(contactList);
            this.DataContext = this;
        }

        private void ListBox_Selected(object sender, RoutedEventArgs e)
        {
            //SelectedItem'ı Contact'a cevir
            selectedContact = lstPersons.SelectedItem as Contact;

            if (selectedContact != null)
            {
                PhoneDB db = new PhoneDB();
                // Phones load again on every selection, and each phone loads its contact and
                // prefix through further queries.
                selectedContact.PhoneList = db.SelectByContact(selectedContact.ContactID);
            }

            //Seçili kaydı detayları GridData'ya ata
            GridData.DataContext = selectedContact;
        }

        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            // ItemsSource is cleared first because Items.Clear throws while ItemsSource is in use.
            lstPersons.ItemsSource = null;
            lstPersons.Items.Clear();
            List<Contact> list = db.SelectBySubString(txtName.Text);
            Contacts = new ObservableCollection<Contact>(list);
            lstPersons.ItemsSource = Contacts;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DetailsContactWindow wndDetails = new DetailsContactWindow();
            if (wndDetails.ShowDialog() == true)
            {
                db.Insert(wndDetails.Contact);
                db.SaveChanges();
                // The refresh reuses the filter text, so the new contact appears only if its last
                // name matches that text.
                btnFilter_Click(sender, e);
            }
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (selectedContact == null)
                return;

            DetailsContactWindow wndDetails = new DetailsContactWindow(selectedContact);
            if (wndDetails.ShowDialog() == true)
            {
                db.Update(selectedContact);
                db.SaveChanges();
            }
            // This also runs when the dialog is cancelled, reloading fresh Contact objects from
            // the database.
            btnFilter_Click(sender, e);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (selectedContact == null)
                return;

            MessageBoxResult result = MessageBox.Show("Are you sure you want to delete " + selectedContact.FullName + "?", "Delete",
                MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                Contact contact = selectedContact;
                // Only the bound collection entry and the database row are removed; the list is
                // not reloaded.
                Contacts.Remove(contact);
                db.Delete(contact);
                db.SaveChanges();
                selectedContact = null;

            }
        }
    }
}
