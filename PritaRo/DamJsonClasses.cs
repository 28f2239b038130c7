/*
 * JSON shapes for a contacts service: a profile-update request body, and a details reply that
 * nests a full profile. The page code reads json_dam_details from the contacts/me reply and uses
 * profile.lmsUserName to look up LMS status. The country class inherits isoCode and label and
 * lists its states with that same two-field shape.
 */
namespace PritaRo
{
    public class json_dam_profile_update_req
    {
        /// <summary>
        /// The update request nests its fields under a single profile key.
        /// </summary>
        public json_dam_profile_update profile { get; set; }
    }

    public class json_dam_profile_update
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string jobTitle { get; set; }
        public string addressLine1 { get; set; }
        public string city { get; set; }
        public string stateProvince { get; set; }
        public string postalCode { get; set; }
        public string cellPhone { get; set; }
        public string officePhone { get; set; }
        public string language { get; set; }
    }

    public class json_dam_profile
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string email { get; set; }
        public string company { get; set; }
        /// <summary>
        /// Unlike the auto-properties around it, this is a public field with a default of "".
        /// Json.NET binds public fields too, so when the key is missing the value stays "" rather
        /// than null. An explicit JSON null still overwrites it.
        /// </summary>
        public string contactType = "";
        public int contactTypeId { get; set; }
        public string contactId { get; set; }
        public string jobTitle { get; set; }
        public string addressLine1 { get; set; }
        public string city { get; set; }
        public string country = "";
        public string countryId { get; set; }
        public string postalCode { get; set; }
        public string businessPhone { get; set; }
        public string officePhone { get; set; }
        public string cellPhone { get; set; }
        /// <summary>
        /// The page treats a null value here as having no LMS account and skips the LMS status
        /// check.
        /// </summary>
        public string lmsUserName { get; set; }
        public string stateProvince = "";
        public int languageId { get; set; }
        public string language = "";
    }

    public class json_dam_details
    {
        public string id { get; set; }
        public string selfLink { get; set; }
        public json_dam_profile profile { get; set; }
    }

    /// <summary>
    /// Each country carries its own isoCode and label through inheritance, and States reuses the
    /// base type for its entries.
    /// </summary>
    public class json_country_class : json_country_type_class
    {
        public json_country_type_class[] States { get; set; }
    }

    public class json_country_type_class
    {
        public string isoCode { get; set; }
        public string label { get; set; }
    }
}
