/*
 * Sends a download request to the LMS service naming a file type and a spreadsheet and sheet pair,
 * then parses the returned string as CSV rows of T. Results reach the caller through both the
 * callbacks and the returned bool. It returns true only after onSuccess has run. A null response,
 * or any exception in the try block, calls onError and returns false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mibeza
{
    public static class GoogleSheetsDownloader
    {
        public static async Task<bool> DownloadAndDeserialize<T>(FileType type, string spreadsheetId, string sheetName,
            Action<List<T>> onSuccess, Action<string> onError)
        {
            PostFilesDownloadRequestBody requestBody = new PostFilesDownloadRequestBody
            {
                type = type.ToString(),
                path = spreadsheetId + "," + sheetName
            };

            APIHelper.APIDataWrapper<string> response =
                await APIHelper.Post<APIHelper.APIDataWrapper<string>>(PostFilesDownloadRequest.Url(), requestBody,
                    NetworkConnections.Service.LMS);

            if (response == null)
            {
                BSLogger.Log("Failed to post submission", BSLogger.LogClassification.Error);
                onError?.Invoke("Failed to get response from server");

                return false;
            }


            try
            {
                CSVUtility csvUtility = new CSVUtility();
                List<T> deserializedData = csvUtility.DeserializeCSV<T>(response.data);
                // An exception thrown by onSuccess is caught below and reported as a
                // deserialization failure.
                onSuccess?.Invoke(deserializedData);

                return true;
            }
            catch (Exception e)
            {
                onError?.Invoke("Failed to deserialize data: " + e.Message);

                return false;
            }
        }
    }
}
