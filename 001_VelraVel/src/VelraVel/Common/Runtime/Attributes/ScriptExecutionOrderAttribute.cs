/*
 * Tags a class with an integer execution order for code that reads the attribute.
 */
using System;

namespace VelraVel.Common.Runtime.Attributes
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ScriptExecutionOrderAttribute : Attribute
	{
		public ScriptExecutionOrderAttribute(int order)
		{
			Order = order;
		}
			
		public int Order { get; private set; }
	}
}
