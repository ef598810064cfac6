/*
 * Deserializes a JSON reply string into T with Newtonsoft.Json and reports through an out flag
 * whether usable data arrived; the one-argument overload discards that flag. Empty, null, "No read
 * rights", "[]" and timeout replies return a fresh default-constructed T without parsing, and a
 * parse exception is logged and also returns that object.
 */
using System;
using Newtonsoft.Json;

namespace ZenteRen
{
    // Helper class to deserialize objects from JSON
    internal class Json
    {
        private static string m_msgstring = "";

        internal static T ConvertAndValidate<T>(string jsonString) where T : new()
        {
            bool boValid;
            return ConvertAndValidate<T>(jsonString, out boValid);
        }

        internal static T ConvertAndValidate<T>(string jsonString, out bool boSuccess)
            where T : new()
        {
            // This default-constructed T is the fallback that every failure path returns.
            T obj = new T();

            boSuccess = true;

            try
            {
                if ((jsonString == String.Empty) || (jsonString == null) || (jsonString == "No read rights"))
                {
                    Log.Write(LogCategory.Api, "empty json " );
                    boSuccess = false;
                    return obj;
                }

                // Prüfen auf leere Ergebnisse. A timeout reply is plain text starting with
                // "Timeout"; JSON that merely contains the word (an event text) is kept.
                if ((jsonString == "[]") || jsonString.Trim().StartsWith("Timeout"))
                {

                    // An empty JSON array would parse without error, but it is treated as no data,
                    // so the flag is false.
                    boSuccess = false;
                    return obj;
                    
                }
                
                obj = JsonConvert.DeserializeObject<T>(jsonString);
                // A payload of JSON null gives null here, which is returned with the flag still
                // true.
                if (obj == null)
                    Log.Write(LogCategory.Api, "Request returned null -> " + jsonString);

                return obj;
            }
            catch (Exception e)
            {
                Log.Write(LogCategory.Error, "ConvertAndValidate Exception: " + e);
                Log.Write(LogCategory.Error, "jsonString was: " + jsonString);

                if (obj == null)
                {                                   
                    Log.Write(LogCategory.Api, "Json Exception -> " + e.Message + "  \r\n stacktrace = " + e.StackTrace);
                    Log.Write(LogCategory.Api, "Request returned null -> " + jsonString);
                }

                boSuccess = false;

                return obj;
            }

        }
    }
}
