using System;
using System.Collections.Generic;
using GALREVAN.Framework.Business;
using GALREVAN.FileManagementService.Models;

namespace GALREVAN.NewsMng.Business.Models
{
    /// <summary>
    /// A relation of an article to an object (category, media file, article, video link, link or event)
    /// </summary>
    public class ArticleObjectRelation
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public Guid ArticleId { get; set; }
        public Guid ObjectId { get; set; }
        public string RelationType { get; set; }
        public RelatedObj RelatedObj2 { get; set; }
    }

    /// <summary>
    /// Replaces the kinds of relations whose IsModify flag is raised
    /// </summary>
    public class ArticlePatchRequestModel
    {
        public Guid Id { get; set; }
        public IEnumerable<ArticleObjectRelation> RelatedCategories { get; set; }
        public bool IsModifyRelatedCategories { get; set; }
        public IEnumerable<ArticleObjectRelation> RelatedMediaFiles { get; set; }
        public bool IsModifyRelatedMediaFiles { get; set; }
        public IEnumerable<ArticleObjectRelation> RelatedArticles { get; set; }
        public bool IsModifyRelatedArticles { get; set; }
        public IEnumerable<ArticleObjectRelation> RelatedVideoLinks { get; set; }
        public bool IsModifyRelatedVideoLinks { get; set; }
        public IEnumerable<ArticleObjectRelation> RelatedLinks { get; set; }
        public bool IsModifyRelatedLink { get; set; }
        public IEnumerable<ArticleObjectRelation> RelatedEvents { get; set; }
        public bool IsModifyRelatedEvents { get; set; }
        public bool IsHotFixed { get; set; }
    }

    /// <summary>
    /// Names the relations to delete
    /// </summary>
    public class ArticleObjectRelationDeleteModel
    {
        public Guid ObjectId { get; set; }
        public string RelationType { get; set; }
    }

    /// <summary>
    /// The related categories that replace an article's
    /// </summary>
    public class ArticleCategoriesRequestModel
    {
        public List<ArticleObjectRelation> RelatedCategories { get; set; }
        public bool IsHotFixed { get; set; }
    }

    /// <summary>
    /// An article's related categories
    /// </summary>
    public class ArticleCategoriesResponseModel
    {
        public Guid Id { get; set; }
        public List<ArticleObjectRelation> RelatedCategories { get; set; }
    }

    /// <summary>
    /// The media file ids that replace an article's media files
    /// </summary>
    public class ArticleMediaFilesUpdateModel
    {
        public List<Guid> MediaFileIds { get; set; }
        public bool IsHotFixed { get; set; }
    }

    /// <summary>
    /// The nodes of an article's media files
    /// </summary>
    public class ArticleMediaFilesResponseModel
    {
        public Guid Id { get; set; }
        public List<NodeModel> MediaFiles { get; set; }
    }

    /// <summary>
    /// The related articles that replace an article's
    /// </summary>
    public class ArticleRelatedArticlesRequestModel
    {
        public List<ArticleObjectRelation> RelatedArticles { get; set; }
        public bool IsHotFixed { get; set; }
    }

    /// <summary>
    /// An article's related articles
    /// </summary>
    public class ArticleRelatedArticlesResponseModel
    {
        public Guid Id { get; set; }
        public List<ArticleObjectRelation> RelatedArticles { get; set; }
    }

    /// <summary>
    /// The video links that replace an article's
    /// </summary>
    public class ArticleVideoLinksRequestModel
    {
        public List<ArticleObjectRelation> RelatedVideoLinks { get; set; }
        public bool IsHotFixed { get; set; }
    }

    /// <summary>
    /// An article's video links
    /// </summary>
    public class ArticleVideoLinksResponseModel
    {
        public Guid Id { get; set; }
        public List<ArticleObjectRelation> RelatedVideoLinks { get; set; }
    }

    /// <summary>
    /// The links that replace an article's
    /// </summary>
    public class ArticleLinksRequestModel
    {
        public List<ArticleObjectRelation> RelatedLinks { get; set; }
        public bool IsHotFixed { get; set; }
    }

    /// <summary>
    /// An article's links
    /// </summary>
    public class ArticleLinksResponseModel
    {
        public Guid Id { get; set; }
        public List<ArticleObjectRelation> RelatedLinks { get; set; }
    }

    /// <summary>
    /// The news events that replace an article's; only their ObjectId is read
    /// </summary>
    public class ArticleNewsEventRequestModel
    {
        public List<ArticleObjectRelation> RelatedEvents { get; set; }
        public bool IsHotFixed { get; set; }
    }

    /// <summary>
    /// An article's news events
    /// </summary>
    public class ArticleNewsEventResponseModel
    {
        public Guid Id { get; set; }
        public List<ArticleObjectRelation> RelatedEvents { get; set; }
    }
}
