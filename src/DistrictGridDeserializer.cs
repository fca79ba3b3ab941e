using System;
using UnityEngine;

public static class DistrictGridDeserializer
{

#region Serializing from a file

	/*
		Grid is declared in a CSV file as a series of lines of text containing
		a single character, separated by commas. The first line defines the top 
		of the grid. Lines beginning with ';' are ignored. An example:

		X,X,R,X,X,
		X,X,R,X,X,
		B,B,R,B,B,
		X,X,X,X,X
	*/
	public static DistrictGrid DeserializeFromCsvFile(TextAsset a_CsvFile)
	{
		DistrictGrid grid = null; 

		// Parse the CSV file to find width and height
		var lines = ParseCsvFile(a_CsvFile);
		int gridHeight = lines.Length;
		
		if (gridHeight == 0){
			Debug.LogError("GridSerializer.DeserializeFromCsvFile: Grid height cannot be 0");
			return null;	
		}
		
		// Width is taken from the first non-comment line; every other line must match it.
		int gridWidth = lines[0].Symbols.Length;
		
		if (gridWidth == 0){
			Debug.LogError("GridSerializer.DeserializeFromCsvFile: Grid width cannot be 0");
			return null;
		}

		// Check width is the same for all lines
		bool noError = 
			Array.TrueForAll(lines, (ParsedCsvLine line) => line.Symbols.Length == gridWidth);
		
		if(!noError) {
			Debug.LogError("GridSerializer.DeserializeFromCsvFile: Grid width is not the same on each row");
			return null;
		}
		
		
		// Map parsed symbols to grid
		grid = new DistrictGrid(gridWidth, gridHeight);
		
		// Lines run top to bottom and become the second index, so Tiles[column, row] has row 0 at
		// the top of the file.
		for (int iLine = 0; iLine < lines.Length; iLine++){
		var symbols = lines[iLine].Symbols;
			
			for (int iTile = 0; iTile < symbols.Length; iTile++) {
				
				try {
					DistrictGrid.ETileType tileType =
						(DistrictGrid.ETileType) Enum.Parse(typeof(DistrictGrid.ETileType), symbols[iTile], true);
					
					grid.Tiles[iTile, iLine] = tileType;
				}
				catch (Exception e)
				{
					Debug.LogError("GridSerializer.DeserializeFromCsvFile: " + e.Message);
					// A single bad symbol discards the whole grid and returns null, never a
					// partial one.
					return null;
				}
			}
		}		
		
		return grid;
	}


	private const char CommentToken = ';';

	// Helper struct to hold our parsed CSV data
	private struct ParsedCsvLine {
		public string[] Symbols;
	}

	// Loads the CSV file from resources and parses it
	private static ParsedCsvLine[] ParseCsvFile(string a_CsvFile) {
		// Loads by path from a Resources folder; this overload isn't called anywhere in this
		// class.
		var textAsset = Resources.Load(a_CsvFile) as TextAsset;
		return ParseCsvFile(textAsset);
	}


	private static ParsedCsvLine[] ParseCsvFile(TextAsset a_CsvFile){
		// Ignoring comments, count number of lines in our asset. This will
		// be the final CSV line count

		string serializedGrid = a_CsvFile.text;

		// Trim removes trailing whitespace, but not whitespace inside a line
		serializedGrid = serializedGrid.Replace(" ", string.Empty);
		// All spaces and tabs are removed, including those inside symbols. A '\r' from CRLF line
		// endings is kept and ends up in the last symbol of each line.
		serializedGrid = serializedGrid.Replace("\t", string.Empty);

		string[] lines = serializedGrid.Split('\n');
		
		// Find length of result array by counting lines that are not empty once comments are stripped
		int finalLineCount = Array.FindAll(lines, (string line) => !string.IsNullOrEmpty(StripComment(line))).Length;

		// Process lines
		var parsedLines = new ParsedCsvLine[finalLineCount];

		int i = 0;
		foreach (string line in lines){
			string stripped = StripComment(line);
            
			if(!string.IsNullOrEmpty(stripped)){
				string[] symbols = stripped.TrimEnd(',').Split(',');
				parsedLines[i] = new ParsedCsvLine() { Symbols = symbols };
				i++;
			}
		}

		return parsedLines;
	}

	private static string StripComment(string a_Line){
		// A ';' anywhere on a line ends it, not only at the start of the line.
		int commentStart = a_Line.IndexOf(CommentToken);
		string strippedLine = a_Line;

		if(commentStart >= 0) {
			strippedLine = strippedLine.Remove(commentStart, a_Line.Length - commentStart);
		}

		return strippedLine;
	}
#endregion
}
