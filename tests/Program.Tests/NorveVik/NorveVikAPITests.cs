/*
 * Tests GalleryAPI and AccountAPI against a LocalServer that answers with a fixed status and JSON
 * body. The server records the request, so each test checks the method, path, query, Authorization
 * header or body that was sent. The tests then check the models read from the reply, or what the
 * API left in SessionSettings. One nested Settings class serves both settings interfaces with the
 * server's BaseUrl. SessionSettings is a ScriptableObject, so it is made through CreateInstance
 * and handed to the API, which reads the session id from it and stores the signed-in session and
 * user back into it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Program.Tests.Clients;
using Studio.NorveVik;
using Studio.NorveVik.Enums.Gallery;
using Studio.NorveVik.Models.Account;
using Studio.NorveVik.Settings;
using Studio.NorveVik.Settings.Interfaces;
using UnityEngine;
using Xunit;

namespace Program.Tests.NorveVik
{
    public class NorveVikAPITests
    {
        class Settings : IGalleryAPISettings, IAccountAPISettings
        {
            public string BaseUrl { get; set; }
        }

        [Fact]
        public async Task GalleryListCallSendsPageAndFiltersWithSessionAndReadsTheModels()
        {
            using var server = new LocalServer(200, "{\"startIndex\":20,\"totalCount\":41,\"models\":[{\"modelId\":7,\"modelName\":\"Crane\",\"likesCount\":3,\"userBuilder\":{\"user\":{\"userId\":4,\"userName\":\"ann\"}}}]}");
            var session = ScriptableObject.CreateInstance<SessionSettings>();
            session.SessionId = "session-1";
            var api = new GalleryAPI(new Settings { BaseUrl = server.BaseUrl }, session);

            // Only page 2 is asked for, and the result is indexed by that page number, so the
            // reply's model list is read as pages[2]. Each enum is sent under its name, and the
            // space in the search text is percent-encoded as %20.
            var pages = await api.GetModelListAsync(new List<int> { 2 }, 20, SortType.Likes, SortOrder.Descending, PublishedFilter.LastWeek,
                VisibilityFilter.Public, CategoryFilter.Vehicle, "red crane");

            Assert.Equal("GET", server.Method);
            Assert.Equal("/models?page=2&pageSize=20&sortType=Likes&sortOrder=Descending&published=LastWeek&visibility=Public&category=Vehicle&text=red%20crane",
                server.PathAndQuery);
            Assert.Equal("Bearer session-1", server.Authorization);
            Assert.Equal(41, pages[2].TotalCount);
            Assert.Equal("Crane", pages[2].Models[0].ModelName);
            Assert.Equal("ann", pages[2].Models[0].UserBuilder.User.UserName);
        }

        [Fact]
        public async Task SignInPostsTheCredentialsAndKeepsTheSessionAndUser()
        {
            using var server = new LocalServer(200, "{\"returnCode\":0,\"sessionId\":\"session-2\",\"user\":{\"userId\":\"ann\",\"userNumber\":4}}");
            var session = ScriptableObject.CreateInstance<SessionSettings>();
            var api = new AccountAPI(new Settings { BaseUrl = server.BaseUrl }, session);

            LoginResponse response = await api.LoginAsync("ann", "secret", "machine-9");

            Assert.Equal("POST", server.Method);
            Assert.Equal("/login", server.PathAndQuery);
            Assert.Equal("{\"username\":\"ann\",\"password\":\"secret\",\"machineId\":\"machine-9\"}", server.Body);
            Assert.Equal(0, response.ReturnCode);
            Assert.Equal("session-2", session.SessionId);
            Assert.Equal(4, session.LoggedInUser.UserNumber);
        }

        [Fact]
        public async Task RefusedSignInComesBackWithItsReturnCodeAndNoUser()
        {
            // A 401 reply with return code 5 is expected to come back as PasswordResetRequired
            // rather than as an exception. The session is left without a user or session id.
            using var server = new LocalServer(401, "{\"returnCode\":5}");
            var session = ScriptableObject.CreateInstance<SessionSettings>();
            var api = new AccountAPI(new Settings { BaseUrl = server.BaseUrl }, session);

            LoginResponse response = await api.LoginAsync("ann", "old", "machine-9");

            Assert.Equal(AccountResponse.ReturnCodeType.PasswordResetRequired, response.ReturnCodeInType);
            Assert.Null(session.LoggedInUser);
            Assert.Null(session.SessionId);
        }
    }
}
