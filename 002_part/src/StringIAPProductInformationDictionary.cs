/*
 * A concrete, serializable ordered dictionary from string to IAPProductInformation, plus the
 * editable-entry type its attribute links to it.
 */
using System;
using Rotorz.Extras.Collections;

public sealed class StringIAPProductInformationDictionaryEditable : EditableEntry<StringIAPProductInformationDictionary>
{
	// No-op
}

[Serializable]
[EditableEntry(typeof (StringIAPProductInformationDictionaryEditable))]
public sealed class StringIAPProductInformationDictionary : OrderedDictionary<string, IAPProductInformation>
{
	// No-op
}
