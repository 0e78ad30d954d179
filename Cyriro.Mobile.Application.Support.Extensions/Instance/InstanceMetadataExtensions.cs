/*
 * Builds a new InstanceMetadata by reflection, copying each runtime property value from the source
 * onto it.
 */
using System.Reflection;
using Cyriro.Mobile.Models.Instance;
using JetBrains.Annotations;

namespace Cyriro.Mobile.Application.Support.Extensions.Instance
{
    public static class InstanceMetadataExtensions
    {
        [NotNull]
        public static InstanceMetadata CopyMetadata(this InstanceMetadata instanceMetadata)
        {
            var properties = typeof(InstanceMetadata).GetRuntimeProperties();
            var metadata = new InstanceMetadata();
            foreach (var propertyInfo in properties)
            {
                // Reference-typed values are shared between the source and the copy, not cloned.
                propertyInfo.SetValue(metadata, propertyInfo.GetValue(instanceMetadata));
            }
            return metadata;
        }
    }
}
