/*
 * Holds one achievement as the XML attributes ID and arg0; the parameterless constructor, which
 * XmlSerializer needs, starts both empty so missing attributes never deserialize as null.
 */
using System.Xml.Serialization;
using System;
using UnityEngine;

namespace Game
{
	[Serializable, XmlRoot("Achievement")]
	public class AchievementInfo
	{
		[XmlAttribute("ID")]
		public string achID;
		[XmlAttribute("arg0")]
		public string arg0;
		
		public AchievementInfo()
		{
			achID = string.Empty;
			arg0 = string.Empty;
		}

		public AchievementInfo(string achID)
		{
			this.achID = achID;
			arg0 = string.Empty;
		}

		public AchievementInfo(string achID, string arg0)
		{
			this.achID = achID;
			this.arg0 = arg0;
		}
	}
}
