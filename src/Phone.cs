/*
 * A phone number linked to a contact and to a prefix object.
 */
namespace DatabaseSample
{
    public class Phone : BaseEntity
    {
        public int PhoneID { get; set; }
        public string Number { get; set; }
        public Contact Contact { get; set; }
        public PhonePrefix PhonePrefix { get; set; }

        /// <summary>
        /// Needs PhonePrefix set; prefix "12" with Number "345" gives "12-345".
        /// </summary>
        public string FullNumber
        {
            get { return this.PhonePrefix.Prefix + "-" + this.Number;}
        }
    }
}
