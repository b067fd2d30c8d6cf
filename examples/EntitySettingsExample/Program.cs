// Does the host's part: starts the host with the plug-in, sets one setting through its service as
// another plug-in would, prints what it reads back, and uninstalls the plug-in.
// Usage: dotnet run --project examples/EntitySettingsExample -- Product 5 "MySettings.PageSize" 12
using Nop.Core.Infrastructure;
using ObneRia.Nop.EntitySettings;
using ObneRia.Nop.EntitySettings.Services.EntitySettings;
using ObneRia.Nop.Framework.Domain.Enums;

var entityType = Enum.Parse<EntityType>(args[0]);
var entityId = int.Parse(args[1]);
var connectionString = "Data Source=" + Path.Combine(Path.GetTempPath(), "entitysettings-example.db");

var plugin = await EngineContext.StartAsync<EntitySettingsPlugin>(connectionString, new DependancyRegistrar());
var entitySettingService = EngineContext.Current.Resolve<IEntitySettingService>();

await entitySettingService.SetSettingAsync(args[2], args[3], entityType, entityId);
var value = await entitySettingService.GetEntitySettingByKeyAsync<string>(args[2], entityType, entityId);
Console.WriteLine($"{entityType} {entityId} {args[2]} = {value}");

await plugin.UninstallAsync();
