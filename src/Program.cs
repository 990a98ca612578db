/*
 * Builds and runs the web host: controllers with API versioning, two SQLite-backed EF Core
 * contexts (news and file management nodes) and the scoped services over them. It makes sure both
 * databases have their tables before serving requests.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.FileManagementService.Business;
using GALREVAN.Framework.ApiUtils.Authorizations;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.NewsMng.Business;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();
builder.Services.AddApiVersioning();
builder.Services.AddDbContext<NewsMngDbContext>(options => options.UseSqlite(builder.Configuration.GetConnectionString("NewsMng")));
builder.Services.AddDbContext<FileManagementDbContext>(options => options.UseSqlite(builder.Configuration.GetConnectionString("FileManagement")));
// With a scoped lifetime, the services resolved for one request share that request's context
// instance.
builder.Services.AddScoped<IArticleService, ArticleService>();
builder.Services.AddScoped<INewsEventService, NewsEventService>();
builder.Services.AddScoped<IArticleCategoryRelationService, ArticleCategoryRelationService>();
builder.Services.AddScoped<INodeService, NodeService>();
builder.Services.AddScoped<IHttpRequestHelper, HttpRequestHelper>();

WebApplication app = builder.Build();
using (IServiceScope scope = app.Services.CreateScope())
{
    // EnsureCreated builds the tables from the model when they are absent but applies no
    // migrations, so an existing file keeps its old schema.
    scope.ServiceProvider.GetRequiredService<NewsMngDbContext>().Database.EnsureCreated();
    scope.ServiceProvider.GetRequiredService<FileManagementDbContext>().Database.EnsureCreated();
}
app.MapControllers();
app.Run();
