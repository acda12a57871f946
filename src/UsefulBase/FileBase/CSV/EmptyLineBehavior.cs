/*
 * Four options for handling an empty CSV line. NoColumns is the zero default.
 */
namespace UsefulBase.FileBase.CSV
{
	public enum EmptyLineBehavior
	{
		NoColumns,
		EmptyColumn,
		Ignore,
		EndOfFile
	}
}
