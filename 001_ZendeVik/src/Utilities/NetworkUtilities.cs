/*
 * Holds one shared HttpClient created when the game loads and uses it to download a URL into a
 * file in the background, reporting disk-write progress and returning the file path on success.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace ZendeVik.Utilities
{
    public static class NetworkUtilities
    {
        public static HttpClient Client { get; set; }

        /// <summary>
        /// Unity calls this once at startup. The client follows redirects, keeps cookies, skips any
        /// proxy and times out after 30 seconds; Client's public setter lets other code replace it.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void Initialize()
        {
            Client = new HttpClient(new HttpClientHandler
            {
                AllowAutoRedirect = true,
                UseCookies = true,
                Proxy = null,
                UseProxy = false,
            })
            {
                Timeout = TimeSpan.FromSeconds(30)
            };
        }

        /// <summary>
        /// Downloads a file from the supplied URL to a given location.
        /// </summary>
        public static async void Download(string url, string location, Action<float> progress = null, Action<string> onComplete = null)
        {
            Debug.Log("Starting download...");
            // Failure is only logged. onComplete runs only after the whole body is written, and as
            // async void the caller cannot await it.
            if (await InternalDownload(url, location, progress))
            {
                Debug.Log("Download complete.");
                onComplete?.Invoke(location);
            }
            else
            {
                Debug.LogError("Download failed!");
            }
        }

        static async Task<bool> InternalDownload(string url, string fileLocation, Action<float> progress = null)
        {
            return await Task.Run(async () =>
            {
                try
                {
                    // GetAsync buffers the whole body before returning, so progress covers only
                    // the disk write, not the network transfer. A non-success status returns
                    // before the file is created.
                    using (HttpResponseMessage response = await Client.GetAsync(url))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            return false;
                        }
                        else
                        {
                            // FileMode.Create truncates an existing file before the body is read.
                            using (FileStream stream = new FileStream(fileLocation, FileMode.Create))
                            {
                                byte[] data = await response.Content.ReadAsByteArrayAsync();
                                if (await stream.WriteToFile(data, progress))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
                return false;
            }).ConfigureAwait(true);
        }
    }
}
