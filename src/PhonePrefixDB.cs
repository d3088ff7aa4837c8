/*
 * Maps PhonePrefix rows to and from SQL Server through BaseDB. Selects go through ExecuteSelect
 * and CreatePOCO, which refill the one shared list that each select returns, and PhoneDB uses
 * SelectByID to resolve each phone's prefix. Insert, Update and Delete queue the entity until
 * SaveChanges runs the matching statement.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace DatabaseSample
{
    public class PhonePrefixDB : BaseDB
    {
        /// <summary>
        /// Every select clears this list first, so lists returned earlier by this instance change
        /// too.
        /// </summary>
        List<PhonePrefix> list = new List<PhonePrefix>();

        public PhonePrefixDB()
            : base()
        {
        }

        #region SELECTs
        public List<PhonePrefix> Select(String query)
        {
            ExecuteSelect(query);
            return list;
        }

        public List<PhonePrefix> SelectAll()
        {
            // Returns an empty list when the table has no rows.
            ExecuteSelect("SELECT * FROM PhonePrefix");
            return list;
        }

        public PhonePrefix SelectByID(int id)
        {
            ExecuteSelect("SELECT * FROM PhonePrefix WHERE PhonePrefixID = " + id);
            // Throws InvalidOperationException when no prefix has this id, so PhoneDB's load throws
            // at a phone whose prefix is missing.
            return list.First();
        }
        #endregion

        protected override void CreatePOCO()
        {
            list.Clear();
            while (this.SqlReader.Read())
            {
                PhonePrefix p = new PhonePrefix();
                // The id column must be a non-NULL int or the cast throws; a NULL Prefix loads as
                // an empty string.
                p.PhonePrefixID = (int)this.SqlReader["PhonePrefixID"];
                p.Prefix = this.SqlReader["Prefix"].ToString();
                list.Add(p);
            }
        }

        #region SQL Mapper

        protected override string CreateInsertSQL(BaseEntity entity)
        {
            PhonePrefix phonePrefix = entity as PhonePrefix;
            StringBuilder stringBuilder = new StringBuilder();
            // PhonePrefixID 7 with Prefix "12" gives VALUES ('7', @Prefix) with @Prefix set to
            // "12", so the id is quoted text in the statement.
            stringBuilder.AppendFormat(
                "INSERT INTO PhonePrefix (PhonePrefixID, Prefix) VALUES ('{0}', @Prefix) ",
                phonePrefix.PhonePrefixID);
            return stringBuilder.ToString();
        }

        protected override string CreateUpdateSQL(BaseEntity entity)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("UPDATE PhonePrefix SET Prefix=@Prefix WHERE PhonePrefixID = @PhonePrefixID");
            return stringBuilder.ToString();
        }

        protected override string CreateDeletedSQL(BaseEntity entity)
        {
            PhonePrefix phonePrefix = entity as PhonePrefix;
            StringBuilder stringBuilder = new StringBuilder();
            // The id goes inline, so PhonePrefixID 7 gives "DELETE FROM PhonePrefix WHERE
            // PhonePrefixID = 7".
            stringBuilder.AppendFormat("DELETE FROM PhonePrefix WHERE PhonePrefixID = {0}", phonePrefix.PhonePrefixID);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// A null Prefix is stored as an empty string. Update uses both parameters; the insert uses
        /// @Prefix and carries the id inline, as the delete text does.
        /// </summary>
        protected override SqlParameter[] CreateParameters(BaseEntity entity)
        {
            PhonePrefix phonePrefix = entity as PhonePrefix;
            return new SqlParameter[]
            {
                new SqlParameter("@Prefix", phonePrefix.Prefix ?? String.Empty),
                new SqlParameter("@PhonePrefixID", phonePrefix.PhonePrefixID)
            };
        }
        #endregion

        public override void Insert(BaseEntity entity)
        {
            // The prefix also goes into the result list before any save, so the last returned list
            // shows it at once.
            list.Add(entity as PhonePrefix);
            inserted.Add(entity); //INSERT SQL
        }

        public override void Update(BaseEntity entity)
        {
            PhonePrefix phonePrefix = entity as PhonePrefix;
            // Only queued here; the UPDATE runs on SaveChanges and matches rows by PhonePrefixID.
            updated.Add(phonePrefix);
        }

        public override void Delete(BaseEntity entity)
        {
            PhonePrefix phonePrefix = entity as PhonePrefix;
            deleted.Add(phonePrefix); //DELETE SQL
        }
    }
}
