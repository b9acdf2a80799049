// Starts the stand-in OpenSea / CryptoKitties / news server once and points the library at it.
using GalleryLib.Models;
using GalleryLib.Services;
using Microsoft.AspNetCore.Builder;
using OpenSeaServer;
using System;
using Xunit;

namespace GalleryTests
{
    /// <summary>
    /// xUnit builds one instance for the Server collection, passes it to each class's constructor
    /// and disposes it after the last test.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public const string SampleAddress = "0x0000000000000000000000000000000000000001";
        public const string MiscAddress = "0x0000000000000000000000000000000000000005";

        public WebApplication Server { get; }
        public string BaseUrl { get; }

        public ServerFixture()
        {
            Server = StandInServer.Start(0);
            // The base address is read back from the started server rather than built from the
            // port argument.
            BaseUrl = StandInServer.BaseUrl(Server);
            PointLibraryAt(BaseUrl);
        }

        /// <summary>
        /// Static, so a test can repoint all three services at another address and restore BaseUrl
        /// afterwards.
        /// </summary>
        public static void PointLibraryAt(string baseUrl)
        {
            OpenSeaService.ApiUrl = baseUrl + "/api/v1/";
            CryptokittiesService.ApiUrl = baseUrl + "/v1/";
            NewsFeed.RSSFeedUrl = baseUrl + "/rss/search?q=opensea+nft";
        }

        public void Dispose()
        {
            // Blocks until the server has stopped.
            Server.StopAsync().Wait();
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
