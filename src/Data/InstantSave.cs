using System.IO;

namespace Data
{
	/// <summary>One loose group of pieces in a saved puzzle.</summary>
	public class PieceGroupInfo
	{
		public short posX;               // local position, fixed point /1000
		public short posY;
		public byte eulerZ;              // 0..3 quarter turns
		public short[] connectedIndices; // piece indices, the first gives the group's grid cell
		public short[] patterns;         // edge patterns of those pieces, same order
	}

	/// <summary>
	/// An unfinished puzzle: board settings, the pieces already fixed on the board and the loose
	/// groups. Written with SaveTo and read back with LoadFrom in this binary layout:
	/// pieceNum (int16), isRotate (bool), pieceShape (int16), putPieceIndices and putPiecePatterns
	/// (int32 count + int16 each), group count (int32), and per group posX, posY (int16),
	/// eulerZ (byte), connectedIndices and patterns (int32 count + int16 each).
	/// </summary>
	public class InstantSave
	{
		public short pieceNum;
		public bool isRotate;
		public short pieceShape;
		public short[] putPieceIndices = new short[0];
		public short[] putPiecePatterns = new short[0];
		public PieceGroupInfo[] pieceGroupInfo = new PieceGroupInfo[0];

		public void SaveTo(BinaryWriter writer)
		{
			writer.Write(pieceNum);
			writer.Write(isRotate);
			writer.Write(pieceShape);
			WriteShorts(writer, putPieceIndices);
			WriteShorts(writer, putPiecePatterns);
			PieceGroupInfo[] groups = pieceGroupInfo ?? new PieceGroupInfo[0];
			writer.Write(groups.Length);
			foreach (PieceGroupInfo group in groups)
			{
				writer.Write(group.posX);
				writer.Write(group.posY);
				writer.Write(group.eulerZ);
				WriteShorts(writer, group.connectedIndices);
				WriteShorts(writer, group.patterns);
			}
		}

		/// <summary>
		/// Reads what SaveTo wrote. Returns false, and leaves an empty save (no pieces, no groups),
		/// when the data is cut short, has wrong counts or has bytes left over.
		/// </summary>
		public bool LoadFrom(BinaryReader reader)
		{
			try
			{
				short newPieceNum = reader.ReadInt16();
				bool newIsRotate = reader.ReadBoolean();
				short newPieceShape = reader.ReadInt16();
				short[] indices = ReadShorts(reader);
				short[] putPatterns = ReadShorts(reader);
				if (indices.Length != putPatterns.Length)
					return Fail();

				int groupCount = ReadCount(reader, 13);
				PieceGroupInfo[] groups = new PieceGroupInfo[groupCount];
				for (int i = 0; i < groupCount; i++)
				{
					PieceGroupInfo group = new PieceGroupInfo();
					group.posX = reader.ReadInt16();
					group.posY = reader.ReadInt16();
					group.eulerZ = reader.ReadByte();
					group.connectedIndices = ReadShorts(reader);
					group.patterns = ReadShorts(reader);
					if (group.connectedIndices.Length == 0 || group.connectedIndices.Length != group.patterns.Length)
						return Fail();
					groups[i] = group;
				}

				if (reader.BaseStream.Position != reader.BaseStream.Length)
					return Fail();

				pieceNum = newPieceNum;
				isRotate = newIsRotate;
				pieceShape = newPieceShape;
				putPieceIndices = indices;
				putPiecePatterns = putPatterns;
				pieceGroupInfo = groups;
				return true;
			}
			catch (System.Exception e) when (e is IOException || e is InvalidDataException)
			{
				return Fail();
			}
		}

		bool Fail()
		{
			pieceNum = 0;
			isRotate = false;
			pieceShape = 0;
			putPieceIndices = new short[0];
			putPiecePatterns = new short[0];
			pieceGroupInfo = new PieceGroupInfo[0];
			return false;
		}

		static void WriteShorts(BinaryWriter writer, short[] values)
		{
			if (values == null)
				values = new short[0];
			writer.Write(values.Length);
			foreach (short v in values)
				writer.Write(v);
		}

		static short[] ReadShorts(BinaryReader reader)
		{
			short[] values = new short[ReadCount(reader, 2)];
			for (int i = 0; i < values.Length; i++)
				values[i] = reader.ReadInt16();
			return values;
		}

		// A count that is negative or larger than the bytes left could hold is bad data.
		static int ReadCount(BinaryReader reader, int bytesPerItem)
		{
			int count = reader.ReadInt32();
			Stream s = reader.BaseStream;
			if (count < 0 || (long)count * bytesPerItem > s.Length - s.Position)
				throw new InvalidDataException("bad count " + count);
			return count;
		}
	}
}
