// Stand-in for the CALRIBEX.LANVARO platform (written from the back end's calls, not the maker's code): saving entities.
using CALRIBEX.LANVARO.Model.Attribute;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Reflection;

namespace CALRIBEX.LANVARO.Model
{
    /// <summary>
    /// Entity helper
    /// </summary>
    public static class EntityHelper
    {
        /// <summary>
        /// Save
        /// Stores the entity, new or changed; with validate, refuses it while a [Required] member is empty
        /// </summary>
        public static void Save(Entity entity, bool validate = true)
        {
            if (validate)
            {
                var empty = (from i in entity.GetType().GetProperties()
                             where i.IsDefined(typeof(RequiredAttribute)) && string.IsNullOrEmpty(i.GetValue(entity)?.ToString())
                             select i.Name).ToList();

                if (empty.Count > 0)
                {
                    throw new System.ComponentModel.DataAnnotations.ValidationException(string.Format("{0} needs {1}", entity.GetType().Name, string.Join(", ", empty)));
                }
            }

            var context = EntityStore.Context;

            if (context.Entry(entity).State == EntityState.Detached)
            {
                context.Add(entity);
            }

            context.SaveChanges();
        }
    }
}
