/*
 * Runs the web host in memory and drives the article relation endpoints over HTTP, with a pair of
 * SQLite files in a fresh temporary folder for each test instance. Add seeds rows directly through
 * the contexts, SendAsync requires a 200 and unwraps the data field, and Dispose removes the host
 * and the folder. The tests check that PUT replaces rather than appends, that media files and
 * events keep only the caller's application's objects, that delete spans articles, and that
 * articles are scoped to their application.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Models;
using GALREVAN.NewsMng.Business;
using GALREVAN.NewsMng.Entities;
using Xunit;

namespace GALREVAN.NewsMng.Apis.Tests
{
    /// <summary>
    /// Calls the endpoints of ArticleRelationController over HTTP on temporary SQLite files
    /// </summary>
    public class ArticleRelationControllerTests : IDisposable
    {
        private readonly Guid _appId = Guid.NewGuid();
        private readonly Guid _otherAppId = Guid.NewGuid();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty folder and
        /// databases.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly WebApplicationFactory<Program> _factory;
        private readonly HttpClient _client;

        public ArticleRelationControllerTests()
        {
            // Overriding both connection strings points Program's contexts and its EnsureCreated
            // calls at files in the temporary folder.
            _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder
                .UseSetting("ConnectionStrings:NewsMng", "Data Source=" + Path.Combine(_folder, "news.db"))
                .UseSetting("ConnectionStrings:FileManagement", "Data Source=" + Path.Combine(_folder, "files.db")));
            _client = _factory.CreateClient();
            // These headers sign every request of _client in as a random user of _appId. A client
            // without them gets 401.
            _client.DefaultRequestHeaders.Add("X-User-Id", Guid.NewGuid().ToString());
            _client.DefaultRequestHeaders.Add("X-Application-Id", _appId.ToString());
        }

        public void Dispose()
        {
            _factory.Dispose();
            // Pooled SQLite connections keep the files open; clearing the pools first lets the
            // folder be deleted.
            SqliteConnection.ClearAllPools();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Each row names the PUT route, the GET route that reads the same relations back, and the
        /// JSON field both use. Categories are read back through publish-info.
        /// </summary>
        [Theory]
        [InlineData("categories", "publish-info", "relatedCategories")]
        [InlineData("related-articles", "related-articles", "relatedArticles")]
        [InlineData("video-links", "video-links", "relatedVideoLinks")]
        [InlineData("links", "links", "relatedLinks")]
        public async Task PutReplacesRelationsThatGetReads(string putRoute, string getRoute, string field)
        {
            Guid articleId = Add<NewsMngDbContext>(new Article() { Id = Guid.NewGuid(), ApplicationId = _appId });
            Guid objectId = Guid.NewGuid();
            // The two PUTs name different objects. A single relation afterwards, holding the
            // second object, shows that the second PUT replaced the first.
            await SendAsync(HttpMethod.Put, $"v1/news-articles/{articleId}/{putRoute}", $"{{\"{field}\":[{{\"objectId\":\"{Guid.NewGuid()}\"}}]}}");
            await SendAsync(HttpMethod.Put, $"v1/news-articles/{articleId}/{putRoute}", $"{{\"{field}\":[{{\"objectId\":\"{objectId}\"}}]}}");

            // The read goes through the api/v1.0 prefix, which the test expects to reach the same
            // endpoints as v1.
            JsonElement relation = Assert.Single((await SendAsync(HttpMethod.Get, $"api/v1.0/news-articles/{articleId}/{getRoute}")).GetProperty(field).EnumerateArray());
            Assert.Equal(objectId, relation.GetProperty("objectId").GetGuid());
        }

        [Fact]
        public async Task MediaFilesKeepOnlyNodesThatFileManagementHas()
        {
            Guid articleId = Add<NewsMngDbContext>(new Article() { Id = Guid.NewGuid(), ApplicationId = _appId });
            Guid nodeId = Add<FileManagementDbContext>(new NodeModel() { Id = Guid.NewGuid(), ApplicationId = _appId, Name = "a.jpg" });
            // Of the three ids sent below, only nodeId is a node of _appId. The other
            // application's node and the unknown id must be dropped.
            Guid otherNodeId = Add<FileManagementDbContext>(new NodeModel() { Id = Guid.NewGuid(), ApplicationId = _otherAppId });

            JsonElement put = await SendAsync(HttpMethod.Put, $"v1/news-articles/{articleId}/media-files", $"{{\"mediaFileIds\":[\"{nodeId}\",\"{otherNodeId}\",\"{Guid.NewGuid()}\"]}}");
            Assert.Equal("a.jpg", Assert.Single(put.GetProperty("mediaFiles").EnumerateArray()).GetProperty("name").GetString());

            using (IServiceScope scope = _factory.Services.CreateScope())
            {
                // Deleting the nodes in file management alone empties the GET result, so media
                // files are looked up through the nodes on each read.
                await scope.ServiceProvider.GetRequiredService<FileManagementDbContext>().Nodes.ExecuteDeleteAsync();
            }
            Assert.Empty((await SendAsync(HttpMethod.Get, $"v1/news-articles/{articleId}/media-files")).GetProperty("mediaFiles").EnumerateArray());
        }

        [Fact]
        public async Task NewsEventsKeepOnlyTheApplicationsEventsWithStoredFields()
        {
            Guid articleId = Add<NewsMngDbContext>(new Article() { Id = Guid.NewGuid(), ApplicationId = _appId });
            Guid eventId = Add<NewsMngDbContext>(new NewsEvent() { Id = Guid.NewGuid(), ApplicationId = _appId, Code = "E1", Name = "Vote", SeoUri = "vote" });
            Guid otherEventId = Add<NewsMngDbContext>(new NewsEvent() { Id = Guid.NewGuid(), ApplicationId = _otherAppId });

            // The request's objectCode X must be ignored: the expected E1|Vote|vote comes from the
            // stored event row. The other application's event and the unknown id must be dropped.
            await SendAsync(HttpMethod.Put, $"v1/news-articles/{articleId}/news-events", $"{{\"relatedEvents\":[{{\"objectId\":\"{eventId}\",\"relatedObj2\":{{\"objectCode\":\"X\"}}}},{{\"objectId\":\"{otherEventId}\"}},{{\"objectId\":\"{Guid.NewGuid()}\"}}]}}");

            JsonElement relation = Assert.Single((await SendAsync(HttpMethod.Get, $"v1/news-articles/{articleId}/news-events")).GetProperty("relatedEvents").EnumerateArray());
            Assert.Equal("Article-Event", relation.GetProperty("relationType").GetString());
            Assert.Equal("E1|Vote|vote", string.Join("|", relation.GetProperty("relatedObj2").GetProperty("objectCode").GetString(),
                relation.GetProperty("relatedObj2").GetProperty("objectName").GetString(), relation.GetProperty("relatedObj2").GetProperty("objectContent").GetString()));
        }

        [Fact]
        public async Task DeleteRelationRemovesThatTypeOnEveryArticle()
        {
            Guid firstId = Add<NewsMngDbContext>(new Article() { Id = Guid.NewGuid(), ApplicationId = _appId });
            Guid secondId = Add<NewsMngDbContext>(new Article() { Id = Guid.NewGuid(), ApplicationId = _appId });
            // One object id is used for both articles' categories and for the first article's
            // link.
            string relations = $"[{{\"objectId\":\"{Guid.NewGuid()}\"}}]";
            await SendAsync(HttpMethod.Put, $"v1/news-articles/{firstId}/categories", "{\"relatedCategories\":" + relations + "}");
            await SendAsync(HttpMethod.Put, $"v1/news-articles/{secondId}/categories", "{\"relatedCategories\":" + relations + "}");
            await SendAsync(HttpMethod.Put, $"v1/news-articles/{firstId}/links", "{\"relatedLinks\":" + relations + "}");

            // The body becomes {objectId, relationType: Article-Category}: the brackets are
            // stripped and the type is added before the closing brace.
            JsonElement count = await SendAsync(HttpMethod.Delete, "v1/news-articles/relation", relations.Trim('[', ']').Replace("}", ",\"relationType\":\"Article-Category\"}"));

            // The count of 2 is one category per article. The link to the same object stays
            // because its type differs.
            Assert.Equal(2, count.GetInt32());
            Assert.Empty((await SendAsync(HttpMethod.Get, $"v1/news-articles/{firstId}/categories")).GetProperty("relatedCategories").EnumerateArray());
            Assert.Single((await SendAsync(HttpMethod.Get, $"v1/news-articles/{firstId}/links")).GetProperty("relatedLinks").EnumerateArray());
        }

        [Fact]
        public async Task ArticleIsScopedToTheApplicationAndTheCaller()
        {
            Guid otherArticleId = Add<NewsMngDbContext>(new Article() { Id = Guid.NewGuid(), ApplicationId = _otherAppId });

            // An unknown id and another application's article must both give 400 with
            // ArticleNotFound.
            foreach (Guid id in new[] { Guid.NewGuid(), otherArticleId })
            {
                HttpResponseMessage notFound = await _client.GetAsync($"v1/news-articles/{id}/links");
                Assert.Equal(HttpStatusCode.BadRequest, notFound.StatusCode);
                Assert.Equal("ArticleNotFound", (await notFound.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString());
            }
            // With applicationId in the query, the same caller reaches the other application's
            // article.
            Assert.Equal(otherArticleId, (await SendAsync(HttpMethod.Get, $"v1/news-articles/{otherArticleId}/links?applicationId={_otherAppId}")).GetProperty("id").GetGuid());
            // A fresh client sends no identity headers, so the request must get 401.
            HttpResponseMessage anonymous = await _factory.CreateClient().GetAsync($"v1/news-articles/{otherArticleId}/links?applicationId={_otherAppId}");
            Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
        }

        /// <summary>
        /// Saves the entity with its own scope and context, so it is stored before the next
        /// request. Its Id is read through the change tracker because the type is known only as
        /// object.
        /// </summary>
        private Guid Add<TContext>(object entity) where TContext : DbContext
        {
            using (IServiceScope scope = _factory.Services.CreateScope())
            {
                TContext context = scope.ServiceProvider.GetRequiredService<TContext>();
                context.Add(entity);
                context.SaveChanges();
                return (Guid)context.Entry(entity).Property("Id").CurrentValue;
            }
        }

        /// <summary>
        /// Any status other than 200 fails the test here. The result is the data member of the
        /// answer body.
        /// </summary>
        private async Task<JsonElement> SendAsync(HttpMethod method, string url, string body = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, url);
            if (body != null)
            {
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            }
            HttpResponseMessage response = await _client.SendAsync(request);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("data");
        }
    }
}
