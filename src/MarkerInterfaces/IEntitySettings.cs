namespace ObneRia.Nop.EntitySettings.MarkerInterfaces
{
    /// <summary>
    /// Marks a settings class whose properties are stored per entity.
    /// </summary>
    public interface IEntitySettings
    {
    }
}
