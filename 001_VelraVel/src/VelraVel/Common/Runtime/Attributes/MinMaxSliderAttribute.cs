/*
 * Holds min, max and step values, with a default step of 0.01, as PropertyAttribute data that a
 * drawer can read.
 */
using UnityEngine;

namespace VelraVel.Common.Runtime.Attributes
{
	public class MinMaxSliderAttribute : PropertyAttribute
	{
		public MinMaxSliderAttribute(float min, float max, float step = 0.01f)
		{
			Min = min;
			Max = max;
			Step = step;
		}
		
		public float Min { get; private set; }
		
		public float Max { get; private set; }
		
		public float Step { get; private set; }
	}
}
