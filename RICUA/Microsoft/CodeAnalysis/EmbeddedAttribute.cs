#pragma warning disable CS1591 // публично видимый тип или член ... не содержит комментария XML

namespace Microsoft.CodeAnalysis
{
    using System;

	///<summary>Indicates the attributed type is to be embedded in a compilation and not
	///available in the physical file system as a loose file</summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        /// <summary>
        /// Takes no arguments and the class holds no state, so the attribute is only a marker.
        /// </summary>
        public EmbeddedAttribute() { } /* End of constructor. */
    } /* End of class. */
} /* End of namespace. */
