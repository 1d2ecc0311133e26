/*
 * Maps the domain entities to database tables through Entity Framework and exposes one set per
 * entity for the repositories to query and change. Each repository creates its own instance, so
 * tracked entities and pending changes are not shared between repositories. The model
 * configuration below runs when the model is first built, and validation on save is tuned per
 * entity type.
 */
using System.Data.Entity;
using SimpleTaskManager.Domain.Entities;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity.Infrastructure;
using SimpleTaskManager.Domain.Abstract;


namespace SimpleTaskManager.Domain.Concrete
{
    public class EFDbContext : DbContext
    {
        public DbSet<User> Users { get; set; }
        public DbSet<Task> Tasks { get; set; }
        public DbSet<Project> Projects { get; set; }
        public DbSet<Skill> Skills { get; set; }
        public DbSet<User_Skill> User_Skills { get; set; }

        public DbSet<WorkingHoursEntry> WorkingHoursEntries { get; set; }

        public DbSet<ReportHeader> ReportHeaders { get; set; }
        public DbSet<ReportDetail> ReportDetails { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {

            //paziti na imena tabela u bazi
            modelBuilder.Entity<Task>()
                .HasMany(t => t.Group)
                .WithMany(u => u.Tasks)
                .Map(m =>
                    {
                        m.MapLeftKey("TaskId");
                        m.MapRightKey("UserId");
                        m.ToTable("TaskUserGroup");
                    });

            // Self-referencing many-to-many: a TaskRequirements row means the RequirerId task
            // needs the RequiredId task, so AddRequirement(5, 2) stores (5, 2).
            modelBuilder.Entity<Task>()
                .HasMany(t => t.Requirements)
                .WithMany(u => u.RequiredBy)
                .Map(m =>
                {
                    m.MapLeftKey("RequirerId");
                    m.MapRightKey("RequiredId");
                    m.ToTable("TaskRequirements");
                });


            modelBuilder.Entity<ReportHeader>()
               .HasOptional(h => h.Details)
               .WithRequired(d => d.Header);
        }


        /// <summary>
        /// ReportDetail entries skip validation on SaveChanges; other entries keep the default
        /// rule, which validates added and modified ones.
        /// </summary>
        protected override bool ShouldValidateEntity(DbEntityEntry entityEntry)
        {
            if (entityEntry.Entity is ReportDetail)
                return false;

            return base.ShouldValidateEntity(entityEntry);
        }
    }
}
