using System;

namespace Gallelio.InspectR.Annotations
{
    /// <summary>
    /// Describes for code analysers how a method's output depends on its input, for example
    /// "null => true" or "=> halt".
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContractAnnotationAttribute : Attribute
    {
        public ContractAnnotationAttribute(string contract)
        {
            Contract = contract;
        }

        public string Contract { get; }
    }
}
