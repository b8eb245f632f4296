/*
 * Declares an internal assembly attribute, allowed several times per assembly, whose constructor
 * ignores its string.
 */
namespace vc.cppcli.attributes.v
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string inlineNamespace)
        {
        }
    }
}
