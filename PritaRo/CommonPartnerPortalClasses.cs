/*
 * Plain data classes that Json.NET can fill from contact-details JSON or serialize back to it,
 * with property names matching the JSON keys. json_details_main_class nests one
 * json_details_array_class under its d property. The contact-type, password-change and country
 * classes are separate, self-contained shapes with no links between them.
 */
namespace PritaRo
{
    public class json_details_array_class
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string ContactType { get; set; }
        public string Position { get; set; }
        public string Company { get; set; }
        public string Phone { get; set; }
        public string PhoneExt { get; set; }
        public string Fax { get; set; }
        public string Address { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string Zip { get; set; }
        public string Website { get; set; }
    }

    public class json_details_main_class
    {
        /// <summary>
        /// Deserializing the outer object fills this property only when the JSON has a matching
        /// key; otherwise it stays null.
        /// </summary>
        public json_details_array_class d { get; set; }
    }

    public class json_contacttype_class
    {
        public bool isDefault { get; set; }
        public string Text { get; set; }
        public int Value { get; set; }
    }

    public class json_change_password_class
    {
        public string oldPassword { get; set; }
        public string newPassword { get; set; }
        public string confirmPassword { get; set; }
    }

    public class ContactTypeClass
    {
        public string text { get; set; }
        public int id { get; set; }
    }

    public class Country
    {
        public string countryName { get; set; }
        /// <summary>
        /// The state names are a plain array, so a country with no states may come through as null
        /// or as an empty array.
        /// </summary>
        public string[] countryStates { get; set; }
    }
}
