using System;

namespace VelraVel.Common.Runtime.Attributes
{
	/// <summary>
	/// Mark a singleton to load from a specific resource folder.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ResourceSingletonAttribute : Attribute
	{
		public ResourceSingletonAttribute(string savePath = "", bool saveInScriptFolder = false)
		{
			SavePath = savePath;

			// A non-empty save path always turns SaveInScriptFolder off, whatever was passed.
			if (!string.IsNullOrEmpty(SavePath))
			{
				SaveInScriptFolder = false;
			}
			else
			{
				SaveInScriptFolder = saveInScriptFolder;
			}
		}
			
		public bool SaveInScriptFolder { get; private set; }

		public string SavePath { get; private set; }
	}
}
