// Stand-in for the host's Nop.Core: the base entity, the type conversion helper and the settings marker.
using System.ComponentModel;
using System.Globalization;

namespace Nop.Core
{
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    public static class CommonHelper
    {
        /// <summary>Converts a value to T through T's type converter, in the invariant culture.</summary>
        public static T To<T>(object value)
        {
            return value == null ? default : (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(null, CultureInfo.InvariantCulture, value);
        }
    }
}

namespace Nop.Core.Configuration
{
    /// <summary>Marks a class of global settings.</summary>
    public interface ISettings
    {
    }
}
