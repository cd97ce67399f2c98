/*
 * Reads the endpoint, bucket and keys from app settings once, then turns object keys into GET URLs
 * valid for one hour and streams such URLs to a file with percentage progress. Callers pass the
 * result of GetPresignedDownloadUrlAsync to DownloadFileAsync. Dispose releases both clients.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;

namespace SolraVan
{
    // Downloads from the mods bucket on Cloudflare R2 (the S3 API) through presigned URLs.
    public class R2Service : IDisposable
    {
        private readonly AmazonS3Client client;
        private readonly HttpClient httpClient = new HttpClient();
        private readonly string bucketName;
        private readonly Protocol protocol;

        public R2Service()
        {
            var settings = ConfigurationManager.AppSettings;
            var endpoint = new Uri(settings["R2Endpoint"]);
            bucketName = settings["R2Bucket"];
            // Presigned URLs use the endpoint's scheme, so an http endpoint yields http URLs.
            protocol = endpoint.Scheme == Uri.UriSchemeHttp ? Protocol.HTTP : Protocol.HTTPS;
            // Path-style addressing puts the bucket name in the URL path rather than in the host
            // name.
            client = new AmazonS3Client(
                new BasicAWSCredentials(settings["R2AccessKey"], settings["R2SecretKey"]),
                new AmazonS3Config { ServiceURL = endpoint.ToString(), ForcePathStyle = true, AuthenticationRegion = "auto" });
        }

        public Task<string> GetPresignedDownloadUrlAsync(string objectKey)
        {
            return client.GetPreSignedURLAsync(new GetPreSignedUrlRequest
            {
                BucketName = bucketName,
                Key = objectKey,
                Verb = HttpVerb.GET,
                Protocol = protocol,
                Expires = DateTime.UtcNow.AddHours(1)
            });
        }

        public async Task DownloadFileAsync(string url, string filePath, Action<int> progress)
        {
            // ResponseHeadersRead returns once headers arrive, so the body is streamed to disk
            // rather than buffered in memory.
            using var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();
            var total = response.Content.Headers.ContentLength ?? 0;
            using var source = await response.Content.ReadAsStreamAsync();
            using var target = File.Create(filePath);
            var buffer = new byte[81920];
            long done = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                await target.WriteAsync(buffer, 0, read);
                done += read;
                // Percentages appear only when a length was sent; 40,960 of 102,400 bytes gives
                // 40.
                if (total > 0) progress((int)(done * 100 / total));
            }
            // Sent even without a length, so completion is always reported.
            progress(100);
        }

        public void Dispose()
        {
            client.Dispose();
            httpClient.Dispose();
        }
    }
}
