/*
 * Contact record with an id, names, an email, and an optional phone list that MainWindow fills
 * when the contact is selected.
 */
using System.Collections.Generic;

namespace DatabaseSample
{
    public class Contact : BaseEntity
    {
        public int ContactID { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string Email { get; set; }

        public List<Phone> PhoneList { get; set; } 

        /// <summary>
        /// Last name first, joined by a space; a null part becomes empty, so LastName "L" with a
        /// null FirstName gives "L ".
        /// </summary>
        public string FullName
        {
            get { return this.LastName + " " + this.FirstName; }
        }
    }
}
