/*
 * Downloads a versioned zip archive for one content category, named by attProperty, when the
 * requested version differs from the one stored locally, unpacks it under the persistent data path
 * and records the new version in ObscuredPrefs. Start builds m_BaseURL from HostPath, the product
 * name, attProperty and the platform, so OnVersionCheck must not run before Start. SaveBinary
 * writes the bytes to a tmp folder, unzips them into a folder named after attProperty, deletes the
 * zip and only then saves the version. IsDone turns true once a check ends, whether it downloaded,
 * skipped or failed.
 */
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class FileFromS3DonwLoader : MonoBehaviour {

    public static FileFromS3DonwLoader Instance;

    private const string TAG = "FileFromS3Loader::";
    public string HostPath = "https://cdn.example/games/";

    private string m_BaseURL;

    public string attProperty;
    public string baseVersion;
    private string fileName;

    private bool isDone ;
    public bool IsDone {
        get { return isDone; } 
        set { isDone = value; }
    }

    void Awake() {
        Instance = this;
    }

    void Start() {
        isDone = false;
        SetBaseURL(attProperty);
    }

    private void SetBaseURL(string property)
    {
        // For attProperty "levels" on Android the URL ends in productName + "/levels/Android/".
        m_BaseURL = HostPath + Application.productName + "/" + property + "/" + Application.platform.ToString() + "/";
    }

    public IEnumerator OnVersionCheck(string version)
    {
        var localVersion = GetVersion();

        // The version argument must not be null, because Equals is called on it.
        if (!version.Equals(localVersion))
        {
            // For example, attProperty "levels" and version "3" give "levels_3.zip".
            fileName = attProperty + "_" + version + ".zip";
            string filePath = m_BaseURL + fileName;

            RiverLogger.Log(TAG + "filePath = " + filePath);

            WWW webSite = new WWW(filePath);

            yield return webSite;

            // On error the version is not saved, so the next check with the same version tries the
            // download again.
            if(webSite.error == null) {
                SaveBinary(version, webSite.bytes);
            } else {
                RiverLogger.Log(TAG + "OnVersionCheck webSite.error = " +  webSite.error);
            }
        }

        // This runs on both paths, so a waiting caller resumes even when nothing was downloaded.
        isDone = true;
    }

    private IEnumerator OnGetAdnroidStreamingAssetData(string filePath, string exportLocation)
    {
        WWW www = new WWW(filePath);

        yield return www;

        // The temporary name reuses fileName, which is set by the last OnVersionCheck.
        var tmpPath = Application.persistentDataPath + "/tmp/" + fileName;
        System.IO.File.WriteAllBytes(tmpPath, www.bytes);

        ZipUtil.Unzip(tmpPath, exportLocation);

        System.IO.File.Delete(tmpPath);
    }

    void SaveBinary(string version, byte[] dataBytes)
    {
        var persisitDataDirectory = Application.persistentDataPath + "/tmp";
        var savePath = persisitDataDirectory + "/" + fileName;
        var foldPath = Application.persistentDataPath + "/" + attProperty;

        if (!System.IO.Directory.Exists(foldPath)) {
            System.IO.Directory.CreateDirectory (foldPath);
        }

        if (!System.IO.Directory.Exists(persisitDataDirectory)) {
            System.IO.Directory.CreateDirectory (persisitDataDirectory);
        }

		System.IO.File.WriteAllBytes(savePath, dataBytes);

        ZipUtil.Unzip(savePath, foldPath);

        System.IO.File.Delete(savePath);
        // If Unzip or Delete throws, this is skipped and the old version stays stored.
        SetVersion(version);
    }

    private void SetVersion(string version)
    {
        // The key includes attProperty, so each category keeps its own stored version.
        ObscuredPrefs.SetString("s3key" + attProperty, version);
    }

    public string GetVersion()
    {
        var version = ObscuredPrefs.GetString("s3key" + attProperty);

        return version;
    }
}
