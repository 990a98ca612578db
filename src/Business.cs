/*
 * Stores and changes news articles, their object relations and news events through one EF Core
 * context. ArticleService loads an article with its relations. For each relation kind whose flag
 * is raised, it drops that kind's rows and adds the request's ones, then writes everything in one
 * SaveChangesAsync call. NewsEventService lists events by id, and ArticleCategoryRelationService
 * deletes the relations of one type to one object directly in the database. Every service works
 * only on rows of the application it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Entities;
using GALREVAN.NewsMng.Business.Models;
using GALREVAN.NewsMng.Entities;
using GALREVAN.NewsMng.Entities.Enums;

namespace GALREVAN.NewsMng.Business
{
    /// <summary>
    /// The news store: articles, their relations and news events
    /// </summary>
    public class NewsMngDbContext : DbContext
    {
        public NewsMngDbContext(DbContextOptions<NewsMngDbContext> options) : base(options)
        {
        }

        public DbSet<Article> Articles { get; set; }
        public DbSet<ArticleObjectRelation> ArticleObjectRelations { get; set; }
        public DbSet<NewsEvent> NewsEvents { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // RelatedObj has no key of its own, so it is mapped as owned: its values are kept with
            // the relation's row and load whenever the relation does.
            modelBuilder.Entity<ArticleObjectRelation>().OwnsOne(x => x.RelatedObj2);
        }
    }

    /// <summary>
    /// Reads and patches articles
    /// </summary>
    public interface IArticleService
    {
        /// <summary>
        /// The article with its relations, or null when the application has no such article
        /// </summary>
        Task<Article> FindAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Replaces each kind of relation whose IsModify flag is raised; null when not found
        /// </summary>
        Task<Article> PatchUpdateAsync(Guid applicationId, ArticlePatchRequestModel model, RequestUser actor);
    }

    /// <summary>
    /// IArticleService over NewsMngDbContext
    /// </summary>
    public class ArticleService : IArticleService
    {
        private readonly NewsMngDbContext _context;

        public ArticleService(NewsMngDbContext context)
        {
            _context = context;
        }

        /// <inheritdoc/>
        public async Task<Article> FindAsync(Guid applicationId, Guid id)
        {
            // Include loads the relations with the article; ReplaceRelations needs them to find
            // the rows it removes. Matching on applicationId too means another application's
            // article yields null, just as an unknown id does.
            return await _context.Articles.Include(x => x.Relations)
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
        }

        /// <inheritdoc/>
        public async Task<Article> PatchUpdateAsync(Guid applicationId, ArticlePatchRequestModel model, RequestUser actor)
        {
            // One tracked article carries all the changes below. A null result returns before
            // anything is written.
            Article article = await FindAsync(applicationId, model.Id);
            if (article == null) return null;
            // Each call touches only its own relation type, so the order of these calls does not
            // matter. An unflagged type keeps its rows even when the request carries a list for
            // it.
            ReplaceRelations(article, model.IsModifyRelatedCategories, ArticleRelationType.Category, model.RelatedCategories);
            ReplaceRelations(article, model.IsModifyRelatedMediaFiles, ArticleRelationType.MediaFile, model.RelatedMediaFiles);
            ReplaceRelations(article, model.IsModifyRelatedArticles, ArticleRelationType.Article, model.RelatedArticles);
            ReplaceRelations(article, model.IsModifyRelatedVideoLinks, ArticleRelationType.VideoLink, model.RelatedVideoLinks);
            ReplaceRelations(article, model.IsModifyRelatedLink, ArticleRelationType.Link, model.RelatedLinks);
            ReplaceRelations(article, model.IsModifyRelatedEvents, ArticleRelationType.Event, model.RelatedEvents);
            // The stamp and IsHotFixed are set on every found article, even when no flag is
            // raised, and the single save below writes them with the relation changes.
            article.LastModifiedBy = actor.UserId;
            article.LastModifiedDate = DateTime.UtcNow;
            article.IsHotFixed = model.IsHotFixed;
            await _context.SaveChangesAsync();
            return article;
        }

        /// <summary>
        /// Replaces one kind of relation wholesale. Example: with the Link flag raised, two
        /// incoming relations and three stored links, the save deletes three rows and adds two.
        /// </summary>
        private void ReplaceRelations(Article article, bool isModify, string relationType, IEnumerable<ArticleObjectRelation> relations)
        {
            if (!isModify) return;
            // Relations dropped from the loaded collection are deleted at the save as orphans of
            // this article.
            article.Relations.RemoveAll(x => x.RelationType == relationType);
            // With the flag raised and a null list, the type is cleared and nothing is added.
            foreach (ArticleObjectRelation relation in relations ?? Enumerable.Empty<ArticleObjectRelation>())
            {
                // A fresh Id and the overwritten owner and type fields make each relation a new
                // row of this article and type, whatever the request sent in those fields.
                relation.Id = Guid.NewGuid();
                relation.ApplicationId = article.ApplicationId;
                relation.ArticleId = article.Id;
                relation.RelationType = relationType;
                _context.ArticleObjectRelations.Add(relation);
            }
        }
    }

    /// <summary>
    /// Reads news events
    /// </summary>
    public interface INewsEventService
    {
        /// <summary>
        /// The application's events with those ids; none for null ids
        /// </summary>
        Task<List<NewsEvent>> ListByIds(Guid applicationId, IEnumerable<Guid> ids);
    }

    /// <summary>
    /// INewsEventService over NewsMngDbContext
    /// </summary>
    public class NewsEventService : INewsEventService
    {
        private readonly NewsMngDbContext _context;

        public NewsEventService(NewsMngDbContext context)
        {
            _context = context;
        }

        /// <inheritdoc/>
        public async Task<List<NewsEvent>> ListByIds(Guid applicationId, IEnumerable<Guid> ids)
        {
            // Null ids become an empty list, so the query matches no events instead of failing.
            List<Guid> idList = ids?.ToList() ?? new List<Guid>();
            return await _context.NewsEvents.Where(x => x.ApplicationId == applicationId && idList.Contains(x.Id)).ToListAsync();
        }
    }

    /// <summary>
    /// Deletes article object relations
    /// </summary>
    public interface IArticleCategoryRelationService
    {
        /// <summary>
        /// Deletes the application's relations of that type to that object; returns how many
        /// </summary>
        Task<int> DeleteAsync(Guid applicationId, ArticleObjectRelationDeleteModel model);
    }

    /// <summary>
    /// IArticleCategoryRelationService over NewsMngDbContext
    /// </summary>
    public class ArticleCategoryRelationService : IArticleCategoryRelationService
    {
        private readonly NewsMngDbContext _context;

        public ArticleCategoryRelationService(NewsMngDbContext context)
        {
            _context = context;
        }

        /// <inheritdoc/>
        public async Task<int> DeleteAsync(Guid applicationId, ArticleObjectRelationDeleteModel model)
        {
            // ExecuteDeleteAsync runs the DELETE in the database without loading or tracking rows
            // and returns how many it removed. It matches across every article of the application.
            return await _context.ArticleObjectRelations
                .Where(x => x.ApplicationId == applicationId && x.ObjectId == model.ObjectId && x.RelationType == model.RelationType)
                .ExecuteDeleteAsync();
        }
    }
}
