// Small working replacement of the file management service, which can't be had here: its nodes
// (files) kept in a SQLite file of their own, with only the members this back end calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using GALREVAN.FileManagementService.Models;

namespace GALREVAN.FileManagementService.Models
{
    /// <summary>
    /// A file of an application
    /// </summary>
    public class NodeModel
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
    }
}

namespace GALREVAN.FileManagementService.Business
{
    /// <summary>
    /// The store of file management
    /// </summary>
    public class FileManagementDbContext : DbContext
    {
        public FileManagementDbContext(DbContextOptions<FileManagementDbContext> options) : base(options)
        {
        }

        public DbSet<NodeModel> Nodes { get; set; }
    }

    /// <summary>
    /// Reads the nodes of file management
    /// </summary>
    public interface INodeService
    {
        /// <summary>
        /// The application's nodes with those ids
        /// </summary>
        Task<List<NodeModel>> ListByIds(Guid applicationId, IEnumerable<Guid> ids);
    }

    /// <summary>
    /// Reads the nodes from FileManagementDbContext
    /// </summary>
    public class NodeService : INodeService
    {
        private readonly FileManagementDbContext _context;

        public NodeService(FileManagementDbContext context)
        {
            _context = context;
        }

        /// <inheritdoc/>
        public async Task<List<NodeModel>> ListByIds(Guid applicationId, IEnumerable<Guid> ids)
        {
            List<Guid> idList = ids?.ToList() ?? new List<Guid>();
            return await _context.Nodes.Where(x => x.ApplicationId == applicationId && idList.Contains(x.Id)).ToListAsync();
        }
    }
}
