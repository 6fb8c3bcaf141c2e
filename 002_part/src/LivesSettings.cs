/*
 * Settings asset for lives. InitialAmount is the count LivesManager uses when nothing is saved,
 * and Symbol is placed before the count in LivesText.
 */
using VelraVel.Common.Runtime.Attributes;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

[ResourceSingletonAttribute("Assets/Resources/Settings", false)]
public class LivesSettings : ResourceSingleton<LivesSettings>
{
	#region Serialized fields

	[SerializeField] private int _initialAmount;
	[SerializeField] private string _symbol;

	#endregion

	#region Public fields

	public int InitialAmount
	{
		get => _initialAmount;
		set => _initialAmount = value;
	}

	public string Symbol
	{
		get => _symbol;
		set => _symbol = value;
	}

	#endregion
}
