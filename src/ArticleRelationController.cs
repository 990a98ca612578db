/*
 * Exposes HTTP endpoints that read and replace the relation collections attached to one news
 * article: categories (also reachable as publish-info), media files, related articles, video
 * links, links and news events, plus one endpoint that deletes relations described by a body
 * model. Every action runs its work inside ExecuteFunction, which hands the lambda the requesting
 * user and an optional application id; the lambda uses that id or falls back to the user's own.
 * Reads load the article through the article service and project one relation list from it.
 * Updates first confirm the article exists, then send a patch that sets one collection and its
 * matching modify flag, and answer with that collection read back from the patched article.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.NewsMng.Business;
using GALREVAN.NewsMng.Business.Models;
using GALREVAN.Portal.Common;
using System.Linq;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Models;
using System;
using GALREVAN.NewsMng.Entities.Enums;
using GALREVAN.Framework.Entities;
using Microsoft.Extensions.Configuration;
using GALREVAN.Framework.ApiUtils.Authorizations;

namespace GALREVAN.NewsMng.Apis.Controllers.Article
{
    ///<summary>
    /// APIs for ArticleRelationController
    ///</summary>
    [ApiVersion("1.0")]
    [Route("v{api-version:apiVersion}/news-articles")]
    [Route("api/v{api-version:apiVersion}/news-articles")]
    [ApiController]
    public class ArticleRelationController : ApiControllerBase
    {
        /// <summary>
        /// Used by every action except DeleteArticleRelation, both to load the article and to apply
        /// patches.
        /// </summary>
        private readonly IArticleService _articleService;
        /// <summary>
        /// Used only by the media-file actions, to build media relations from ids and to resolve
        /// them back into response items.
        /// </summary>
        private readonly INodeService _nodeService;
        /// <summary>
        /// Used only by UpdateArticleNewsEvent, to load the events whose ids the client sent.
        /// </summary>
        private readonly INewsEventService _newsEventService;
        /// <summary>
        /// Used only by DeleteArticleRelation; despite its type, that action passes it relations of
        /// any kind described by the delete model.
        /// </summary>
        private readonly IArticleCategoryRelationService _articleCategoryRelationService;

        /// <summary>
        /// The request helper and logger go to the base class; the four services are kept for the
        /// actions below.
        /// </summary>
        public ArticleRelationController(IArticleService articleService, IArticleCategoryRelationService articleCategoryRelationService,
            INodeService nodeService, INewsEventService newsEventService, IHttpRequestHelper httpRequestHelper
            , ILogger<ArticleRelationController> logger)
            : base(httpRequestHelper, logger)
        {
            _articleCategoryRelationService = articleCategoryRelationService;
            _articleService = articleService;
            _nodeService = nodeService;
            _newsEventService = newsEventService;
        }

        /// <summary>
        /// Find for Update related categories
        /// </summary>
        /// <param name="id">News Id</param>
        /// <returns>IAcitonResult</returns>
        [HttpGet("{id}/categories")]
        [HttpGet("{id}/publish-info")]
        [ProducesResponseType(typeof(ResponseObject<ArticleCategoriesResponseModel>), (int)HttpStatusCode.OK)]
        public async Task<IActionResult> GetArticleCategories(Guid id)
        {
            // The lambda's return value becomes the action's result; ExecuteFunction supplies the
            // actor and an optional application id.
            var result = await ExecuteFunction<ArticleCategoriesResponseModel>(async (RequestUser actor, Guid? applicationId) =>
            {
                // An explicit application id wins; otherwise the article is looked up within the
                // caller's own application, so the same article id can resolve differently per
                // application.
                var appId = applicationId ?? actor.ApplicationId;
                var article = await _articleService.FindAsync(appId, id);
                // A missing article is reported by throwing rather than by returning null, so the
                // caller gets an error instead of an empty payload.
                if (article == null)
                {
                    throw new ArgumentException("ArticleNotFound");
                }
                // Only the article id and its category relations are returned, whichever of the
                // two routes was used.
                return new ArticleCategoriesResponseModel()
                {
                    Id = article.Id,
                    RelatedCategories = article.GetRelatedCategories()
                };
            });
            return result;
        }

        /// <summary>
        /// Update related categories
        /// </summary>
        /// <param name="id">News Id</param>
        /// <returns>IAcitonResult</returns>
        [HttpPut("{id}/categories")]
        [HttpPut("{id}/publish-info")]
        [ProducesResponseType(typeof(ResponseObject<ArticleCategoriesResponseModel>), (int)HttpStatusCode.OK)]
        public async Task<IActionResult> UpdateArticleCategories(Guid id, [FromBody] ArticleCategoriesRequestModel model)
        {
            // Same route pair as the GET above, so publish-info and categories both replace the
            // category relations.
            var result = await ExecuteFunction<ArticleCategoriesResponseModel>(async (RequestUser actor, Guid? applicationId) =>
            {
                var appId = applicationId ?? actor.ApplicationId;
                // This lookup only proves the article exists in the resolved application; its
                // value is not used after the check.
                var oldItem = await _articleService.FindAsync(appId, id);
                if (oldItem == null)
                {
                    throw new ArgumentException("ArticleNotFound");
                }

                // Only RelatedCategories is set together with IsModifyRelatedCategories; the flag
                // marks which collection the patch touches, so the other relation collections in
                // the model are left unset. IsHotFixed is passed through from the request.
                var articleToEdit = await _articleService.PatchUpdateAsync(appId, new ArticlePatchRequestModel()
                {
                    Id = id,
                    RelatedCategories = model.RelatedCategories,
                    IsModifyRelatedCategories = true,
                    IsHotFixed = model.IsHotFixed
                }, actor);
                // A null patch result is returned as the payload as is, not turned into a
                // not-found error like the lookup above.
                if (articleToEdit == null) return null;
                // The response is built from the patched article, not from oldItem, so it reflects
                // the categories as stored after the update.
                return new ArticleCategoriesResponseModel
                {
                    Id = articleToEdit.Id,
                    RelatedCategories = articleToEdit.GetRelatedCategories(),
                };
            });
            return result;
        }

        /// <summary>
        /// Get media files from news based on news id
        /// </summary>
        /// <param name="id">News id</param>
        /// <returns>IAcitonResult</returns>
        [HttpGet("{id}/media-files")]
        [ProducesResponseType(typeof(ResponseObject<ArticleMediaFilesResponseModel>), (int)HttpStatusCode.OK)]
        public async Task<IActionResult> GetArticleMediaFiles(Guid id)
        {
            // Here the lambda's parameter is named appId and the resolved id applicationId, the
            // reverse of the category actions; the resolution rule is the same.
            var result = await ExecuteFunction<ArticleMediaFilesResponseModel>(async (RequestUser actor, Guid? appId) =>
            {
                var applicationId = appId ?? actor.ApplicationId;
                var article = await _articleService.FindAsync(applicationId, id);
                if (article == null)
                {
                    throw new ArgumentException("ArticleNotFound");
                }
                // Unlike the other relation getters this one is asynchronous and needs the node
                // service to turn the stored media relations into response items.
                var filteredMediaFiles = await article.GetRelatedMediaFiles(_nodeService);
                return new ArticleMediaFilesResponseModel()
                {
                    Id = article.Id,
                    MediaFiles = filteredMediaFiles
                };
            });
            return result;
        }

        /// <summary>
        /// Update media files in news
        /// </summary>
        /// <param name="id">News id</param>
        /// <param name="model">Model for media files</param>
        /// <returns>IAcitonResult</returns>
        [HttpPut("{id}/media-files")]
        [ProducesResponseType(typeof(ResponseObject<ArticleMediaFilesResponseModel>), (int)HttpStatusCode.OK)]
        public async Task<IActionResult> UpdateArticleMediaFiles(Guid id, [FromBody] ArticleMediaFilesUpdateModel model)
        {
            // The client sends only media file ids; the relation objects are derived on the
            // server.
            var result = await ExecuteFunction<ArticleMediaFilesResponseModel>(async (RequestUser actor, Guid? appId) =>
            {
                var applicationId = appId ?? actor.ApplicationId;
                var article = await _articleService.FindAsync(applicationId, id);
                if (article == null)
                {
                    throw new ArgumentException("ArticleNotFound");
                }
                // The ids are turned into relation objects for this article in the resolved
                // application, using the node service; this runs only after the existence check,
                // so no lookups happen for a missing article.
                var mediaFileRelations = await ArticleModelHelpers.BuildMediaFilesRelations(applicationId, id, model.MediaFileIds, _nodeService);
                // Sets RelatedMediaFiles with IsModifyRelatedMediaFiles so the patch replaces just
                // the media relations.
                var item = await _articleService.PatchUpdateAsync(applicationId, new ArticlePatchRequestModel()
                {
                    Id = id,
                    RelatedMediaFiles = mediaFileRelations,
                    IsModifyRelatedMediaFiles = true,
                    IsHotFixed = model.IsHotFixed
                }, actor);

                // Null from the patch is passed through, so no media lookup is attempted.
                if (item == null) return null;
                // The media list is resolved again from the patched article through the node
                // service, the same way GetArticleMediaFiles does, so both endpoints return the
                // same shape.
                var filteredMediaFiles = await item.GetRelatedMediaFiles(_nodeService);
                return new ArticleMediaFilesResponseModel()
                {
                    Id = item.Id,
                    MediaFiles = filteredMediaFiles
                };
            });
            return result;
        }

        #region Article related articles
        /// <summary>
        /// Get related articles of a news
        /// </summary>
        /// <param name="id">News id</param>
        /// <returns>IAcitonResult</returns>
        [HttpGet("{id}/related-articles")]
        [ProducesResponseType(typeof(ResponseObject<ArticleRelatedArticlesResponseModel>), (int)HttpStatusCode.OK)]
        public async Task<IActionResult> GetRelatedArticles(Guid id)
        {
            // Reads the stored related-article relations; no other service is involved.
            var result = await ExecuteFunction<ArticleRelatedArticlesResponseModel>(async (RequestUser actor, Guid? applicationId) =>
            {
                var appId = applicationId ?? actor.ApplicationId;
                var article = await _articleService.FindAsync(appId, id);
                if (article == null)
                {
                    throw new ArgumentException("ArticleNotFound");
                }
                // GetRelatedArticles is synchronous, so the response is built directly from the
                // loaded article.
                return new ArticleRelatedArticlesResponseModel()
                {
                    Id = article.Id,
                    RelatedArticles = article.GetRelatedArticles(),
                };
            });
            return result;
        }

        /// <summary>
        /// Update related articles
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="model">Model up to ArticleRelatedArticlesRequestModel</param>
        /// <returns></returns>
        [HttpPut("{id}/related-articles")]
        [ProducesResponseType(typeof(ResponseObject<ArticleRelatedArticlesResponseModel>), (int)HttpStatusCode.OK)]
        public async Task<IActionResult> UpdateRelatedArticles(Guid id, [FromBody] ArticleRelatedArticlesRequestModel model)
        {
            // The generic argument is not written out here; it is inferred from the response model
            // the lambda returns.
            var result = await ExecuteFunction(async (RequestUser actor, Guid? applicationId) =>
            {
                var appId = applicationId ?? actor.ApplicationId;
                var oldItem = await _articleService.FindAsync(appId, id);
                if (oldItem == null)
                {
                    throw new ArgumentException("ArticleNotFound");
                }

                // The request's RelatedArticles are passed as is, with IsModifyRelatedArticles
                // marking them as the collection to replace; unlike news events, they are not
                // reloaded from another service first.
                var articleToEdit = await _articleService
                    .PatchUpdateAsync(appId, new ArticlePatchRequestModel()
                    {
                        Id = id,
                        RelatedArticles = model.RelatedArticles,
                        IsModifyRelatedArticles = true,
                        IsHotFixed = model.IsHotFixed
                    }, actor);

                // Null from the patch becomes the payload rather than an error.
                if (articleToEdit == null) return null;
                return new ArticleRelatedArticlesResponseModel
                {
                    Id = articleToEdit.Id,
                    RelatedArticles = articleToEdit.GetRelatedArticles()
                };
            });
            return result;
        }
        #endregion

        /// <summary>
        /// Get video links of a news
        /// </summary>
        /// <param name="id">News id</param>
        /// <returns>IAcitonResult</returns>
        [HttpGet("{id}/video-links")]
        [ProducesResponseType(typeof(ResponseObject<ArticleVideoLinksResponseModel>), (int)HttpStatusCode.OK)]
        public async Task<IActionResult> GetVideoLinks(Guid id)
        {
            // Same lookup and not-found rule as the other getters, projecting the article's video
            // links.
            var result = await ExecuteFunction<ArticleVideoLinksResponseModel>(async (RequestUser actor, Guid? applicationId) =>
            {
                var appId = applicationId ?? actor.ApplicationId;
                var article = await _articleService.FindAsync(appId, id);
                if (article == null)
                {
                    throw new ArgumentException("ArticleNotFound");
                }
                // The video links come only from the stored article; nothing is fetched from
                // elsewhere.
                return new ArticleVideoLinksResponseModel()
                {
                    Id = article.Id,
                    RelatedVideoLinks = article.GetVideoLinks(),
                };
            });
            return result;
        }

        /// <summary>
        /// Update video links in news
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="model">Model up to ArticleVideoLinksRequestModel</param>
        /// <returns></returns>
        [HttpPut("{id}/video-links")]
        [ProducesResponseType(typeof(ResponseObject<ArticleVideoLinksResponseModel>), (int)HttpStatusCode.OK)]
        public async Task<IActionResult> UpdateVideoLinks(Guid id, [FromBody] ArticleVideoLinksRequestModel model)
        {
            // As with related articles, the result type is inferred from the lambda.
            var result = await ExecuteFunction(async (RequestUser actor, Guid? applicationId) =>
            {
                var appId = applicationId ?? actor.ApplicationId;
                var oldItem = await _articleService.FindAsync(appId, id);
                if (oldItem == null)
                {
                    throw new ArgumentException("ArticleNotFound");
                }

                // RelatedVideoLinks is passed through from the request with
                // IsModifyRelatedVideoLinks set, so only video links are replaced.
                var articleToEdit = await _articleService
                    .PatchUpdateAsync(appId, new ArticlePatchRequestModel()
                    {
                        Id = id,
                        RelatedVideoLinks = model.RelatedVideoLinks,
                        IsModifyRelatedVideoLinks = true,
                        IsHotFixed = model.IsHotFixed
                    }, actor);

                // The response echoes the video links of the patched article, not those in the
                // request.
                if (articleToEdit == null) return null;
                return new ArticleVideoLinksResponseModel
                {
                    Id = articleToEdit.Id,
                    RelatedVideoLinks = articleToEdit.GetVideoLinks()
                };
            });
            return result;
        }

        /// <summary>
        /// Get article links of a news
        /// </summary>
        /// <param name="id">News id</param>
        /// <returns>IAcitonResult</returns>
        [HttpGet("{id}/links")]
        [ProducesResponseType(typeof(ResponseObject<ArticleLinksResponseModel>), (int)HttpStatusCode.OK)]
        public async Task<IActionResult> GetArticleLinks(Guid id)
        {
            // Returns the article's stored link relations after the usual application-id
            // resolution and not-found check.
            var result = await ExecuteFunction<ArticleLinksResponseModel>(async (RequestUser actor, Guid? applicationId) =>
            {
                var appId = applicationId ?? actor.ApplicationId;
                var article = await _articleService.FindAsync(appId, id);
                if (article == null)
                {
                    throw new ArgumentException("ArticleNotFound");
                }
                // GetRelatedLinks is read from the loaded article without further calls.
                return new ArticleLinksResponseModel()
                {
                    Id = article.Id,
                    RelatedLinks = article.GetRelatedLinks(),
                };
            });
            return result;
        }

        /// <summary>
        /// Update article links in news
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="model">Model up to ArticleLinksRequestModel</param>
        /// <returns></returns>
        [HttpPut("{id}/links")]
        [ProducesResponseType(typeof(ResponseObject<ArticleLinksResponseModel>), (int)HttpStatusCode.OK)]
        public async Task<IActionResult> UpdateArticleLinks(Guid id, [FromBody] ArticleLinksRequestModel model)
        {
            // Follows the same find, patch, read-back order as the other update actions.
            var result = await ExecuteFunction(async (RequestUser actor, Guid? applicationId) =>
            {
                var appId = applicationId ?? actor.ApplicationId;
                var oldItem = await _articleService.FindAsync(appId, id);
                if (oldItem == null)
                {
                    throw new ArgumentException("ArticleNotFound");
                }

                // The request's links are sent with the IsModifyRelatedLink flag, which marks
                // links as the collection this patch replaces.
                var articleToEdit = await _articleService
                    .PatchUpdateAsync(appId, new ArticlePatchRequestModel()
                    {
                        Id = id,
                        RelatedLinks = model.RelatedLinks,
                        IsModifyRelatedLink = true,
                        IsHotFixed = model.IsHotFixed
                    }, actor);

                // A null patch result is passed through unchanged.
                if (articleToEdit == null) return null;
                return new ArticleLinksResponseModel
                {
                    Id = articleToEdit.Id,
                    RelatedLinks = articleToEdit.GetRelatedLinks()
                };
            });
            return result;
        }

        /// <summary>
        /// Find for Update event id
        /// </summary>
        /// <param name="id">News Id</param>
        /// <returns>IAcitonResult</returns>
        [HttpGet("{id}/news-events")]
        [ProducesResponseType(typeof(ResponseObject<ArticleNewsEventResponseModel>), (int)HttpStatusCode.OK)]
        public async Task<IActionResult> GetArticleNewsEvent(Guid id)
        {
            // Returns the event relations stored on the article, not a fresh read from the event
            // service.
            var result = await ExecuteFunction<ArticleNewsEventResponseModel>(async (RequestUser actor, Guid? applicationId) =>
            {
                var appId = applicationId ?? actor.ApplicationId;
                var article = await _articleService.FindAsync(appId, id);
                if (article == null)
                {
                    throw new ArgumentException("ArticleNotFound");
                }
                // GetRelatedEvents gives the stored event relations, including the details copied
                // in when they were last updated.
                return new ArticleNewsEventResponseModel()
                {
                    Id = article.Id,
                    RelatedEvents = article.GetRelatedEvents()
                };
            });
            return result;
        }

        /// <summary>
        /// Update related news events
        /// </summary>
        /// <param name="id">News Id</param>
        /// <returns>IAcitonResult</returns>
        [HttpPut("{id}/news-events")]
        [ProducesResponseType(typeof(ResponseObject<ArticleNewsEventResponseModel>), (int)HttpStatusCode.OK)]
        public async Task<IActionResult> UpdateArticleNewsEvent(Guid id, [FromBody] ArticleNewsEventRequestModel model)
        {
            // Unlike the other updates, the client's relations are not stored as sent; only their
            // ObjectIds are used to reload the events.
            var result = await ExecuteFunction<ArticleNewsEventResponseModel>(async (RequestUser actor, Guid? applicationId) =>
            {
                var appId = applicationId ?? actor.ApplicationId;
                var oldItem = await _articleService.FindAsync(appId, id);
                if (oldItem == null)
                {
                    throw new ArgumentException("ArticleNotFound");
                }

                // Only the ObjectId of each requested relation is used; if RelatedEvents is null,
                // the null-conditional passes null instead of throwing here.
                var events = await _newsEventService.ListByIds(appId, model.RelatedEvents?.Select(x => x.ObjectId));

                // Each loaded event becomes an Event-type relation whose RelatedObj2 copies the
                // event's id as text, code, name and SeoUri, so stored relations carry the event
                // service's current values instead of whatever the client sent. For example, two
                // requested ids with ListByIds returning two events give two relations built from
                // those events.
                var articleToEdit = await _articleService.PatchUpdateAsync(appId, new ArticlePatchRequestModel()
                {
                    Id = id,
                    RelatedEvents = events.Select(e => new ArticleObjectRelation
                    {
                        ObjectId = e.Id,
                        RelationType = ArticleRelationType.Event,
                        RelatedObj2 = new RelatedObj()
                        {
                            ObjectId = e.Id.ToString(),
                            ObjectCode = e.Code,
                            ObjectName = e.Name,
                            ObjectContent = e.SeoUri
                        }
                    }),
                    IsModifyRelatedEvents = true,
                    IsHotFixed = model.IsHotFixed
                }, actor);

                // Null from the patch is passed through as the payload.
                if (articleToEdit == null) return null;
                return new ArticleNewsEventResponseModel
                {
                    Id = articleToEdit.Id,
                    RelatedEvents = articleToEdit.GetRelatedEvents(),
                };
            });
            return result;
        }

        /// <summary>
        /// Delete article object relations
        /// </summary>
        /// <param name="queryModel">Delete model</param>
        /// <returns></returns>
        [HttpDelete("relation")]
        [ProducesResponseType(typeof(ResponseObject<ArticleNewsEventResponseModel>), (int)HttpStatusCode.OK)]
        public async Task<IActionResult> DeleteArticleRelation([FromBody] ArticleObjectRelationDeleteModel queryModel)
        {
            // No article id is in this route, and no existence check runs; the body model alone
            // describes what to delete.
            var result = await ExecuteFunction(async (RequestUser actor, Guid? applicationId) =>
            {
                var appId = applicationId ?? actor.ApplicationId;
                // The delete result is returned as the payload unchanged.
                var res = await _articleCategoryRelationService.DeleteAsync(appId, queryModel);
                return res;
            });
            return result;
        }

    }
}
