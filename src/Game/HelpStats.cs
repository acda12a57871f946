using System;
using System.Xml.Serialization;

namespace Game
{
	/// <summary>
	/// Help statistics for the player
	/// </summary>
	[Serializable, XmlRoot("HelpStatistics")]
	public class HelpStats
	{
		#region Variables

		/// <summary>
		/// Identifier.
		/// </summary>
		[XmlAttribute("ID")]
		public string id = string.Empty;

		/// <summary>
		/// Need to show the help again?
		/// </summary>
		[XmlAttribute("NeedShow")]
		public bool show = true;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Game.HelpStats"/> class.
		/// </summary>
		public HelpStats() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="Game.HelpStats"/> class.
		/// </summary>
		/// <param name="id">Identifier.</param>
		public HelpStats(string id)
		{
			// A new help entry starts with NeedShow true, so the help is shown once before being
			// turned off.
			this.id = id;
			this.show = true;
		}

		#endregion
	}
}
