using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Entities;

namespace QuaviNia.TaldeTia.ScheduledTask.BackGroundTask
{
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

        /* Copies the input's fields of the same names onto the entity, adds it if new, saves it and returns its id. */
        public async Task<Guid> SaveAsync<TEntity>(TEntity entity, object input) where TEntity : class
        {
            var entry = Entry(entity).State == EntityState.Detached ? Add(entity) : Entry(entity);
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
