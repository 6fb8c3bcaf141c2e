using System;

namespace VelraVel.Common.Runtime.Attributes
{
	/// <summary>
	/// Disallow multiple component of the specified type
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DisallowMultipleComponentOfTypeAttribute : Attribute
	{
		/// <summary>
		/// The type is stored as given. Null is not rejected.
		/// </summary>
		public DisallowMultipleComponentOfTypeAttribute(Type forbiddenType)
		{
			ForbiddenType = forbiddenType;
		}
			
		public Type ForbiddenType { get; private set; }
	}
}
