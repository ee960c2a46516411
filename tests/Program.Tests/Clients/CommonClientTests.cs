/*
 * Exercises APIClient.RequestAsync directly, without a generated API. One test fills the path,
 * query and header parameters and a JSON body, then sends them to a host that a host resolver maps
 * onto the LocalServer. The other sends a bare GET and gets a 500 back as a response rather than
 * as an exception.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Studio.Common.Client;
using Studio.Common.Utils;
using UnityEngine;
using Xunit;

namespace Program.Tests.Clients
{
    public class CommonClientTests
    {
        /// <summary>
        /// Its PascalCase properties are expected on the wire in camelCase, as the body assertion
        /// shows.
        /// </summary>
        public class Item
        {
            public int ItemId { get; set; }
            public string ItemName { get; set; }
        }

        [Fact]
        public async Task RequestFillsPathAndQuerySendsJsonBodyThroughAHostResolverAndReadsTheAnswer()
        {
            using var server = new LocalServer(200, "{\"itemId\":5,\"itemName\":\"Brick 2x4\"}");
            using var client = new APIClient();
            // Requests to the .invalid host are redirected to the local server's base URL, so the
            // call reaches it even though the URL template names another host.
            client.AddHostResolver("https://service.invalid", server.BaseUrl);
            var options = new RequestOptions { Data = new Item { ItemId = 5, ItemName = "Brick" } };
            options.PathParameters.Add("itemNumber", "30 01");
            options.QueryParameters.AddRange(ClientUtils.ParameterToQuery("ids", new List<int> { 1, 2 }));
            options.HeaderParameters.Add("Content-Type", "application/json");
            options.HeaderParameters.Add("Authorization", "Bearer token-1");

            APIResponse<Item> response = await client.RequestAsync<Item>("https://service.invalid/items/{itemNumber}", HttpMethod.Put, options,
                ScriptableObject.CreateInstance<APIClientConfiguration>());

            Assert.Equal("PUT", server.Method);
            // The path value's space is escaped: "30 01" gives 30%2001. The list becomes one pair
            // per element: [1, 2] gives ids=1&ids=2.
            Assert.Equal("/items/30%2001?ids=1&ids=2", server.PathAndQuery);
            Assert.Equal("Bearer token-1", server.Authorization);
            Assert.StartsWith("application/json", server.ContentType);
            Assert.Equal("{\"itemId\":5,\"itemName\":\"Brick\"}", server.Body);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("Brick 2x4", response.Data.ItemName);
        }

        [Fact]
        public async Task ANon2xxAnswerComesBackWithItsTextAndEnsureSuccessStatusCodeThrows()
        {
            using var server = new LocalServer(500, "broken");
            using var client = new APIClient();

            // A null configuration and empty options are passed, and the call still completes,
            // returning the 500 as a response.
            APIResponse<Item> response = await client.RequestAsync<Item>(server.BaseUrl + "/items", HttpMethod.Get, new RequestOptions(), null);

            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Null(response.Data);
            Assert.Equal("broken", response.ErrorText);
            var exception = Assert.Throws<APIException>(() => response.EnsureSuccessStatusCode());
            Assert.Equal(500, exception.ErrorCode);
        }
    }
}
