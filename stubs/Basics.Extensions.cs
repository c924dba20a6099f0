// Stand-in for the host program (Siemens.Automation.Basics.Extensions), not the real host: a small working replacement.
using System;
using System.Collections.Generic;

namespace Siemens.Automation.Basics.Extensions
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }

    public static class ServiceProviderExtensions
    {
        public static T GetService<T>(this IServiceProvider serviceProvider)
        {
            return serviceProvider?.GetService(typeof(T)) is T service ? service : default(T);
        }
    }

    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}
