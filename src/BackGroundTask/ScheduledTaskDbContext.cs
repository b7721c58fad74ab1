using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Entities;
using QuaviNia.TaldeTia.ScheduledTask.BackGroundTask.Admin.Dtos;

namespace QuaviNia.TaldeTia.ScheduledTask.BackGroundTask
{
    /* An entity has exactly its DTOs' fields, so a read hands it on as its DTO. */
    public class Jobs : JobsPageResponseDto
    {
    }

    public class TaskGroups : TaskGroupsPageResponseDto
    {
    }

    public class Tasks : TasksPageResponseDto
    {
    }

    public class TaskLogs : TaskLogsPageResponseDto
    {
    }

    public class ScheduledTaskDbContext : DbContext
    {
        public DbSet<Jobs> Jobs { get; set; }
        public DbSet<TaskGroups> TaskGroups { get; set; }
        public DbSet<Tasks> Tasks { get; set; }
        public DbSet<TaskLogs> TaskLogs { get; set; }

        public ScheduledTaskDbContext(DbContextOptions<ScheduledTaskDbContext> options) : base(options)
        {
        }

        public async Task<TEntity> GetAsync<TEntity>(Guid id) where TEntity : class
        {
            return await FindAsync<TEntity>(id).ConfigureAwait(false) ?? throw new EntityNotFoundException(typeof(TEntity), id);
        }

        /* Adds an entity, or with an id updates that one, from the input's fields of the same names. */
        public async Task<Guid> SaveAsync<TEntity>(Guid? id, object input) where TEntity : class, new()
        {
            var entry = id == null ? Add(new TEntity()) : Entry(await GetAsync<TEntity>(id.Value).ConfigureAwait(false));
            entry.CurrentValues.SetValues(input);
            await SaveChangesAsync().ConfigureAwait(false);
            return (Guid)entry.Property("Id").CurrentValue;
        }

        public async Task DeleteAsync<TEntity>(Guid id) where TEntity : class
        {
            Remove(await GetAsync<TEntity>(id).ConfigureAwait(false));
            await SaveChangesAsync().ConfigureAwait(false);
        }

        public async Task<PagedResultDto<TDto>> GetPageAsync<TEntity, TDto>(IQueryable<TEntity> query, PagedResultRequestDto input) where TEntity : TDto
        {
            var items = await query.Skip(input.SkipCount).Take(input.MaxResultCount).ToListAsync().ConfigureAwait(false);
            return new PagedResultDto<TDto>(await query.LongCountAsync().ConfigureAwait(false), items.Cast<TDto>().ToList());
        }
    }
}
