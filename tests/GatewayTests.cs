/*
 * Runs the contact, phone and phone-prefix gateways against a live database. Rows are queued with
 * Insert, Update or Delete and written by SaveChanges. Each result is then read back through a
 * fresh gateway instance, so the assertions see what the database holds rather than what one
 * gateway still has pending. Two helpers create a saved contact or phone and return it re-read, so
 * it carries the id the database assigned.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace DatabaseSample.Tests
{
    /// <summary>
    /// The program's jobs through its gateways, against the database in App.config. Every test
    /// makes rows of its own (its own last names and prefix ids) and looks only at those.
    /// </summary>
    public class GatewayTests
    {
        /// <summary>
        /// The email is built from both names so that SelectByEmail finds exactly this row. Single
        /// fails the test if the same pair was saved twice. The re-read contact carries its
        /// ContactID, which callers need for phones and for lookups by id.
        /// </summary>
        static Contact SaveContact(string lastName, string firstName = "Ann")
        {
            string email = firstName + "." + lastName + "@example.com";
            ContactDB db = new ContactDB();
            db.Insert(new Contact { LastName = lastName, FirstName = firstName, Email = email });
            db.SaveChanges();
            return new ContactDB().SelectByEmail(email).Single();
        }

        /// <summary>
        /// The caller picks the prefix id, such as 9001 or 9002, so each test uses its own prefix
        /// row. The phone refers to that prefix only through a new PhonePrefix object holding just
        /// the id.
        /// </summary>
        static Phone SavePhone(Contact contact, int prefixId, string number)
        {
            PhonePrefixDB prefixes = new PhonePrefixDB();
            prefixes.Insert(new PhonePrefix { PhonePrefixID = prefixId, Prefix = "90" });
            prefixes.SaveChanges();
            PhoneDB phones = new PhoneDB();
            phones.Insert(new Phone { Contact = contact, PhonePrefix = new PhonePrefix { PhonePrefixID = prefixId }, Number = number });
            phones.SaveChanges();
            return new PhoneDB().SelectByContact(contact.ContactID).Single();
        }

        [Fact]
        public void BrowseListsSavedContactsWithIdAndFullName()
        {
            ContactDB db = new ContactDB();
            db.Insert(new Contact { LastName = "Browse", FirstName = "Bea", Email = "bea@browse.test" });
            db.SaveChanges();

            // SelectAll returns every contact, so the test picks out its own by last name.
            Contact contact = new ContactDB().SelectAll().Single(c => c.LastName == "Browse");
            Assert.True(contact.ContactID > 0);
            Assert.Equal("Bea", contact.FirstName);
            Assert.Equal("bea@browse.test", contact.Email);
            // FullName is the last name, a space, then the first name: "Browse" and "Bea" give
            // "Browse Bea".
            Assert.Equal("Browse Bea", contact.FullName);
        }

        [Fact]
        public void DetailsLoadEachPhoneWithItsContactAndPrefix()
        {
            Contact contact = SaveContact("Details");
            SavePhone(contact, 9001, "5551234");

            Phone phone = new PhoneDB().SelectByContact(contact.ContactID).Single();
            Assert.Equal("Details", phone.Contact.LastName);
            Assert.Equal("90", phone.PhonePrefix.Prefix);
            // FullNumber joins the prefix and the number with a hyphen: "90" and "5551234" give
            // "90-5551234".
            Assert.Equal("90-5551234", phone.FullNumber);
        }

        [Fact]
        public void FilterFindsLastNamesHoldingTheTextInEitherCase()
        {
            foreach (string lastName in new[] { "Johnsonfilter", "Sondersfilter", "Adamsfilter" })
                SaveContact(lastName);

            ContactDB db = new ContactDB();
            // "son" must match the capital S in Sondersfilter, so the search ignores case. The
            // suffix keeps out other tests' rows, and the sort makes the order of the result
            // irrelevant.
            Assert.Equal(new[] { "Johnsonfilter", "Sondersfilter" },
                db.SelectBySubString("son").Select(c => c.LastName).Where(n => n.EndsWith("filter")).OrderBy(n => n));
            // A null filter matches every contact, so all three saved rows are counted.
            Assert.Equal(3, db.SelectBySubString(null).Count(c => c.LastName.EndsWith("filter")));
        }

        [Fact]
        public void AddSavesTheContactOnSaveChanges()
        {
            ContactDB db = new ContactDB();
            db.Insert(new Contact { LastName = "Add", FirstName = "Al", Email = "al@add.test" });
            // Insert alone writes nothing; the row appears only after SaveChanges.
            Assert.Empty(new ContactDB().SelectByEmail("al@add.test"));

            db.SaveChanges();
            Assert.Equal("Add Al", new ContactDB().SelectByEmail("al@add.test").Single().FullName);
        }

        [Fact]
        public void UpdateSavesNamesAndEmail()
        {
            Contact contact = SaveContact("Update");
            contact.LastName = "Updated";
            contact.FirstName = "Bo";
            contact.Email = "bo@update.test";
            ContactDB db = new ContactDB();
            db.Update(contact);
            db.SaveChanges();

            Contact saved = new ContactDB().SelectByID(contact.ContactID);
            Assert.Equal("Updated Bo", saved.FullName);
            Assert.Equal("bo@update.test", saved.Email);
        }

        [Fact]
        public void DeleteRemovesAContactThatHasPhones()
        {
            Contact contact = SaveContact("Delete");
            SavePhone(contact, 9002, "5550000");
            ContactDB db = new ContactDB();
            // The delete must succeed even though a phone still refers to the contact.
            db.Delete(contact);
            db.SaveChanges();

            Assert.Empty(new ContactDB().SelectByEmail(contact.Email));
        }

        [Fact]
        public void ContactLookUps()
        {
            Contact smithBo = SaveContact("Ordsmith", "Bo");
            Contact smithAnn = SaveContact("Ordsmith", "Ann");
            Contact adams = SaveContact("Ordadams", "Cy");
            ContactDB db = new ContactDB();

            Assert.Equal("Ordsmith Bo", db.SelectByID(smithBo.ContactID).FullName);
            Assert.Equal(smithAnn.ContactID, db.SelectByEmail(smithAnn.Email).Single().ContactID);
            Assert.Equal(adams.ContactID, db.SelectByInjection(adams.Email).Single().ContactID);
            // The text ' OR '1'='1 must match no row at all.
            Assert.Empty(db.SelectByInjection("' OR '1'='1"));
            // Ascending order sorts by last name, then first name; descending reverses both keys,
            // as the second expected list shows.
            Assert.Equal(new[] { "Ordadams Cy", "Ordsmith Ann", "Ordsmith Bo" },
                db.SelectOrderAsc().Where(c => c.LastName.StartsWith("Ord")).Select(c => c.FullName));
            Assert.Equal(new[] { "Ordsmith Bo", "Ordsmith Ann", "Ordadams Cy" },
                db.SelectOrderDesc().Where(c => c.LastName.StartsWith("Ord")).Select(c => c.FullName));
            Assert.Equal(new[] { "Ordsmith Ann", "Ordsmith Bo" },
                db.Select("SELECT * FROM Contact WHERE LastName = 'Ordsmith' ORDER BY FirstName").Select(c => c.FullName));
            // Select runs the given SQL as written, and an unknown table surfaces as a
            // SqlException.
            Assert.Throws<SqlException>(() => db.Select("SELECT * FROM NoSuchTable"));
        }

        [Fact]
        public void PhonesInsertUpdateDelete()
        {
            Contact contact = SaveContact("Phones");
            Phone phone = SavePhone(contact, 9003, "111");
            PhoneDB db = new PhoneDB();

            phone.Number = "222";
            db.Update(phone);
            db.SaveChanges();
            Assert.Equal("90-222", new PhoneDB().SelectByID(phone.PhoneID).FullNumber);

            db.Delete(phone);
            db.SaveChanges();
            Assert.Empty(new PhoneDB().SelectByContact(contact.ContactID));

            // A phone saved with no contact and no prefix reads back with both references null.
            db.Insert(new Phone { Number = "5559999" });
            db.SaveChanges();
            Phone bare = new PhoneDB().Select("SELECT * FROM Phone WHERE Number = '5559999'").Single();
            Assert.Null(bare.Contact);
            Assert.Null(bare.PhonePrefix);
        }

        [Fact]
        public void PhonePrefixesInsertUpdateDelete()
        {
            PhonePrefixDB db = new PhonePrefixDB();
            db.Insert(new PhonePrefix { PhonePrefixID = 9004, Prefix = "44" });
            db.SaveChanges();
            Assert.Equal("44", new PhonePrefixDB().SelectByID(9004).Prefix);

            // These Update and Delete calls pass new objects that carry only the id, so the
            // gateway finds the row by PhonePrefixID alone.
            db.Update(new PhonePrefix { PhonePrefixID = 9004, Prefix = "49" });
            db.SaveChanges();
            Assert.Contains(new PhonePrefixDB().SelectAll(), p => p.PhonePrefixID == 9004 && p.Prefix == "49");

            db.Delete(new PhonePrefix { PhonePrefixID = 9004 });
            db.SaveChanges();
            Assert.DoesNotContain(new PhonePrefixDB().SelectAll(), p => p.PhonePrefixID == 9004);
        }

        [Fact]
        public void SelectByIDOfAnUnknownIdThrows()
        {
            // For an id that has no row, each gateway's SelectByID throws rather than returning
            // null.
            Assert.Throws<InvalidOperationException>(() => new ContactDB().SelectByID(-1));
            Assert.Throws<InvalidOperationException>(() => new PhoneDB().SelectByID(-1));
            Assert.Throws<InvalidOperationException>(() => new PhonePrefixDB().SelectByID(-1));
        }

        [Fact]
        public void AfterAFailedStatementLaterChangesAreSavedAndItDoesNotRunAgain()
        {
            PhonePrefixDB db = new PhonePrefixDB();
            db.Insert(new PhonePrefix { PhonePrefixID = 9005, Prefix = "31" });
            db.Insert(new PhonePrefix { PhonePrefixID = 9006, Prefix = "32" });
            db.SaveChanges();
            // Prefix 9005 was saved just before, so this duplicate insert makes the next
            // SaveChanges fail.
            db.Insert(new PhonePrefix { PhonePrefixID = 9005, Prefix = "33" });
            Assert.Throws<SqlException>(() => db.SaveChanges());

            PhonePrefixDB other = new PhonePrefixDB();
            // Removing 9005 through a separate gateway shows whether the failed insert runs again:
            // if db replayed it on its next SaveChanges, a 9005 row would reappear and the final
            // check would fail.
            other.Delete(new PhonePrefix { PhonePrefixID = 9005 });
            other.SaveChanges();
            db.Update(new PhonePrefix { PhonePrefixID = 9006, Prefix = "34" });
            db.SaveChanges();

            Assert.Equal("34", new PhonePrefixDB().SelectByID(9006).Prefix);
            Assert.DoesNotContain(new PhonePrefixDB().SelectAll(), p => p.PhonePrefixID == 9005);
        }
    }
}
