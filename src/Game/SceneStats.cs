using System;
using System.Xml.Serialization;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// Information about the scene.
	/// </summary>
	[Serializable, XmlRoot("SceneStatistics")]
	public class SceneStats
	{
		#region Variables
		// start count.
		[XmlAttribute("StartCount")]
		public int nStart;
		// finish count.
		[XmlAttribute("FinishCount")]
		public int nFinish;
		// best scoring result.
		[XmlAttribute("BestScore")]
		public int bestScore;
		// id.
		[XmlAttribute("ID")]
		public int id = -1;
		// name of the scene.
		[XmlAttribute("Name")]
		public string name = string.Empty;
		/// <summary>
		/// Stored values start at 0; nothing shown here updates them.
		/// </summary>
		[XmlAttribute("MinTime")]
		public float minTime;
		[XmlAttribute("MaxTime")]
		public float maxTime;

		#endregion

		#region Constructors

		/// <summary>
		/// Parameterless constructor is required by XmlSerializer; id -1 with an empty name marks
		/// an entry not tied to a scene.
		/// </summary>
		public SceneStats()
		{
			id = -1;
			name = string.Empty;
			nStart = 0;
			nFinish = 0;
			bestScore = 0;
			minTime = 0f;
			maxTime = 0f;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Game.SceneStats"/> class.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="name">Name.</param>
		public SceneStats(int id, string name)
		{
			this.id = id;
			this.name = name;
			this.nStart = 0;
			this.nFinish = 0;
			this.bestScore = 0;
			minTime = 0f;
			maxTime = 0f;
		}

		#endregion
	}
}
