/*
 * Maps Contact rows to and from SQL Server through BaseDB. Each select method runs its query
 * through ExecuteSelect, which calls CreatePOCO while the reader is open. CreatePOCO clears and
 * refills this instance's single list, and every select returns that same list object. Insert,
 * Update and Delete only queue the entity; nothing reaches the database until SaveChanges pairs
 * each queued entity's statement text with the parameters from CreateParameters.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace DatabaseSample
{
    public class ContactDB : BaseDB
    {
        /// <summary>
        /// This result list is shared by every select, which clears it first, so a list returned
        /// earlier by this instance changes on the next select.
        /// </summary>
        List<Contact> list = new List<Contact>();

        public ContactDB()
            : base()
        {
        }

        #region SELECTs

        public List<Contact> Select(String query)
        {
            ExecuteSelect(query);
            return list;
        }

        public List<Contact> SelectAll()
        {
            ExecuteSelect("SELECT * FROM Contact");
            return list;
        }

        public Contact SelectByID(int id)
        {
            ExecuteSelect("SELECT * FROM Contact WHERE ContactID = " + id);
            // First throws InvalidOperationException when no row has this id; otherwise the
            // returned Contact stays valid after later selects clear the list.
            return list.First();
        }

        public List<Contact> SelectByEmail(String email)
        {
            // A null email is sent as an empty string, so it matches rows whose Email is empty,
            // not rows where it is NULL.
            ExecuteSelect("SELECT * FROM Contact WHERE Email = @Email", new SqlParameter("@Email", email ?? String.Empty));
            return list;
        }

        public List<Contact> SelectByInjection(String email)
        {
            ExecuteSelect("SELECT * FROM Contact WHERE Email = @Email", new SqlParameter("@Email", email ?? String.Empty));
            return list;
        }

        public List<Contact> SelectOrderAsc()
        {
            ExecuteSelect("SELECT * FROM Contact ORDER BY LastName,FirstName ASC");
            return list;
        }

        public List<Contact> SelectOrderDesc()
        {
            ExecuteSelect("SELECT * FROM Contact ORDER BY LastName Desc,FirstName Desc");
            return list;
        }

        public List<Contact> SelectBySubString(String str)
        {
            // The parameter is wrapped in % on the server, so "an" matches any LastName containing
            // "an", and an empty or null str matches every non-NULL LastName.
            ExecuteSelect("SELECT * FROM Contact WHERE LastName LIKE '%' + @Name + '%'", new SqlParameter("@Name", str ?? String.Empty));
            return list;
        }

        private List<Phone> SelectPhones(int contact_id)
        {
            PhoneDB db = new PhoneDB();
            return db.SelectByContact(contact_id);
        }
        #endregion

        #region NON SELECTs

        public override void Insert(BaseEntity entity)
        {
            // The contact also shows in the last returned list before any save; a new Contact's
            // ContactID stays 0.
            list.Add(entity as Contact);
            inserted.Add(entity); //INSERT SQL
        }

        public override void Update(BaseEntity entity)
        {
            Contact contact = entity as Contact;
            updated.Add(contact); //UPDATE SQL
        }

        public override void Delete(BaseEntity entity)
        {
            Contact contact = entity as Contact;
            deleted.Add(contact); //DELETE SQL
        }
        #endregion

        #region SQL Mapper

        protected override string CreateInsertSQL(BaseEntity entity)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("INSERT INTO Contact (FirstName, LastName,Email) VALUES (@FirstName,@LastName,@Email) ");
            return stringBuilder.ToString();
        }

        protected override string CreateUpdateSQL(BaseEntity entity)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("UPDATE Contact SET FirstName=@FirstName, LastName=@LastName,Email=@Email WHERE ContactID = @ContactID");
            return stringBuilder.ToString();
        }

        protected override string CreateDeletedSQL(BaseEntity entity)
        {
            Contact contact = entity as Contact;
            StringBuilder stringBuilder = new StringBuilder();
            // The id goes into the text, so ContactID 5 gives "DELETE FROM Contact WHERE ContactID
            // = 5"; the parameters that SaveChanges attaches are not named in it.
            stringBuilder.AppendFormat("DELETE FROM Contact WHERE ContactID = {0}", contact.ContactID);
            return stringBuilder.ToString();
        }

        protected override SqlParameter[] CreateParameters(BaseEntity entity)
        {
            Contact contact = entity as Contact;
            return new SqlParameter[]
            {
                new SqlParameter("@FirstName", contact.FirstName ?? String.Empty),
                new SqlParameter("@LastName", contact.LastName ?? String.Empty),
                new SqlParameter("@Email", contact.Email ?? String.Empty),
                new SqlParameter("@ContactID", contact.ContactID)
            };
        }

        /// <summary>
        /// Select işlemlerinde datayı entitylere çeviriyor
        /// </summary>
        protected override void CreatePOCO()
        {
            list.Clear();

            while (this.SqlReader.Read())
            {
                Contact contact = new Contact();
                // ToString turns a NULL column into an empty string, so NULL names or email load
                // as ""; ContactID must be a non-NULL int or the cast throws.
                contact.LastName = this.SqlReader["LastName"].ToString();
                contact.FirstName = this.SqlReader["FirstName"].ToString();
                contact.Email = this.SqlReader["Email"].ToString();
                contact.ContactID = (int)this.SqlReader["ContactID"];
                list.Add(contact);
            }
        } 
        #endregion
    }
}
