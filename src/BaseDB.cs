using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;

namespace DatabaseSample
{
    /// <summary>
    /// Base for table gateways: selects fill a subclass list through CreatePOCO, while Insert,
    /// Update and Delete only queue entities until SaveChanges.
    /// </summary>
    public abstract class BaseDB
    {
        //Change app.config (if you want to connect other database like Access,Oracle) and BaseDB class

        private String ConnectionString;

        protected SqlConnection SqlConnection { get; set; }
        protected SqlDataReader SqlReader { get; set; }

        protected List<BaseEntity> deleted = new List<BaseEntity>();
        protected List<BaseEntity> updated = new List<BaseEntity>();
        protected List<BaseEntity> inserted = new List<BaseEntity>();

        public abstract void Insert(BaseEntity entity);
        public abstract void Update(BaseEntity entity);
        public abstract void Delete(BaseEntity entity);

        /// <summary>
        /// Tüm Alt sınıflar constructorlarında bu sınıfı çağıracak
        /// </summary>
        public BaseDB()
        {
            // Read from the appSettings key "ConnectionString"; each instance owns one connection,
            // opened only for the length of a call.
            ConnectionString = ConfigurationManager.AppSettings["ConnectionString"];
            SqlConnection = new SqlConnection(ConnectionString);
        }

        /// <summary>
        /// donecek datayı liste olarak dconverter yapacak.. vs
        /// </summary>
        protected abstract void CreatePOCO();

        protected abstract String CreateInsertSQL(BaseEntity entity);
        protected abstract String CreateUpdateSQL(BaseEntity entity);
        protected abstract String CreateDeletedSQL(BaseEntity entity);

        /// <summary>
        /// Parameter values used by the insert, update and delete statements
        /// </summary>
        protected virtual SqlParameter[] CreateParameters(BaseEntity entity)
        {
            return new SqlParameter[0];
        }

        protected void ExecuteSelect(String query)
        {
            ExecuteSelect(query, new SqlParameter[0]);
        }

        /// <summary>
        /// CreatePOCO runs while the reader is open, so subclasses read SqlReader there. Exceptions
        /// reach the caller once the reader and the connection are closed.
        /// </summary>
        protected void ExecuteSelect(String query, params SqlParameter[] parameters)
        {
            SqlCommand Command = new SqlCommand(query, SqlConnection);
            try
            {
                if (parameters != null)
                    Command.Parameters.AddRange(parameters);
                SqlConnection.Open();
                this.SqlReader = Command.ExecuteReader();
                this.CreatePOCO();
            }
            finally
            {
                if (this.SqlReader != null)
                    this.SqlReader.Close();
                if (this.SqlConnection.State == System.Data.ConnectionState.Open)
                    this.SqlConnection.Close();
            }
        }

        /// <summary>
        /// Runs inserts, then updates, then deletes on one connection without a transaction. The
        /// queues are cleared when the call ends, so each change runs once: after a failure, the
        /// changes queued behind the failing one are dropped, not saved, and the exception reaches
        /// the caller.
        /// </summary>
        public void SaveChanges()
        {
            try
            {
                SqlCommand Command = new SqlCommand();
                Command.Connection = SqlConnection;
                SqlConnection.Open();

                foreach (var item in inserted)
                {
                    Command.CommandText = CreateInsertSQL(item);
                    // The command is reused, so the previous entity's parameters are removed
                    // before this one's are added.
                    Command.Parameters.Clear();
                    Command.Parameters.AddRange(CreateParameters(item));
                    Command.ExecuteNonQuery();
                }


                foreach (var item in updated)
                {
                    Command.CommandText = CreateUpdateSQL(item);
                    Command.Parameters.Clear();
                    Command.Parameters.AddRange(CreateParameters(item));
                    Command.ExecuteNonQuery();
                }


                foreach (var item in deleted)
                {
                    Command.CommandText = CreateDeletedSQL(item);
                    Command.Parameters.Clear();
                    Command.Parameters.AddRange(CreateParameters(item));
                    Command.ExecuteNonQuery();
                }
            }
            finally
            {
                inserted.Clear();
                updated.Clear();
                deleted.Clear();
                SqlConnection.Close();
            }
        }
    }
}
