using SQLite;
using Xamarin.Forms;

namespace PritaRo
{
    /// <summary>
    /// The app's saved settings, one name/value row each in the SQLite database of ISQLite, so they
    /// survive a restart. Each nested class is one store; a value never saved reads as "" (0, false).
    /// </summary>
    public static class DatabaseHandler
    {
        [Table("Settings")]
        public class Setting
        {
            [PrimaryKey]
            public string Name { get; set; }
            public string Value { get; set; }
        }

        static SQLiteConnection Connect()
        {
            var connection = DependencyService.Get<ISQLite>().GetConnection();
            connection.CreateTable<Setting>();
            return connection;
        }

        public static void InitDatabase()
        {
            Connect().Dispose();
        }

        static string Get(string name)
        {
            using (var connection = Connect())
                return connection.Find<Setting>(name)?.Value ?? "";
        }

        static void Set(string name, object value)
        {
            using (var connection = Connect())
                connection.InsertOrReplace(new Setting { Name = name, Value = value?.ToString() ?? "" });
        }

        static int GetInt(string name)
        {
            int.TryParse(Get(name), out int value);
            return value;
        }

        /// <summary>
        /// The Partner Portal login: user name, password and e-mail (the portal's user name is the
        /// e-mail), all "" when logged out, and whether the user's training (LMS) access is enabled.
        /// </summary>
        public static class PartnersPortalCredentialsHandler
        {
            public static void GetUserCredentials(out string user, out string password, out string email)
            {
                user = Get("PartnersPortalUser");
                password = Get("PartnersPortalPassword");
                email = Get("PartnersPortalEmail");
            }

            public static void UpdateUserCredentials(string user, string password, string email)
            {
                Set("PartnersPortalUser", user);
                Set("PartnersPortalPassword", password);
                Set("PartnersPortalEmail", email);
            }

            public static void DeleteUserCredentials()
            {
                UpdateUserCredentials("", "", "");
                SetUserLMSEnabled(false);
            }

            public static bool GetUserLMSStatus()
            {
                return Get("PartnersPortalLMSEnabled") == bool.TrueString;
            }

            public static void SetUserLMSEnabled(bool enabled)
            {
                Set("PartnersPortalLMSEnabled", enabled);
            }
        }

        /// <summary>
        /// The System Design Tool login. The password is read back only when asked for, as the
        /// login page does to fill in its entries.
        /// </summary>
        public static class SystemDesignToolCredentialsHandler
        {
            public static void GetUserCredentials(out string user, out string password, bool withPassword)
            {
                user = Get("SystemDesignToolUser");
                password = withPassword ? Get("SystemDesignToolPassword") : "";
            }

            public static void UpdateUserCredentials(string user, string password)
            {
                Set("SystemDesignToolUser", user);
                Set("SystemDesignToolPassword", password);
            }

            public static void DeleteUserCredentials()
            {
                UpdateUserCredentials("", "");
            }
        }

        /// <summary>
        /// The version of the licence (EULA) the user accepted; 0 until one is.
        /// </summary>
        public static class EulaHandler
        {
            public static int GetEulaVersion()
            {
                return GetInt("EulaVersion");
            }

            public static void SetEulaVersion(int version)
            {
                Set("EulaVersion", version);
            }
        }

        /// <summary>
        /// The product chosen on the home page, as App.SelectedProductType's product line
        /// "type;family;model;tagId;webLink"; "" when none was.
        /// </summary>
        public static class LastSelectedProductType
        {
            public static string GetLastSelectedProductType()
            {
                return Get("LastSelectedProductType");
            }

            public static void SetLastProductType(string productLine)
            {
                Set("LastSelectedProductType", productLine);
            }
        }

        /// <summary>
        /// The product category page last shown on the products page (0 is the first).
        /// </summary>
        public static class LastPosProductPage
        {
            public static int GetLastPos()
            {
                return GetInt("LastPosProductPage");
            }

            public static void SetLastPos(int page)
            {
                Set("LastPosProductPage", page);
            }
        }

        /// <summary>
        /// Whether the connection wizard's "click here" hint has been shown once.
        /// </summary>
        public static class ClickImageShowed
        {
            public static bool GetImageShowed()
            {
                return Get("ClickImageShowed") == bool.TrueString;
            }

            public static void SetImageShowed()
            {
                Set("ClickImageShowed", true);
            }
        }
    }
}
