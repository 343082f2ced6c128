using System;
using System.Collections.Generic;
using System.Globalization;

namespace BelviLix.Plugins.Models
{
    /// <summary>
    /// Named values of a unit connection or a device, kept as invariant-culture text.
    /// </summary>
    public class PropertyBag : Dictionary<string, string>
    {
        /// <summary>
        /// Gets a value.
        /// </summary>
        /// <typeparam name="T">Value type.</typeparam>
        /// <param name="name">Property name.</param>
        /// <returns>The value.</returns>
        /// <exception cref="KeyNotFoundException">The property is not set.</exception>
        public T GetPropertyValue<T>(string name)
        {
            return (T)Convert.ChangeType(this[name], typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets a value.
        /// </summary>
        /// <typeparam name="T">Value type.</typeparam>
        /// <param name="name">Property name.</param>
        /// <param name="value">The value.</param>
        public void SetPropertyValue<T>(string name, T value)
        {
            this[name] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
