using UsefulBase;
using UsefulBase.FileBase;
using UsefulBase.FileBase.CSV;

namespace Game
{
	/// <summary>
	/// Handlers receive both the numeric index and the name of the clicked entry.
	/// </summary>
	public delegate void ExchangeButtonClickNum(int numb, string name);
}
