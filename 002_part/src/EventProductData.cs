/*
 * A product whose purchase only raises the base events and consumes nothing.
 */
using System;

[Serializable]
public class EventProductData : BaseProductData
{
	protected override void Consume()
	{
		// No-op
	}
}
