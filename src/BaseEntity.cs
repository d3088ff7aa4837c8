/*
 * Common base for Contact, Phone and PhonePrefix, carrying only a TableName string.
 */
namespace DatabaseSample
{
    public class BaseEntity
    {
        public string TableName { get; set; }
    }
}
