/*
 * Deserializes JSON into T with Json.NET, marking each serialization error handled so failing
 * values are skipped rather than thrown.
 */
namespace PritaRo
{
    public static class JsonUtilities
    {
        public static T DeserializeSafe<T>(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json,
                new Newtonsoft.Json.JsonSerializerSettings {
                    Error = (sender, e) => {
                        e.ErrorContext.Handled = true;
                    }});
        }
    }
}
