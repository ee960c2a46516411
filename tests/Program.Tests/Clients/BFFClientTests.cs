/*
 * Checks the BFF API classes over a real HTTP round trip. Each test starts a LocalServer with a
 * fixed answer and builds an API object on an APIClient and a configuration that points at that
 * server. It makes one call, then compares what the server received (method, path and query,
 * bearer header, body) and what the response object holds. One test covers a successful JSON
 * upload, the other a 401 answer.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;
using UnityEngine;
using Xunit;

namespace Program.Tests.Clients
{
    public class BFFClientTests
    {
        /// <summary>
        /// Gives each API a configuration whose base path is the local server's URL; its token is
        /// the one expected back as "Bearer token-1" in the Authorization header.
        /// </summary>
        static StudioBFFAPIConfiguration Configuration(string basePath)
        {
            var configuration = ScriptableObject.CreateInstance<StudioBFFAPIConfiguration>();
            configuration.BasePath = basePath;
            configuration.AccessToken = "token-1";
            return configuration;
        }

        [Fact]
        public async Task WantedListUploadPostsTheListWithTheBearerTokenAndReadsTheUploadUrl()
        {
            using var server = new LocalServer(200, "{\"completeUploadUrl\":\"http://127.0.0.1/wanted/42\"}");
            using var client = new APIClient();
            var api = new WantedListAPI(client, Configuration(server.BaseUrl));
            var items = new List<WantedItemDTO> { new WantedItemDTO { ItemNumber = "3001", ItemType = ItemTypeDTO.Part, ColorId = 5, Quantity = 2 } };

            APIResponse<UploadWantedListResponseDTO> response = await api.PostWantedListUploadAsync(new UploadWantedListRequestDTO("Crane", items));

            Assert.Equal("POST", server.Method);
            Assert.Equal("/api/v1/wanted/upload", server.PathAndQuery);
            Assert.Equal("Bearer token-1", server.Authorization);
            // The expected string fixes both the camelCase property names and the enum written by
            // name ("Part") rather than by number.
            Assert.Equal("{\"name\":\"Crane\",\"items\":[{\"itemNumber\":\"3001\",\"itemType\":\"Part\",\"colorId\":5,\"quantity\":2}]}", server.Body);
            Assert.Equal("http://127.0.0.1/wanted/42", response.Data.CompleteUploadUrl);
        }

        [Fact]
        public async Task ANon2xxAnswerComesBackAsAFailedResponse()
        {
            using var server = new LocalServer(401, "not signed in");
            using var client = new APIClient();
            var api = new LEGOSetsAPI(client, Configuration(server.BaseUrl));

            var response = await api.GetWantedLEGOSetsAsync(2, 30, sortOrder: BLSortOrderDTO.Ascending, minCompletenessRatio: 0.5f);

            Assert.Equal("GET", server.Method);
            Assert.Equal("/api/v1/sets/wanted?pageNumber=2&pageSize=30&sortOrder=Ascending&minCompletenessRatio=0.5", server.PathAndQuery);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            Assert.Null(response.Data);
            Assert.Equal("not signed in", response.ErrorText);
            // The failed status does not throw from the call itself: the error text stays on the
            // response until EnsureSuccessStatusCode, whose exception carries the numeric status,
            // 401.
            Assert.Equal(401, Assert.Throws<APIException>(() => response.EnsureSuccessStatusCode()).ErrorCode);
        }
    }
}
