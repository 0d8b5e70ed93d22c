// Stand-in for the blob-storage client library that the thermal stress app uploads with
// (Microsoft.Samples.WindowsPhoneCloud.StorageClient), which no registry serves. Written from the
// page's calls: it sends the container create, blob delete and blob upload requests of the blob
// service's REST interface over HTTP to the endpoint that the page names, signed with the account
// key (Shared Key), and reports in Response whether each succeeded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Samples.WindowsPhoneCloud.StorageClient.Credentials;

namespace Microsoft.Samples.WindowsPhoneCloud.StorageClient.Credentials
{
    public class StorageCredentialsAccountAndKey
    {
        private readonly string _key;

        public StorageCredentialsAccountAndKey(string accountName, string key)
        {
            AccountName = accountName;
            _key = key;
        }

        public string AccountName { get; private set; }

        /// <summary>
        /// The request's signature: HMAC-SHA256 of the text, keyed with the base64 account key.
        /// </summary>
        internal string Sign(string stringToSign)
        {
            using (var hmac = new HMACSHA256(Convert.FromBase64String(_key)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign)));
            }
        }
    }
}

namespace Microsoft.Samples.WindowsPhoneCloud.StorageClient
{
    public class CloudOperationResponse<T>
    {
        internal CloudOperationResponse(T response)
        {
            Response = response;
        }

        public T Response { get; private set; }
    }

    public interface ICloudBlobContainer
    {
        void CreateIfNotExist(bool publicAccess, Action<CloudOperationResponse<bool>> callback);
        ICloudBlob GetBlobReference(string blobName);
    }

    public interface ICloudBlob
    {
        void Delete(bool includeSnapshots, Action<CloudOperationResponse<bool>> callback);
        void UploadFromStream(Stream source, Action<CloudOperationResponse<bool>> callback);
    }

    public class CloudBlobClient
    {
        private readonly Uri _baseUri;
        private readonly StorageCredentialsAccountAndKey _credentials;

        public CloudBlobClient(string baseUri, StorageCredentialsAccountAndKey credentials)
        {
            _baseUri = new Uri(baseUri);
            _credentials = credentials;
        }

        public ICloudBlobContainer GetContainerReference(string containerName)
        {
            return new CloudBlobContainer(new Uri(_baseUri, containerName), _credentials);
        }
    }

    internal class CloudBlobContainer : ICloudBlobContainer
    {
        private readonly Uri _uri;
        private readonly StorageCredentialsAccountAndKey _credentials;

        internal CloudBlobContainer(Uri uri, StorageCredentialsAccountAndKey credentials)
        {
            _uri = uri;
            _credentials = credentials;
        }

        /// <summary>
        /// A container that already exists counts as success.
        /// </summary>
        public void CreateIfNotExist(bool publicAccess, Action<CloudOperationResponse<bool>> callback)
        {
            var headers = new Dictionary<string, string>();
            if (publicAccess)
            {
                headers["x-ms-blob-public-access"] = "blob";
            }
            BlobRequest.Send(_credentials, "PUT", new Uri(_uri + "?restype=container"), headers, new byte[0],
                new[] { HttpStatusCode.Created, HttpStatusCode.Conflict }, callback);
        }

        public ICloudBlob GetBlobReference(string blobName)
        {
            return new CloudBlob(new Uri(_uri + "/" + blobName), _credentials);
        }
    }

    internal class CloudBlob : ICloudBlob
    {
        private readonly Uri _uri;
        private readonly StorageCredentialsAccountAndKey _credentials;

        internal CloudBlob(Uri uri, StorageCredentialsAccountAndKey credentials)
        {
            _uri = uri;
            _credentials = credentials;
        }

        public void Delete(bool includeSnapshots, Action<CloudOperationResponse<bool>> callback)
        {
            var headers = new Dictionary<string, string>();
            if (includeSnapshots)
            {
                headers["x-ms-delete-snapshots"] = "include";
            }
            BlobRequest.Send(_credentials, "DELETE", _uri, headers, new byte[0], new[] { HttpStatusCode.Accepted }, callback);
        }

        /// <summary>
        /// Uploads the rest of the stream as a block blob.
        /// </summary>
        public void UploadFromStream(Stream source, Action<CloudOperationResponse<bool>> callback)
        {
            var body = new MemoryStream();
            source.CopyTo(body);
            var headers = new Dictionary<string, string>();
            headers["x-ms-blob-type"] = "BlockBlob";
            BlobRequest.Send(_credentials, "PUT", _uri, headers, body.ToArray(), new[] { HttpStatusCode.Created }, callback);
        }
    }

    internal static class BlobRequest
    {
        private const string ContentType = "application/octet-stream";

        /// <summary>
        /// Sends one signed request and calls back with whether its status is one of the expected
        /// ones. The callback always comes from another thread, so a caller that chains requests
        /// from it does not recurse.
        /// </summary>
        internal static void Send(StorageCredentialsAccountAndKey credentials, string method, Uri uri,
            Dictionary<string, string> headers, byte[] body, HttpStatusCode[] success, Action<CloudOperationResponse<bool>> callback)
        {
            try
            {
                headers["x-ms-date"] = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
                headers["x-ms-version"] = "2015-02-21";

                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = method;
                foreach (var header in headers)
                {
                    request.Headers[header.Key] = header.Value;
                }
                if (body.Length > 0)
                {
                    request.ContentType = ContentType;
                }
                request.Headers["Authorization"] = "SharedKey " + credentials.AccountName + ":" +
                    credentials.Sign(StringToSign(credentials.AccountName, method, uri, headers, body.Length));

                if (body.Length == 0)
                {
                    GetResponse(request, success, callback);
                    return;
                }
                request.BeginGetRequestStream(result =>
                {
                    try
                    {
                        using (Stream stream = request.EndGetRequestStream(result))
                        {
                            stream.Write(body, 0, body.Length);
                        }
                        GetResponse(request, success, callback);
                    }
                    catch (Exception)
                    {
                        callback(new CloudOperationResponse<bool>(false));
                    }
                }, null);
            }
            catch (Exception)
            {
                ThreadPool.QueueUserWorkItem(state => callback(new CloudOperationResponse<bool>(false)));
            }
        }

        private static void GetResponse(HttpWebRequest request, HttpStatusCode[] success, Action<CloudOperationResponse<bool>> callback)
        {
            request.BeginGetResponse(result =>
            {
                HttpStatusCode status;
                try
                {
                    using (var response = (HttpWebResponse)request.EndGetResponse(result))
                    {
                        status = response.StatusCode;
                    }
                }
                catch (WebException e)
                {
                    var response = e.Response as HttpWebResponse;
                    if (response == null)
                    {
                        callback(new CloudOperationResponse<bool>(false));
                        return;
                    }
                    status = response.StatusCode;
                }
                callback(new CloudOperationResponse<bool>(success.Contains(status)));
            }, null);
        }

        /// <summary>
        /// The blob service's Shared Key string: the verb, the standard headers in their fixed order
        /// (only Content-Length and Content-Type are sent), the x-ms- headers sorted, then the
        /// account, path and query parameters of the resource.
        /// </summary>
        private static string StringToSign(string account, string method, Uri uri, Dictionary<string, string> headers, int contentLength)
        {
            var text = new StringBuilder();
            text.Append(method).Append('\n');
            text.Append('\n');  // Content-Encoding
            text.Append('\n');  // Content-Language
            text.Append(contentLength > 0 ? contentLength.ToString(CultureInfo.InvariantCulture) : "").Append('\n');
            text.Append('\n');  // Content-MD5
            text.Append(contentLength > 0 ? ContentType : "").Append('\n');
            text.Append("\n\n\n\n\n\n");  // Date, If-Modified-Since, If-Match, If-None-Match, If-Unmodified-Since, Range
            foreach (var header in headers.Where(h => h.Key.StartsWith("x-ms-")).OrderBy(h => h.Key, StringComparer.Ordinal))
            {
                text.Append(header.Key).Append(':').Append(header.Value).Append('\n');
            }
            text.Append('/').Append(account).Append(uri.AbsolutePath);
            foreach (var parameter in uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=')).OrderBy(p => p[0], StringComparer.Ordinal))
            {
                text.Append('\n').Append(parameter[0].ToLowerInvariant()).Append(':').Append(Uri.UnescapeDataString(parameter[1]));
            }
            return text.ToString();
        }
    }
}
