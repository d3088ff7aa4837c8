/*
 * A dialling prefix row: its id and the prefix text shown before a phone number.
 */
namespace DatabaseSample
{
    public class PhonePrefix : BaseEntity
    {
        public int PhonePrefixID { get; set; }
        public string Prefix { get; set; }
    }
}
