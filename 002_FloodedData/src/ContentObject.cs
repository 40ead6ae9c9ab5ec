/*
 * Abstract base that gives each content type an asset name held only at runtime.
 */
using System;
using System.Xml.Serialization;
using System.Reflection;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace FloodedData
{
	#region --------------------------------------------- Content Object ----------

	[Obfuscation( Feature = "properties renaming" )]
	[Obfuscation( Feature = "renaming", ApplyToMembers = true )]
	[Serializable]
	public abstract class ContentObject
	{
		private string assetName;

		/// <summary>
		/// Both ignore attributes keep the name out of XML and pipeline data, so readers must set
		/// it.
		/// </summary>
		[ContentSerializerIgnore]
		[XmlIgnore]
		public string AssetName { get { return assetName; } set { assetName = value; } }
	}


	#endregion

}
