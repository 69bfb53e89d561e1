// Stand-in for the CALRIBEX.LANVARO platform (written from the back end's calls, not the maker's code):
// the entity store, one EF Core context on SQLite for the process, its model built from the [PersistedEntity] classes.
using CALRIBEX.LANVARO.Model.Attribute;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CALRIBEX.LANVARO.Model
{
    /// <summary>
    /// Entity store
    /// Queries the persisted entities
    /// </summary>
    public static class EntityStore
    {
        private static string file;

        private static StoreContext context;

        /// <summary>
        /// Open
        /// Uses the given SQLite file from now on; it is created on first use
        /// </summary>
        public static void Open(string file)
        {
            EntityStore.context?.Dispose();
            EntityStore.context = null;
            EntityStore.file = file;
        }

        internal static StoreContext Context
        {
            get
            {
                if (EntityStore.context == null)
                {
                    EntityStore.context = new StoreContext(EntityStore.file ?? throw new InvalidOperationException("The entity store is not open"));
                    EntityStore.context.Database.EnsureCreated();
                }

                return EntityStore.context;
            }
        }

        public static IQueryable<T> Query<T>() where T : Entity
        {
            return EntityStore.Context.Set<T>();
        }
    }

    internal class StoreContext : DbContext
    {
        private readonly string file;

        public StoreContext(string file)
        {
            this.file = file;
        }

        protected override void OnConfiguring(DbContextOptionsBuilder options)
        {
            options.UseSqlite("Data Source=" + this.file);
        }

        /// <summary>
        /// Model
        /// Table per [PersistedEntity], [PersistedState] properties mapped: entity sets as many-to-many, other classes as owned columns
        /// </summary>
        protected override void OnModelCreating(ModelBuilder builder)
        {
            var platform = typeof(Entity).Assembly.GetName().Name;
            var entities = from assembly in AppDomain.CurrentDomain.GetAssemblies()
                           where assembly.GetReferencedAssemblies().Any(i => i.Name == platform)
                           from type in assembly.GetTypes()
                           let persisted = type.GetCustomAttribute<PersistedEntityAttribute>()
                           where persisted != null
                           select (type, table: persisted.Name ?? type.Name);

            foreach (var (type, table) in entities)
            {
                var entity = builder.Entity(type).ToTable(table);

                foreach (var property in type.GetProperties().Where(i => i.Name != nameof(Entity.ID)))
                {
                    var propertyType = property.PropertyType;

                    if (!property.IsDefined(typeof(PersistedStateAttribute)))
                    {
                        entity.Ignore(property.Name);
                    }
                    else if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(ISet<>))
                    {
                        entity.HasMany(propertyType.GetGenericArguments()[0], property.Name).WithMany().UsingEntity(table + "_" + property.Name);
                        entity.Navigation(property.Name).AutoInclude();
                    }
                    else if (propertyType.IsClass && propertyType != typeof(string))
                    {
                        entity.OwnsOne(propertyType, property.Name, owned =>
                        {
                            foreach (var ignored in propertyType.GetProperties().Where(i => !i.IsDefined(typeof(PersistedStateAttribute))))
                            {
                                owned.Ignore(ignored.Name);
                            }
                        });
                    }
                }
            }
        }
    }
}
