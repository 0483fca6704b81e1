/*
 * Talks to the game's backend with Unity WWW coroutines: it registers the device once, sends
 * feedback, looks up the player's country and fetches the collection list, posting JSON bodies
 * with the headers from GetRequestHeaders. Awake starts the country look-up and the registration
 * together, and SendNewUser waits on the look-up so the stored country is sent. Completed look-ups
 * and registrations are flagged in PlayerPrefs, so each repeats only until it succeeds.
 * GetGameData keeps the last good server response in PlayerPrefs and falls back to it when a
 * request fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System.Net.Http;
using ElvoZa;

public class HttpRequestManager : MonoBehaviour
{
    public static string PLIST_REGISTER_DOMAIN = "api.elvoza.example";
    public static HttpRequestManager SharedInstance;

    private const string API_ELVOZA_FUN_ADDRESS = "https://api.elvoza.example";

    private const string COUNTRY_NAME_API_ADDRESS = "http://ip-api.com/json";

    private const string NEW_USER_ENDPOINT = "/user";

    private const string FEEDBACK_ENDPOINT = "/feedback";

    private const string GET_DATA_ENDPOINT = "/games/drawshape/collection";

    private const string SECRECT_KEY = "YOUR_SECRET_KEY";

    private const string GAME_DATA_KEY = "GAME_DATA_KEY";

	private const string GAME_COUNTRY_NAME_KEY = "GAME_COUNTRY_NAME_KEY";

    private const string GAME_NEW_USER_KEY = "GAME_NEW_USER_KEY";

    private static Action<string> countryNameCallback;
    private static Action<bool> newUserCallback;
    /// <summary>
    /// Holds the country look-up started in Awake; it stays null when a country is already stored,
    /// and yielding null then just waits one frame.
    /// </summary>
    private Coroutine countryLookup;

    void Awake()
    {
        SharedInstance = this;

		// The look-up repeats on each launch until a country has been saved.
		if (PlayerPrefs.GetString (GAME_COUNTRY_NAME_KEY, string.Empty) == string.Empty) {
			countryLookup = StartCoroutine (GetCountryName (((string name) => {
				PlayerPrefs.SetString (GAME_COUNTRY_NAME_KEY, name);
                PlayerPrefs.Save();
            })));
		}

        if (PlayerPrefs.GetString(GAME_NEW_USER_KEY, string.Empty) == string.Empty)
        {
            StartCoroutine(SendNewUser(((bool isSuccess) =>
            {
                // Only a registration that arrived counts; a failed one is sent again at the next start.
                if (isSuccess)
                {
                    PlayerPrefs.SetString(GAME_NEW_USER_KEY, "REGISTERED");
                    PlayerPrefs.Save();
                }
            })));
        }
    }

    /// <summary>
    /// Send device for measure statistics
    /// </summary>
    public IEnumerator SendNewUser(Action<bool> finishCallback)
    {
        // The country look-up started with it ends first, so the country goes with the user.
        yield return countryLookup;
        string url = API_ELVOZA_FUN_ADDRESS + NEW_USER_ENDPOINT;
        Tracer.LogWarning("SEND_REGISTER::" + url);

        // The country is read from PlayerPrefs here, so it is empty when the look-up failed.
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("Game", Application.productName);
        data.Add("Platform", SystemInfo.operatingSystem);
        data.Add("DeviceName", SystemInfo.deviceName);
        data.Add("Country", PlayerPrefs.GetString(GAME_COUNTRY_NAME_KEY));
        data.Add("UDID", SystemInfo.deviceUniqueIdentifier);
        // A WWW built with a body sends a POST; the dictionary is serialized to JSON and encoded
        // as UTF-8.
        WWW www = new WWW(url, System.Text.Encoding.UTF8.GetBytes(CommonUtils.SerializeObject(data)), GetRequestHeaders());
         yield return www;

        // Success means only that no error was reported; the response body is not read.
        if (finishCallback != null)
        {
            if (string.IsNullOrEmpty(www.error))
            {
                finishCallback(true);
            }
            else
            {
                finishCallback(false);
            }
        }
    }

    public IEnumerator SendFeedback(string content, Action<bool, string> finishCallback)
    {
        string url = API_ELVOZA_FUN_ADDRESS + FEEDBACK_ENDPOINT;
        Tracer.LogWarning("SEND_FEEDBACK::" + url);

        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("Game", Application.productName);
        data.Add("Content", content);
        data.Add("Platform", SystemInfo.operatingSystem);
        data.Add("DeviceName", SystemInfo.deviceName);
        data.Add("Country", PlayerPrefs.GetString(GAME_COUNTRY_NAME_KEY));

        WWW www = new WWW(url, System.Text.Encoding.UTF8.GetBytes(CommonUtils.SerializeObject(data)), GetRequestHeaders());
        yield return www;

        if(finishCallback != null)
        {
            if(string.IsNullOrEmpty(www.error))
            {
                finishCallback(true, string.Empty);
            }
            else
            {
                // The error text is passed to the caller for display or logging.
                finishCallback(false, www.error);
            }
        }
    }

    public IEnumerator GetCountryName(Action<string> finishCallback)
    {
        WWW www = new WWW(COUNTRY_NAME_API_ADDRESS);
        yield return www;

        // On an error the callback is not called, so nothing is stored and Awake tries again on
        // the next launch.
        if(string.IsNullOrEmpty(www.error) && finishCallback != null)
        {
			Dictionary<string, string> jsonData = CommonUtils.DeserializeObject<Dictionary<string, string>> (www.text);
			finishCallback (jsonData["country"]);
        }
    }

    public IEnumerator GetGameData(Action<List<CollectionData>> finishCallback)
    {
        // The last stored response is parsed first, so there is a result to return when the
        // request fails.
        string currentGameDataJson = PlayerPrefs.GetString(GAME_DATA_KEY, string.Empty);
        List<CollectionData> currentGameData = CommonUtils.DeserializeObject<List<CollectionData>>(currentGameDataJson);

        string url = string.Format("{0}{1}", API_ELVOZA_FUN_ADDRESS, GET_DATA_ENDPOINT);
        Tracer.LogWarning("GET_COLLECTION::" + url);
        // Null post data with headers makes this a GET.
        WWW www = new WWW(url, null, GetRequestHeaders());
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            Tracer.LogWarning("DATA::" + www.text);
            List<CollectionData> newGameData = CommonUtils.DeserializeObject<List<CollectionData>>(www.text);
            // A response that does not parse to a list keeps the stored data and is not stored. A
            // good one replaces it, and the key reaches disk with the next PlayerPrefs.Save.
            if(newGameData != null)
            {
                currentGameData = newGameData;
                PlayerPrefs.SetString(GAME_DATA_KEY, www.text);
            }
        }
        else
        {
            Tracer.LogError(www.error);
        }
        // The callback always runs, even after an error, with whichever list is current.
        finishCallback(currentGameData);
    }

    /// <summary>
    /// True for both carrier data and local network connections.
    /// </summary>
    public bool IsNetworkReachability()
    {
        return !(Application.internetReachability == NetworkReachability.NotReachable);
    }

    private Dictionary<string, string> GetRequestHeaders()
    {
        // A new dictionary is built per call so callers cannot change each other's headers; the
        // content type matches the JSON bodies.
        Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        requestHeaders.Add("secrect-key", SECRECT_KEY);
        requestHeaders.Add("Content-Type", "application/json");
        return requestHeaders;
    }
}
