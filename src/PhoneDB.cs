/*
 * Maps Phone rows to and from SQL Server through BaseDB, with the same queue-then-SaveChanges flow
 * and single shared result list as ContactDB. Loading a phone turns its ContactID and
 * PhonePrefixID into full objects by querying ContactDB and PhonePrefixDB for each row while this
 * instance's reader is still open. Each of those helpers creates its own SqlConnection, so their
 * queries do not use the open reader's connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace DatabaseSample
{
    public class PhoneDB : BaseDB
    {
        /// <summary>
        /// Every select clears and refills this list, and each returned list is this same object.
        /// </summary>
        List<Phone> list = new List<Phone>();
        public PhoneDB()
            : base()
        {
        }

        #region SELECTs
        public List<Phone> Select(String query)
        {
            ExecuteSelect(query);
            return list;
        }
        public Phone SelectByID(int id)
        {
            ExecuteSelect("SELECT * FROM Phone WHERE PhoneID = " + id);
            return list.First();
        }

        public List<Phone> SelectByContact(int contact_id)
        {
            // Returns an empty list when the contact has no phones.
            ExecuteSelect("SELECT * FROM Phone WHERE ContactID = " + contact_id);
            return list;
        }
        #endregion

        #region NON SELECTs
        public override void Insert(BaseEntity entity)
        {
            list.Add(entity as Phone);
            inserted.Add(entity); //INSERT SQL
        }

        public override void Update(BaseEntity entity)
        {
            Phone phone = entity as Phone;
            updated.Add(phone);
        }

        public override void Delete(BaseEntity entity)
        {
            Phone phone = entity as Phone;
            deleted.Add(phone); //DELETE SQL
        }
        #endregion

        #region SQL Mapper

        protected override string CreateInsertSQL(BaseEntity entity)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(
                "INSERT INTO Phone (ContactID, Number,PhonePrefixID) VALUES (@ContactID,@Number,@PhonePrefixID) ");
            return stringBuilder.ToString();
        }

        protected override string CreateUpdateSQL(BaseEntity entity)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(
                "UPDATE Phone SET ContactID=@ContactID, Number=@Number,PhonePrefixID=@PhonePrefixID WHERE PhoneID = @PhoneID");
            return stringBuilder.ToString();
        }

        protected override string CreateDeletedSQL(BaseEntity entity)
        {
            Phone phone = entity as Phone;
            StringBuilder stringBuilder = new StringBuilder();
            // The id goes inline, so PhoneID 3 gives "DELETE FROM Phone WHERE PhoneID = 3".
            stringBuilder.AppendFormat("DELETE FROM Phone WHERE PhoneID = {0}", phone.PhoneID);
            return stringBuilder.ToString();
        }

        protected override SqlParameter[] CreateParameters(BaseEntity entity)
        {
            Phone phone = entity as Phone;
            return new SqlParameter[]
            {
                new SqlParameter("@ContactID", phone.Contact != null ? (object)phone.Contact.ContactID : DBNull.Value),
                new SqlParameter("@Number", phone.Number ?? String.Empty),
                new SqlParameter("@PhonePrefixID", phone.PhonePrefix != null ? (object)phone.PhonePrefix.PhonePrefixID : DBNull.Value),
                new SqlParameter("@PhoneID", phone.PhoneID)
            };
        }

        protected override void CreatePOCO()
        {
            // These helpers are created once per load and reused for every row; SelectByID returns
            // the element, not the list, so earlier rows keep their objects when a helper's list
            // is refilled.
            ContactDB cdb = new ContactDB();
            PhonePrefixDB pdb = new PhonePrefixDB();

            list.Clear();
            while (this.SqlReader.Read())
            {
                Phone p = new Phone();
                p.Contact = this.SqlReader["ContactID"] != DBNull.Value ? cdb.SelectByID((int)this.SqlReader["ContactID"]) : null;
                p.Number = this.SqlReader["Number"].ToString();
                // A NULL ContactID or PhonePrefixID leaves Contact or PhonePrefix null; an id with no
                // row throws, and the load with it.
                p.PhonePrefix = this.SqlReader["PhonePrefixID"] != DBNull.Value ? pdb.SelectByID((int)this.SqlReader["PhonePrefixID"]) : null;
                // PhoneID must be a non-NULL int or the cast throws.
                p.PhoneID = (int)SqlReader["PhoneID"];
                list.Add(p);
            }
        }
        #endregion
    }
}
