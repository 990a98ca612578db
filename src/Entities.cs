using System;
using System.Collections.Generic;
using GALREVAN.NewsMng.Business.Models;

namespace GALREVAN.NewsMng.Entities
{
    /// <summary>
    /// A news article with its relations of every type
    /// </summary>
    public class Article
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public List<ArticleObjectRelation> Relations { get; set; } = new List<ArticleObjectRelation>();
        public Guid? LastModifiedBy { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public bool IsHotFixed { get; set; }
    }

    /// <summary>
    /// A news event that articles may relate to
    /// </summary>
    public class NewsEvent
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string SeoUri { get; set; }
    }
}

namespace GALREVAN.NewsMng.Entities.Enums
{
    /// <summary>
    /// The RelationType of each kind of article relation
    /// </summary>
    public static class ArticleRelationType
    {
        public const string Category = "Article-Category";
        public const string MediaFile = "Article-MediaFile";
        public const string Article = "Article-Article";
        public const string VideoLink = "Article-VideoLink";
        public const string Link = "Article-Link";
        public const string Event = "Article-Event";
    }
}
