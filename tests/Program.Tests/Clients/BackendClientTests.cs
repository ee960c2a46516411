/*
 * Tests the backend Api client against a LocalServer. A successful model-list call checks the
 * request line, the Authorization header built from the key prefix and the key, and the parsed
 * nested answer. A 404 call checks that the client throws ApiException, which carries the status
 * and the raw body.
 */
using System.Threading.Tasks;
using Studio.Backend.Api;
using Studio.Backend.Client;
using Studio.Backend.Model;
using Xunit;

namespace Program.Tests.Clients
{
    public class BackendClientTests
    {
        [Fact]
        public async Task ModelListCallSendsPathQueryAndBearerKeyAndReadsTheAnswer()
        {
            using var server = new LocalServer(200, "{\"models\":[{\"modelId\":7,\"modelName\":\"Crane\",\"category\":\"Vehicle\",\"creator\":{\"userId\":3,\"username\":\"ann\"}}],\"totalCount\":41}");
            using var api = new GalleryActivitiesApi(server.BaseUrl);
            // The prefix and the key are set under the same header name; together they give the
            // "Bearer session-1" value asserted below.
            api.Configuration.ApiKeyPrefix.Add("Authorization", "Bearer");
            api.Configuration.ApiKey["Authorization"] = "session-1";

            GalleryModelListResponse result = await api.GalleryActivitiesEventIdModelsGetAsync(12, page: 2, pageSize: 20, searchText: "red crane");

            Assert.Equal("GET", server.Method);
            // The space in the search text must arrive as %20 in the query.
            Assert.Equal("/api/v1/gallery/activities/12/models?page=2&pageSize=20&searchText=red%20crane", server.PathAndQuery);
            Assert.Equal("Bearer session-1", server.Authorization);
            Assert.Equal(41, result.TotalCount);
            Assert.Equal("Crane", result.Models[0].ModelName);
            Assert.Equal(GalleryModel.CategoryEnum.Vehicle, result.Models[0].Category);
            Assert.Equal("ann", result.Models[0].Creator.Username);
        }

        [Fact]
        public async Task ANon2xxAnswerThrowsApiExceptionWithStatusAndBody()
        {
            using var server = new LocalServer(404, "{\"error\":\"no such list\"}");
            using var api = new GalleryActivitiesApi(server.BaseUrl);

            var exception = await Assert.ThrowsAsync<ApiException>(() => api.GalleryActivitiesGetAsync());

            Assert.Equal("/api/v1/gallery/activities", server.PathAndQuery);
            // No key was configured in this test, so no Authorization header may be sent at all.
            Assert.Null(server.Authorization);
            Assert.Equal(404, exception.ErrorCode);
            Assert.Equal("{\"error\":\"no such list\"}", exception.ErrorContent);
        }
    }
}
