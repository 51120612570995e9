// Stand-in for the Neon engine's Neon.Core.Attributes.EntityGUIDRefAttribute: marks a string field
// that holds the GUID of an entity template (the editor offers a picker for it).
using System;

namespace Neon.Core.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class EntityGUIDRefAttribute : Attribute
    {
    }
}
