/*
 * Sends an activity query to a remote web service for the current session. GetTrackActivity builds
 * a one-call fetch_list request. PostToGetActivity encrypts it with AES-128 under a key taken from
 * the MD5 of the session id and posts it in the query string, and the reply is parsed as JSON.
 * Without a session id each step returns null. A single shared instance is created lazily through
 * Instance.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Cache;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class NorveVikForGallery
{
    public static NorveVikForGallery _instance;


    private readonly string baseURL = "https://www.gallery-service.example/_ajax/getModels.ajax";

    private string baseURLForServerTick = "https://www.gallery-service.example/_ajax/getServerTick.ajax";
    private string urlForDownloadModel = "https://www.gallery-service.example/_file/studio/downloadModel";

    /// <summary>
    /// Read from PriviNexManager on every access, so a new session applies to the next request.
    /// </summary>
    private string SessionId
    {
        get
        {
            return PriviNexManager.Instance.SessionId;
        }
    }

    public static NorveVikForGallery Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new NorveVikForGallery();
            }
            return _instance;
        }
    }
    public NorveVikForGallery()
    {

    }

    #region TrackActivity
    /// <summary>
    /// Builds params with typeActivity set to eventCode, then copies args over it, so an args key
    /// named typeActivity replaces the code. Returns null when the post yields nothing; a reply
    /// that is not JSON makes JToken.Parse throw.
    /// </summary>
    public JToken GetTrackActivity(int eventCode, Dictionary<string, string> args = null)
    {
        string _json = "";
        //{"fetch_list":"[{"name":"_getActivities","controller":"common.BLCTrackActivity","method":"getActivities","params":{"0":{"typeActivity":10001}}}]"}
        string name = "_getActivities";
        string controller = "common.BLCTrackActivity";
        string method = "getActivities";
        JObject param = new JObject();
        param["typeActivity"] = eventCode;
        if (args != null)
        {
            foreach (var pair in args)
            {
                param[pair.Key] = pair.Value;
            }
        }
        JObject jo = new JObject {
            {"name", name},
            {"controller", controller},
            {"method", method},
            { "params",  new JObject{ { "0", param } } }
        };
        JArray ja = new JArray();
        ja.Add(jo);
        // The array text has its quotes escaped and is embedded as a string value, so fetch_list
        // holds the call list as a JSON string rather than as an array.
        _json = string.Format("{{\"fetch_list\":\"{0}\"}}", ja.ToString().Replace("\"", "\\\""));
        string _result = PostToGetActivity(_json);
        if (string.IsNullOrEmpty(_result))
        {
            return null;
        }
        else
        {
            return JToken.Parse(_result);
        }
    }
    #endregion

    private string PostToGetActivity(string jsonStr)
    {
        if (string.IsNullOrEmpty(SessionId))
        {
            return null;
        }
        string encryptStr = EncryptRequest(jsonStr);
        // The session and hex ciphertext go in the query string, and the POST body is empty. Any
        // exception is logged and null is returned.
        string requestStr = string.Format("__studio_session_={0}&secured_input={1}", SessionId, encryptStr);
        string strUrlPath = baseURL + "?" + requestStr;
        string result = null;
        using (WebClientWithTimeout webClient = new WebClientWithTimeout())
        {
            webClient.Headers["User-Agent"] = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; .NET CLR 2.0.50727; .NET4.0C; .NET4.0E)";
            webClient.Headers["Content-Type"] = "application/json";
            try
            {

                result = webClient.UploadString(strUrlPath, "POST", "");
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        return result;
    }

    public string EncryptRequest(string jsonStr)
    {
        if (string.IsNullOrEmpty(SessionId))
        {
            return null;
        }
        byte[] md5Key;
        using (MD5 md5 = MD5.Create())
        {
            // MD5 yields 16 bytes, the size an AES-128 key needs.
            md5Key = md5.ComputeHash(Encoding.UTF8.GetBytes(SessionId));
        }
        return AESEncrypt128(jsonStr, md5Key);
    }

    public string AESEncrypt128(String plain, byte[] key)
    {
        byte[] msgBytes = Encoding.UTF8.GetBytes(plain);
        RijndaelManaged rijndaelCipher = new RijndaelManaged();

        rijndaelCipher.Mode = CipherMode.CBC;
        rijndaelCipher.KeySize = 128;

        MemoryStream memoryStream = new MemoryStream();

        // The key also serves as the IV. The ciphertext is returned as lowercase hex without
        // separators, so bytes 0A FF become 0aff.
        ICryptoTransform encryptor = rijndaelCipher.CreateEncryptor(key, key);
        CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
        cryptoStream.Write(msgBytes, 0, msgBytes.Length);
        cryptoStream.FlushFinalBlock();

        string strCipherMsg = BitConverter.ToString(memoryStream.ToArray()).Replace("-", string.Empty).ToLower();

        cryptoStream.Close();
        memoryStream.Close();

        return strCipherMsg;
    }

    /// <summary>
    /// Inverse of EncryptRequest for a given session id: converts hex to bytes, uses the same key
    /// and IV, and decodes as UTF-8 the bytes a single Read returns.
    /// </summary>
    public string TestAESDecrypt128(string _sessionID, string _input)
    {
        byte[] _key;
        using (MD5 md5 = MD5.Create())
        {
            _key = md5.ComputeHash(Encoding.UTF8.GetBytes(_sessionID));
        }
        byte[] cipherBytes = HexToByte(_input);
        RijndaelManaged rijndaelCipher = new RijndaelManaged();

        rijndaelCipher.Mode = CipherMode.CBC;


        rijndaelCipher.KeySize = 128;

        MemoryStream memoryStream = new MemoryStream(cipherBytes);

        ICryptoTransform decryptor = rijndaelCipher.CreateDecryptor(_key, _key);
        CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);


        byte[] plainbytes = new byte[cipherBytes.Length];
        int decryptCount = cryptoStream.Read(plainbytes, 0, plainbytes.Length);

        string plainString = Encoding.UTF8.GetString(plainbytes, 0, decryptCount);
        cryptoStream.Close();
        memoryStream.Close();

        return plainString;

    }

    private Dictionary<string, string> converToDictionary(JObject jsonData)
    {
        Dictionary<string, string> resultDict = new Dictionary<string, string>();

        foreach (var pair in jsonData.Properties())
        {
            // Properties whose text is empty are skipped.
            if (!string.IsNullOrEmpty(pair.Value.ToString()))
            {
                resultDict.Add(pair.Name, pair.Value.ToString());
            }
        }
        return resultDict;
    }

    /// <summary>
    /// Takes two hex characters per byte. An odd trailing character is dropped, so "abc" gives one
    /// byte 0xAB, and non-hex text makes Convert.ToByte throw.
    /// </summary>
    public static byte[] HexToByte(string hex)
    {
        byte[] results = new byte[hex.Length / 2];

        for (int i = 0, len = results.Length; i < len; i++)
        {
            results[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
        }
        return results;
    }

}
