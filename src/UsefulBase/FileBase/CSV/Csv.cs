using System.Collections.Generic;
using System.Text;

namespace UsefulBase.FileBase.CSV
{
	public static class Csv
	{
		/// <summary>
		/// Reads CSV text into rows of cells. A cell in double quotes may hold the delimiter, line
		/// breaks and doubled quotes (""); the quotes themselves are not kept. Rows end at \n, \r\n
		/// or \r, and a line break at the end of the text adds no row. A byte order mark is
		/// skipped. An empty line gives what emptyLineBehavior says: a row with no cells by default.
		/// </summary>
		public static List<List<string>> ReadValues(byte[] bytes, Encoding encoding, char delimiter,
			EmptyLineBehavior emptyLineBehavior = EmptyLineBehavior.NoColumns)
		{
			string text = encoding.GetString(bytes);
			List<List<string>> rows = new List<List<string>>();
			List<string> row = new List<string>();
			StringBuilder cell = new StringBuilder();
			bool quoted = false;
			bool cellStart = true;
			bool emptyLine = true;
			int i = (text.Length > 0 && text[0] == '\uFEFF') ? 1 : 0;
			for (; i < text.Length; i++)
			{
				char ch = text[i];
				if (quoted)
				{
					if (ch != '"')
						cell.Append(ch);
					else if (i + 1 < text.Length && text[i + 1] == '"')
						cell.Append(text[++i]);
					else
						quoted = false;
					continue;
				}
				if (ch == '\r' || ch == '\n')
				{
					if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
						i++;
					if (!emptyLine)
					{
						row.Add(cell.ToString());
						rows.Add(row);
					}
					else if (emptyLineBehavior == EmptyLineBehavior.NoColumns)
					{
						rows.Add(new List<string>());
					}
					else if (emptyLineBehavior == EmptyLineBehavior.EmptyColumn)
					{
						rows.Add(new List<string> { string.Empty });
					}
					else if (emptyLineBehavior == EmptyLineBehavior.EndOfFile)
					{
						return rows;
					}
					row = new List<string>();
					cell.Length = 0;
					cellStart = true;
					emptyLine = true;
					continue;
				}
				emptyLine = false;
				if (ch == delimiter)
				{
					row.Add(cell.ToString());
					cell.Length = 0;
					cellStart = true;
					continue;
				}
				if (ch == '"' && cellStart)
					quoted = true;
				else
					cell.Append(ch);
				cellStart = false;
			}
			if (!emptyLine)
			{
				row.Add(cell.ToString());
				rows.Add(row);
			}
			return rows;
		}
	}
}
