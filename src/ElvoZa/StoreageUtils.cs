/*
 * Persists arbitrary objects in PlayerPrefs as JSON strings, optionally encrypted with SimplerAES.
 * The setters serialize through SerializeObject and store the string under the key. The getters
 * read the string back, return the type's default when it is missing or empty, and otherwise parse
 * it with matching settings. Writes are flushed to disk by Save, which calls PlayerPrefs.Save.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using Newtonsoft.Json.Converters;

namespace ElvoZa
{
    public class StoreageUtils : MonoBehaviour
    {
        #region Standard Methods
      
        public static void SetValue(object value, string key)
        {
            string serialized = SerializeObject(value);
            PlayerPrefs.SetString(key, serialized);
        }

        /// <summary>
        /// Retrieves the value. Deserializes it back to type of T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T GetValue<T>(string key)
        {
            // PlayerPrefs.GetString returns an empty string for an absent key, so a missing key
            // and a stored empty string both yield default(T), for example 0 for int or null for a
            // class.
            string serializedValue = PlayerPrefs.GetString(key);
            if (string.IsNullOrEmpty(serializedValue))
            {
                return default(T);
            }

            T value = DeserializeObject<T>(serializedValue);
            return value;
        }

		public static void SetValueWithEncryption(object value, string key)
		{
			string serialized = SerializeObject(value);
			// The stored value is the encrypted text, so it has to be read back with
			// GetValueWithEncryption; GetValue would try to parse the ciphertext as JSON.
			string encrypted = SimplerAES.SharedInstance.Encrypt(serialized);
			PlayerPrefs.SetString(key, encrypted);
		}

		public static T GetValueWithEncryption<T>(string key)
		{
			string serializedValue = PlayerPrefs.GetString(key);

			if (string.IsNullOrEmpty(serializedValue))
			{
				return default(T);
			}

			// Decrypting before parsing mirrors SetValueWithEncryption, which encrypts after
			// serializing.
			string decrypted = SimplerAES.SharedInstance.Decrypt(serializedValue);
			T value = DeserializeObject<T>(decrypted);
			return value;
		}

        /// <summary>
        /// Determines whether this instance has key the specified key.
        /// </summary>
        /// <returns><c>true</c> if this instance has key the specified key; otherwise, <c>false</c>.</returns>
        /// <param name="key">Key.</param>
        public static bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(key);
        }

        /// <summary>
        /// Save this instance.
        /// </summary>
        public static void Save()
        {
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <returns>The object.</returns>
        /// <param name="value">Value.</param>
        public static string SerializeObject(object value)
        {
            // TypeNameHandling.Auto writes a $type entry when a value's runtime type differs from
            // its declared type, so derived types can be restored on reading. Null members are
            // omitted, and reference loops are written out rather than rejected.
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                NullValueHandling = NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
            };
            // Dates use a fixed format with no fraction or time zone, so sub-second precision is
            // lost on a round trip; DeserializeObject uses the same format to parse them.
            settings.Converters.Add(new IsoDateTimeConverter { DateTimeFormat =  "yyyy-MM-dd HH:mm:ss" });
            // Property names are camel-cased, for example PlayerName becomes playerName;
            // DeserializeObject uses the same resolver.
            settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            return JsonConvert.SerializeObject(value, Formatting.None, settings);
        }

        /// <summary>
        /// Deserializes the object.
        /// </summary>
        /// <returns>The object.</returns>
        /// <param name="value">Value.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static T DeserializeObject<T>(string value)
        {
            // These settings mirror SerializeObject, so values written there, including $type
            // entries, parse back into their types.
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                NullValueHandling = NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            };
            settings.Converters.Add(new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
            settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            return JsonConvert.DeserializeObject<T>(value, settings);
        }
        #endregion
    }

}
