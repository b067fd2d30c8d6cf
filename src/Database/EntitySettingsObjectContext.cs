/*
 * Database context for the entity settings table, built on the shared base object context with
 * options supplied by the caller. Model building applies one mapping, EntitySettingMap, and the
 * drop list names only that table.
 */
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using ObneRia.Nop.EntitySettings.EFMapping;
using ObneRia.Nop.EntitySettings.Domain;

namespace ObneRia.Nop.EntitySettings.Database
{
    public class EntitySettingsObjectContext : Framework.Data.Base7SpikesObjectContext
    {
        public EntitySettingsObjectContext(DbContextOptions<EntitySettingsObjectContext> options)
            : base(options)
        {
        }

        public override void AddEntityFrameworkMappings(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new EntitySettingMap());
        }

        /// <summary>
        /// A new list is built on each call, holding one table name.
        /// </summary>
        protected override List<string> GetTablesToDrop()
        {
            return new List<string>
            {
                Constants.ENTITY_SETTING_TABLE_NAME
            };
        }
    }
}
