#pragma warning disable CS1591

namespace System.Runtime.CompilerServices
{
    using System;

    /// <summary>
    /// Specifies that a type should be treated as non-nullable in a specified flow context, or as
    /// unconstrained-nullable in any context.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field |
        AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property |
        AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute /* 可空引用类型。 */
    {
        /// <summary>
        /// Creates a <see cref="NullableAttribute"/> that indicates non-nullability for reference types, or both
        /// nullability and non-nullability for value types in a generic type parameter or array element.
        /// </summary>
        /// <param name="flag">The single state</param>
        public NullableAttribute(byte flag) => NullableFlags = new byte[1] { flag };

        /// <summary>
        /// Creates a <see cref="NullableAttribute"/> that indicates nullability or non-nullability for each
        /// constituent type in depth-first order.
        /// </summary>
        /// <param name="flags">
        /// A byte array containing <see cref="NullableAttribute"/> flags recorded for a type.
        /// </param>
        public NullableAttribute(byte[] flags) => NullableFlags = flags;

    } /* End of class */

    /// <summary>
    /// Specifies the default nullable context, i.e. either
    /// the nullable warning or nullable annotation warning bit
    /// of <see cref="NullableAttribute"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Delegate | AttributeTargets.Class |
        AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Method,
        AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// Creates a  <see cref="NullableContextAttribute"/> that represents either
        /// the nullable warning or nullable annotation warning bit
        /// of <see cref="NullableAttribute"/>.
        /// </summary>
        /// <param name="flag">The context free warning flag.</param>
        public NullableContextAttribute(byte flag) => Flag = flag;
    } /* End of class */
} /* End of namespace */
