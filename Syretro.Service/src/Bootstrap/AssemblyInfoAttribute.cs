/*
 * Marker attribute usable only on assemblies, built from a single string.
 */
using System;

namespace Bootstrap
{
    [AttributeUsage(AttributeTargets.Assembly)]
    class AssemblyInfoAttribute: Attribute
    {
        public AssemblyInfoAttribute(string str)
        {

        }
    }
}
