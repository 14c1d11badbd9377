/*
 * XAML markup extension that finds a ThemeColor in application resources by Key and returns a
 * binding to its Value, so the target property follows any later change to the color.
 */
using System;
using System.Collections.Generic;
using Gallelio.InspectR.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.Extensions.Xaml
{
    [ContentProperty(nameof(Key))]
    public class ThemeColorExtension : IMarkupExtension<BindingBase>
    {
        public string Key { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(Key))
            {
                throw new InvalidOperationException(
                    $"{nameof(Key)} property is required for {nameof(ThemeColorExtension)}"
                );
            }

            // With no running Application, no binding is produced and no error is raised.
            if (Application.Current == null)
                return null;

            // Only application-level resources are searched; a key whose value is null counts as
            // missing.
            if (!Application.Current.Resources.TryGetValue(Key, out var resourceValue) || resourceValue == null)
                throw new KeyNotFoundException($"The resource key \"{Key}\" was not found in the application resources");

            if (!(resourceValue is ThemeColor color))
            {
                throw new InvalidCastException(
                    $"Resource \"{Key}\" of type \"{resourceValue.GetType().FullName}\" cannot be cast to \"{typeof(ThemeColor).FullName}\""
                );
            }

            return new Binding(
                "Value",
                source: color
            );
        }

        /// <summary>
        /// The untyped interface forwards to the typed method, so both paths apply the same checks.
        /// </summary>
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
