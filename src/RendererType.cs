using System;
using System.Collections.Generic;

namespace VFBPlus2
{
	/// <summary>
	/// A renderer registered by the host, with the names of the properties it can report.
	/// </summary>
	public class RendererType
	{
		public string Name { get; private set; }
		public List<string> Properties { get; private set; }
		public string[] PropertyNames { get; private set; }

		// properties is a comma-separated list of property names; spaces around a name are dropped.
		public RendererType(string name, string properties)
		{
			Name = name;
			PropertyNames = properties.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < PropertyNames.Length; i++)
				PropertyNames[i] = PropertyNames[i].Trim();
			Properties = new List<string>(PropertyNames);
		}
	}
}
