/*
 * Turns the current puzzle state into a Base64 string and back, and keeps a '|'-separated list of
 * save keys in the options record. SerializeGame gathers three things: the level settings from
 * DataContainer, the indices and edge patterns of pieces that have a put position, and the save
 * data of each group not yet marked correct. It writes them with Data.InstantSave.SaveTo and
 * registers the current level's key. Keys have the form package_level_Save, which GetSaveDataInfo
 * splits back into parts. Edge patterns are packed four to a short as decimal digits and unpacked
 * by PatternShortToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class SaveInstantData
{
	public static string SerializeGame(List<PieceGroupHandler> pieceGroups, List<PieceHandler> pieces)
	{
		using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
		{
			using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(stream))
			{
				Data.InstantSave saveData = BuildInstantSaveData(pieceGroups, pieces);
				saveData.SaveTo(bw);
			}
			// Disposing the writer at the end of the inner using flushes its data into the stream,
			// and ToArray still works on the closed MemoryStream.
			stream.Flush();

			// Registering the key here puts every saved level into the key list, with no
			// duplicates.
			InsertSaveDataKey();

			return Convert.ToBase64String(stream.ToArray());
		}
	}

	public static Data.InstantSave DeserializeGame(string data)
	{
		// Convert.FromBase64String throws FormatException when the input is not valid Base64.
		using (System.IO.MemoryStream stream = new System.IO.MemoryStream(Convert.FromBase64String(data)))
		{
			using (System.IO.BinaryReader br = new System.IO.BinaryReader(stream))
			{
				Data.InstantSave savedData = new Data.InstantSave();
				bool sendEvent = savedData.LoadFrom(br); 
				return savedData;
			}
		}
	}

	protected static Data.InstantSave BuildInstantSaveData(List<PieceGroupHandler> pieceGroups, List<PieceHandler> pieces)
    {
        Data.InstantSave saveInfo = new Data.InstantSave();

        saveInfo.pieceNum = (short)DataContainer<Data.Root>.Data.currentLevel.record.pieceNum;
        saveInfo.isRotate = DataContainer<Data.Root>.Data.currentLevel.record.isRotate;
        saveInfo.pieceShape = (short)DataContainer<Data.Root>.Data.currentLevel.record.pieceShape;
               
        saveInfo.putPieceIndices = GetPutPieceIndices(pieces);

        // string to short
        saveInfo.putPiecePatterns = GetPutPiecePattern(pieces);

        // Reassigning the parameter to a filtered copy leaves the caller's list unchanged.
        pieceGroups = pieceGroups.Where(pg => !pg.IsCorrect).ToList();

        saveInfo.pieceGroupInfo = new Data.PieceGroupInfo[pieceGroups.Count];
        for (int idx = 0; idx < pieceGroups.Count; ++idx)
        {
            saveInfo.pieceGroupInfo[idx] = pieceGroups[idx].InstantSave();
        }

        return saveInfo;
    }

	public static string GetSaveDataKey()
	{
        // Example: package 3, level 12 gives '3_12_Save'.
        return DataContainer<Data.Root>.Data.currentPackage.num + "_" + DataContainer<Data.Root>.Data.currentLevel.num + "_Save";
	}

	public static void DeleteSaveData(string key)
	{
        PlayerPrefs.DeleteKey(key);
		DeleteSaveDataKey(key);
	}

	public static string[] GetSaveDataKeys()
	{
        var splitter = new char[1];
        splitter[0] = (char)'|';

        // RemoveEmptyEntries makes an empty list string yield no keys, and doubled or trailing
        // separators add no empty keys.
        var keys = DataContainer<Data.Root>.Data.options.record.saveDataKeys.Split(splitter, StringSplitOptions.RemoveEmptyEntries);

        return keys;
	}

	public static string[] GetSaveDataInfo(string saveDataKey)
	{
        var splitter = new char[1];
        splitter[0] = (char)'_';

		// For '3_12_Save' this gives '3', '12' and 'Save'.
		var info = saveDataKey.Split(splitter);

		return info;
	}

	static void InsertSaveDataKey()
	{
		string[] keys = GetSaveDataKeys();
		if (!keys.Contains(GetSaveDataKey()))
		{
            // An empty list gets the key alone, so the stored string never starts with a
            // separator.
            if (DataContainer<Data.Root>.Data.options.record.saveDataKeys == string.Empty)
            {
                DataContainer<Data.Root>.Data.options.record.saveDataKeys = GetSaveDataKey();
            }
            else
            {
                DataContainer<Data.Root>.Data.options.record.saveDataKeys = DataContainer<Data.Root>.Data.options.record.saveDataKeys + "|" + GetSaveDataKey();
            }
            DataContainer<Data.Root>.Data.options.SaveContext();
		}
	}

	static void DeleteSaveDataKey(string key)
	{
        String saveDataKeys = DataContainer<Data.Root>.Data.options.record.saveDataKeys;
        // Removes every entry equal to the key and rebuilds the list from the rest, dropping empty
        // entries.
        var remainingKeys = saveDataKeys.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Where(k => k != key).ToArray();
        saveDataKeys = string.Join("|", remainingKeys);

        DataContainer<Data.Root>.Data.options.record.saveDataKeys = saveDataKeys;
        DataContainer<Data.Root>.Data.options.SaveContext();
	}

	static short[] GetPutPieceIndices(List<PieceHandler> pieces)
	{
		List<short> indices = new List<short>();

		foreach (PieceHandler handler in pieces)
		{
			if (handler.IsSetPutPos)
				indices.Add(Convert.ToInt16(handler.Index));
		}

		return indices.ToArray();
	}

	static short[] GetPutPiecePattern(List<PieceHandler> pieces)
	{
		List<short> shortPatterns = new List<short>();

		foreach (PieceHandler handler in pieces)
		{
			if (handler.IsSetPutPos)
				shortPatterns.Add(PatternStringToShort(handler));
		}

		return shortPatterns.ToArray();
	}

	/// <summary>
	/// Packs the sides as decimal digits in the order up, right, down, left: Up 'M', Right 'F',
	/// Down 'P', Left 'M' gives 1*1000+2*100+0*10+1 = 1201, well inside the short range.
	/// </summary>
	static short PatternStringToShort(PieceHandler piece)
	{
		return Convert.ToInt16(GetPatternIndex(piece.Up) * 1000
								+ GetPatternIndex(piece.Right) * 100
								+ GetPatternIndex(piece.Down) * 10
								+ GetPatternIndex(piece.Left));
	}

	/// <summary>
	/// Any string other than 'P', 'M' or 'F' maps to 0, the same as 'P'.
	/// </summary>
	static short GetPatternIndex(string pattern)
	{
		short index = 0;

		if (pattern == "P")
			index = 0;
		else if (pattern == "M")
			index = 1;
		else if (pattern == "F")
			index = 2;

		return index;
	}

	/// <summary>
	/// Maps a stored rotation step from 0 to 3 to degrees in steps of 90; any other byte gives 0.
	/// </summary>
	public static int EulerZByteToInt(byte eulerZ)
	{
		int euler;
		switch (eulerZ)
		{
			case 0:
				euler = 0;
				break;
			case 1:
				euler = 90;
				break;
			case 2:
				euler = 180;
				break;
			case 3:
				euler = 270;
				break;
			default:
				euler = 0;
				break;
		}

		return euler;
	}

	/// <summary>
	/// Reverses PatternStringToShort one digit at a time from the thousands place: 1201 yields 1,
	/// 2, 0, 1, which is 'MFPM'. Values below 1000 start with 'P' because their first digit is 0.
	/// </summary>
	public static string PatternShortToString(short patternShort)
	{
		int pattern = Convert.ToInt32(patternShort);
		int divider = 1000;
		string patternStr = string.Empty;

		while (divider != 0)
		{
			int first = pattern / divider;
			patternStr += GetPatternStr(first);
			pattern = pattern % divider;
			divider = divider / 10;
		}

		return patternStr;
	}

	/// <summary>
	/// Digits other than 0, 1 and 2 fall back to 'P'.
	/// </summary>
	static string GetPatternStr(int patternShort)
	{
		string pattern;
		switch (patternShort)
		{
			case 0:
				pattern = "P";
				break;
			case 1:
				pattern = "M";
				break;
			case 2:
				pattern = "F";
				break;
			default:
				pattern = "P";
				break;
		}

		return pattern;
	}

	/// <summary>
	/// Reads a value stored in thousandths: 1500 becomes 1.5.
	/// </summary>
	public static float ShortToFloat(short s)
	{
		float f = Convert.ToSingle(s);
		return f / 1000;
	}
}
