/*
 * Field-only marker attribute with no data, for a property drawer to target.
 */
using System;
using UnityEngine;

namespace VelraVel.Common.Runtime.Attributes
{
	[AttributeUsage(AttributeTargets.Field)]
	public class TimeSpanAttribute : PropertyAttribute {}
}
