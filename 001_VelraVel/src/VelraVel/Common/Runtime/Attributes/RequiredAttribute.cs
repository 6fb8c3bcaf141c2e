using System;
using UnityEngine;

namespace VelraVel.Common.Runtime.Attributes
{
	/// <summary>
	/// Make the field displays red if it has null reference
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class RequiredAttribute : PropertyAttribute
	{
		private const string DefaultMessage = "This field is required.";

		/// <summary>
		/// Starts with the default text. Usage can replace it through the named Message property.
		/// </summary>
		public RequiredAttribute()
		{
			Message = DefaultMessage;
		}

		/// <summary>
		/// Error description
		/// </summary>
		public string Message { get; set; }
	}
}
