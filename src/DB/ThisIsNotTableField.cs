/*
 * Marker attribute for properties only; it carries no data.
 */
using System;

namespace Alnovo.DB
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ThisIsNotTableField : Attribute
    {
        public ThisIsNotTableField() { }
    }
}
