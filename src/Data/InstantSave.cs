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
			writer.Write(pieceGroupInfo.Length);
			foreach (PieceGroupInfo group in pieceGroupInfo)
			{
				writer.Write(group.posX);
				writer.Write(group.posY);
				writer.Write(group.eulerZ);
				WriteShorts(writer, group.connectedIndices);
				WriteShorts(writer, group.patterns);
			}
		}

		/// <summary>Reads what SaveTo wrote; false when the data is cut short.</summary>
		public bool LoadFrom(BinaryReader reader)
		{
			try
			{
				pieceNum = reader.ReadInt16();
				isRotate = reader.ReadBoolean();
				pieceShape = reader.ReadInt16();
				putPieceIndices = ReadShorts(reader);
				putPiecePatterns = ReadShorts(reader);
				pieceGroupInfo = new PieceGroupInfo[reader.ReadInt32()];
				for (int i = 0; i < pieceGroupInfo.Length; i++)
				{
					PieceGroupInfo group = new PieceGroupInfo();
					group.posX = reader.ReadInt16();
					group.posY = reader.ReadInt16();
					group.eulerZ = reader.ReadByte();
					group.connectedIndices = ReadShorts(reader);
					group.patterns = ReadShorts(reader);
					pieceGroupInfo[i] = group;
				}
				return true;
			}
			catch (EndOfStreamException)
			{
				return false;
			}
		}

		static void WriteShorts(BinaryWriter writer, short[] values)
		{
			writer.Write(values.Length);
			foreach (short v in values)
				writer.Write(v);
		}

		static short[] ReadShorts(BinaryReader reader)
		{
			short[] values = new short[reader.ReadInt32()];
			for (int i = 0; i < values.Length; i++)
				values[i] = reader.ReadInt16();
			return values;
		}
	}
}
