using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Business;
using GALREVAN.NewsMng.Business.Models;
using GALREVAN.NewsMng.Entities;
using GALREVAN.NewsMng.Entities.Enums;

namespace GALREVAN.Portal.Common
{
    /// <summary>
    /// Reads an article's relations of each kind and builds media file relations
    /// </summary>
    public static class ArticleModelHelpers
    {
        /// <summary>
        /// The article's related categories
        /// </summary>
        public static List<ArticleObjectRelation> GetRelatedCategories(this Article article)
        {
            return article.GetRelations(ArticleRelationType.Category);
        }

        /// <summary>
        /// The article's related articles
        /// </summary>
        public static List<ArticleObjectRelation> GetRelatedArticles(this Article article)
        {
            return article.GetRelations(ArticleRelationType.Article);
        }

        /// <summary>
        /// The article's video links
        /// </summary>
        public static List<ArticleObjectRelation> GetVideoLinks(this Article article)
        {
            return article.GetRelations(ArticleRelationType.VideoLink);
        }

        /// <summary>
        /// The article's links
        /// </summary>
        public static List<ArticleObjectRelation> GetRelatedLinks(this Article article)
        {
            return article.GetRelations(ArticleRelationType.Link);
        }

        /// <summary>
        /// The article's news events
        /// </summary>
        public static List<ArticleObjectRelation> GetRelatedEvents(this Article article)
        {
            return article.GetRelations(ArticleRelationType.Event);
        }

        /// <summary>
        /// The nodes that the article's media file relations point at; those file management no longer has drop out
        /// </summary>
        public static async Task<List<NodeModel>> GetRelatedMediaFiles(this Article article, INodeService nodeService)
        {
            return await nodeService.ListByIds(article.ApplicationId, article.GetRelations(ArticleRelationType.MediaFile).Select(x => x.ObjectId));
        }

        /// <summary>
        /// A media file relation for each node that file management has for the application
        /// </summary>
        public static async Task<List<ArticleObjectRelation>> BuildMediaFilesRelations(Guid applicationId, Guid articleId, IEnumerable<Guid> mediaFileIds, INodeService nodeService)
        {
            List<NodeModel> nodes = await nodeService.ListByIds(applicationId, mediaFileIds);
            return nodes.Select(x => new ArticleObjectRelation()
            {
                ApplicationId = applicationId,
                ArticleId = articleId,
                ObjectId = x.Id,
                RelationType = ArticleRelationType.MediaFile,
                RelatedObj2 = new RelatedObj() { ObjectId = x.Id.ToString(), ObjectName = x.Name, ObjectContent = x.Path }
            }).ToList();
        }

        private static List<ArticleObjectRelation> GetRelations(this Article article, string relationType)
        {
            return article.Relations.Where(x => x.RelationType == relationType).ToList();
        }
    }
}
