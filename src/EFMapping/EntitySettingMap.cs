/*
 * Maps the EntitySetting entity to the table named by the shared constant, keyed on Id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;
using ObneRia.Nop.EntitySettings.Domain;

namespace ObneRia.Nop.EntitySettings.EFMapping
{
    public class EntitySettingMap : NopEntityTypeConfiguration<EntitySetting>
    {
        public override void Configure(EntityTypeBuilder<EntitySetting> builder)
        {
            builder.ToTable(Constants.ENTITY_SETTING_TABLE_NAME);
            builder.HasKey(x => x.Id);

            // Called last, after the table and key are set on the builder.
            PostConfigure(builder);
        }
	}
}
