/*
 * A product whose consumption completes a configured framework action; FullSerializer skips that
 * action.
 */
using System;
using FullSerializer;
using UnityEngine;

[Serializable]
public class ProductData : BaseProductData
{
	[fsIgnore]
	public virtual BaseFrameworkAction Action
	{
		get { return _action; }
	}

	[SerializeField]
	private BaseFrameworkAction _action;

	protected override void Consume()
	{
		_action.CompleteAction();
	}
}
