using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using Proyecto26;
using UnityEngine;
using UnityEngine.Networking;
using Mibeza.Utility;

namespace Mibeza
{
  public class DocumentManager : Singleton<DocumentManager>
  {
    public class Document
    {
      public DocumentLocation location;
      public string retrieveID;
      /// <summary>
      /// Empty for built-in decks and for user files already on disk; set to the cleaned creation
      /// date for server documents that still need downloading.
      /// </summary>
      public string uniqueID;
      public bool hasNotes;

      public Document(DocumentLocation documentLocation, string retrieveID, string uniqueID = "", bool hasNotes = false)
      {
        location = documentLocation;
        this.retrieveID = retrieveID;
        this.uniqueID = uniqueID;
        this.hasNotes = hasNotes;
      }

      public Document()
      {
      }
    }

    public enum DocumentLocation { UserDocuments, DisplayAssets }

    private const string USER_DIRECTORY = "UserDocuments";

    public UserDocument[] userDocumentsOnServer;

    /// <summary>
    /// Method that requests from the server the list of documents for a user.
    /// </summary>
    public async Task GetUserDocumentsFromServer()
    {
      RequestHelper request = new RequestHelper
      {
        Uri = NetworkConnections.URL(NetworkConnections.Service.Licensing, GetUserDocumentsResponse.APICALL),
          Headers = new System.Collections.Generic.Dictionary<string, string>
            {
                {"apikey", NetworkConnections.ApiKey(NetworkConnections.Service.Licensing)},
                {"sessiontoken", AppSettings.Persistent.deviceSessionToken},
                {"appBundleVersion", BuildInfo.BUNDLE_VERSION}
            },
      };
      // Turns the promise callback into an awaitable by polling; both success and failure set the
      // flag, so the await always ends.
      bool complete = false;
      RestClient.GetArray<UserDocument>(request)
                      .Then(response =>
                      {
                        userDocumentsOnServer = response;
                        // Runs before complete is set, so stale local files are gone by the time
                        // the caller scans the folder.
                        SynchorniseLocalFilesWithServer();
                        complete = true;
                      })
                      .Catch(ex =>
                      {
                        // On failure userDocumentsOnServer keeps its previous value, which may
                        // still be null.
                        complete = true;
                      });
      while (!complete)
        await Task.Delay(1);
    }

    /// <summary>
    /// Downloads the file from the link provided to the local file system into the UserDocuments directory
    /// </summary>
    /// <param name="link"> the URL of the file to download</param>
    /// <param name="fileDateCreated"> the name of the subdirectory, taken from the file's creation date</param>
    /// <param name="fileName"> the name to give the file once downloaded</param>
    public IEnumerator DownloadFile(string link, string fileDateCreated, string fileName)
    {
      // Separators are trimmed, then one is added back in the check, so a sibling folder whose
      // name only starts with the base name is refused.
      string basePath = Path.GetFullPath(GetUserDocumentsPath())
                            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
      // GetFullPath resolves ".." segments, so a date or file name that climbs out of the
      // documents folder is caught by the check below.
      string path = Path.GetFullPath(Path.Combine(GetUserDocumentsPath(), fileDateCreated, fileName));
      if (!path.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.Ordinal))
      {
        Debug.LogError("Document path is outside of the user documents directory: " + path);
        yield break;
      }
      UnityWebRequest uwr = new UnityWebRequest(link, UnityWebRequest.kHttpVerbGET);
      uwr.downloadHandler = new DownloadHandlerFile(path);
      yield return uwr.SendWebRequest();
      if (uwr.result != UnityWebRequest.Result.Success)
      {
        Debug.LogError(uwr.error);
        if (File.Exists(path))
          File.Delete(path);
      }
      else
        BSLogger.Log("File successfully downloaded and saved to " + path,BSLogger.LogClassification.Info);
    }

    /// <summary>
    /// Copies all files within a certain FROM directory to a TO directory.
    /// </summary>
    /// <param name="pathFrom">Copy FROM</param>
    /// <param name="pathTo">Copy TO</param>
    /// <param name="shouldOverride">Should the files at the destination be overwritten.</param>
    private void CopyFilesFromTo(string pathFrom, string pathTo, bool shouldOverride = false)
    {
      if(Directory.Exists(pathFrom))
      {
        if (!Directory.Exists(pathTo))
        {
          Directory.CreateDirectory(pathTo);
        }
        DirectoryInfo dirInfo = new DirectoryInfo(pathFrom);
        FileInfo[] files = dirInfo.GetFiles();
        foreach (FileInfo file in files)
          file.CopyTo(Path.Combine(pathTo, file.Name), shouldOverride);
      }
      
    }

    /// <summary>
    /// Finds all of the local UserDocuments files then calls
    /// the RemoveFile method to remove them.
    /// </summary>
    public void RemoveUserFiles()
    {
      FileInfo[] filesInDirectory = GetLocalUserDocuments();
      if (filesInDirectory != null)
      {
        foreach (FileInfo fileInfo in filesInDirectory) 
          RemoveFile(fileInfo);
      }
    }

    private void RemoveFile(FileInfo fileInfo)
    {
      fileInfo.Delete();
      // Also deletes the parent folder; this throws if the folder still holds other files.
      fileInfo.Directory.Delete();
    }
  
    public static string GetUserDocumentsPath()
    {
      return Path.Combine(Application.persistentDataPath, USER_DIRECTORY);
    }

    /// <summary>
    /// Removes from the local file system files that are not stored on the server anymore.
    /// </summary>
    private void SynchorniseLocalFilesWithServer()
    {
      // Assumes the folder exists; GetLocalUserDocuments returns null when it does not.
      foreach (FileInfo fileInfo in GetLocalUserDocuments())
      {
        bool exists = false;
        bool wrongDirectory = false;
        foreach (UserDocument userDocument in userDocumentsOnServer)
        {
          if (userDocument.name == fileInfo.Name)
            exists = true;
          
          // Set if the server entry with this file's name has a date that differs from this
          // file's folder.
          if (userDocument.name == fileInfo.Name &&
              userDocument.created.RemoveSpecialCharactersFromString() !=
              fileInfo.Directory.Name)
            wrongDirectory = true;
        }

        if (!exists || wrongDirectory)
          RemoveFile(fileInfo);
      }
    }

    /// <summary>
    /// Retrieves from the local file system the Documents uploaded by the user.
    /// </summary>
    /// <returns>FileInfo array with the documents if any are found, null otherwise.</returns>
    public FileInfo[] GetLocalUserDocuments()
    {
      if (Directory.Exists(GetUserDocumentsPath()))
        return new DirectoryInfo(GetUserDocumentsPath()).GetFiles("*", searchOption: SearchOption.AllDirectories);
      return null;
    }

    /// <summary>
    /// Retrieves a user document from the file system
    /// </summary>
    /// <param name="path">file to retrieve</param>
    /// <returns>Bytes of the file, or null if the file does not exist.</returns>
    public byte[] GetUserDocumentByPath(string path)
    {
      if (File.Exists(path))
        return File.ReadAllBytes(path);
      else
        return null;
    }

    /// <summary>
    /// Checks whether a user document exists at the given path.
    /// </summary>
    /// <param name="path">Expects complete path, using Path.Combine(with all the complete naming plus extension.</param>
    /// <returns>True if the file exists.</returns>
    public static bool CheckUserDocumentExistsAtPath(string path)
    {
      return File.Exists(path);
    }
  }
}
