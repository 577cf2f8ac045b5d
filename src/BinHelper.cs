/*
 * Reads and writes a tagged binary format on any Stream: each tagged value is a two-byte ID, one
 * DATA_TYPE byte, then its payload, with every multi-byte number stored big-endian. Every Write
 * method emits the tag unless writeID is false. The vector and array writers pass false so that
 * components and elements go out as bare payloads. The readers keep no state beyond the stream
 * position, so a caller calls ReadIDandType and then the reader that matches the returned type, in
 * the same order the values were written. A group opens with a GROUP tag and closes with an ID-0
 * NONE tag.
 */
using UnityEngine;
using System.IO;
using System;
using System.Text;

public class BinHelper
{

	/// <summary>
	/// Writes one value of each of the eighteen payload kinds, rewinds, then logs the ID, type and
	/// value of the first ten as they are read back in order.
	/// </summary>
	public static void Test ()
	{

		MemoryStream m = new MemoryStream ();
		WriteByte (1,42,m);
		WriteBool (2,true,m);
		WriteShort (3,123,m);
		WriteInt (4,-1234567,m);
		WriteUInt (5,2345678,m);
		WriteFloat (6,3.1415926535f,m);
		WriteString (7,"Four score and seven year ago our forefathers brought forth @",m);
		WriteVector2 (8,new Vector2(42.123f,-987.654f),m);
		WriteVector3 (9,new Vector3(-123.456f,78.9f,12.12f),m);
		WriteByteArray (10,new byte[]{0,2,4,6,8},m);
		WriteBoolArray (11,new bool[]{true,false,false,true},m);
		WriteShortArray (12,new short[]{0,2,4,6,8},m);
		WriteIntArray (13,new int[]{0,-2,4,-6,8},m);
		WriteUIntArray (14,new uint[]{0,2,4,6,8},m);
		WriteFloatArray (15,new float[]{0,2.1f,-4.2f,6.3f,8.4f},m);
		WriteStringArray (16,new string[]{"a","ab","abc"},m);
		WriteVector2Array (17,new Vector2[]{new Vector2(1,2),new Vector2(4,5)},m);
		WriteVector3Array (18,new Vector3[]{new Vector3(1,2,3),new Vector3(4,5,6)},m);

		// Rewinds so reading starts at the first tag; without it every read would start at the end
		// of what was just written.
		m.Position = 0;
		short ID;
		DATA_TYPE t;
		ReadIDandType (m, out ID, out t);
		Debug.Log ("ID: " + ID + " TYPE: " + t + " DATA: " + ReadByte (m));
		ReadIDandType (m, out ID, out t);
		Debug.Log ("ID: " + ID + " TYPE: " + t + " DATA: " + ReadBool (m));
		ReadIDandType (m, out ID, out t);
		Debug.Log ("ID: " + ID + " TYPE: " + t + " DATA: " + ReadShort (m));
		ReadIDandType (m, out ID, out t);
		Debug.Log ("ID: " + ID + " TYPE: " + t + " DATA: " + ReadInt (m));
		ReadIDandType (m, out ID, out t);
		Debug.Log ("ID: " + ID + " TYPE: " + t + " DATA: " + ReadUInt (m));
		ReadIDandType (m, out ID, out t);
		Debug.Log ("ID: " + ID + " TYPE: " + t + " DATA: " + ReadFloat (m));
		ReadIDandType (m, out ID, out t);
		Debug.Log ("ID: " + ID + " TYPE: " + t + " DATA: " + ReadString (m));
		ReadIDandType (m, out ID, out t);
		Debug.Log ("ID: " + ID + " TYPE: " + t + " DATA: " + ReadVector2 (m));
		ReadIDandType (m, out ID, out t);
		Debug.Log ("ID: " + ID + " TYPE: " + t + " DATA: " + ReadVector3 (m));
		ReadIDandType (m, out ID, out t);
		Debug.Log ("ID: " + ID + " TYPE: " + t + " DATA: " + ToString (ReadByteArray (m)));
	}

	/// <summary>
	/// Joins the bytes with ", ", so {0, 2, 4} gives "0, 2, 4" and an empty array gives an empty
	/// string.
	/// </summary>
	static string ToString (byte[] data)
	{
		string s = string.Empty;
		for (int i = 0; i < data.Length; i++) {
			s += data [i].ToString ();
			if (i < data.Length - 1)
				s += ", ";
		}
		return s;
	}

	/// <summary>
	/// Same joining for any objects, using each element's own ToString.
	/// </summary>
	static string ToString (object[] data)
	{
		string s = string.Empty;
		for (int i = 0; i < data.Length; i++) {
			s += data [i].ToString ();
			if (i < data.Length - 1)
				s += ", ";
		}
		return s;
	}

	#region Basic Read and Write funtcions

	#region Write

	/// <summary>
	/// Big-endian, high byte first: 0x0102 is written as 0x01, 0x02, and -1 as 0xFF, 0xFF.
	/// </summary>
	static void WriteID (short ID, Stream stream)
	{
		stream.WriteByte ((byte)((ID >> 8) & 0xff));
		stream.WriteByte ((byte)(ID & 0xff));
	}

	static void WriteType (byte t, Stream stream)
	{
		stream.WriteByte (t);
	}

	#endregion

	#region Read

	/// <summary>
	/// Rebuilds the ID high byte first; the short cast restores negatives, so 0xFF, 0xFF gives -1.
	/// </summary>
	static short ReadID (Stream stream)
	{
		int b1 = stream.ReadByte ();
		int b2 = stream.ReadByte ();
		return (short)((b1 << 8) | b2);
	}

	static byte ReadType (Stream stream)
	{
		return (byte)stream.ReadByte ();
	}

	/// <summary>
	/// Reads a four-byte count and rejects negatives. On seekable streams it also rejects a count
	/// whose minimum size, count times elementSize, is more than the bytes left; this is computed
	/// as long so large counts cannot overflow. Example: count 100 with elementSize 4 needs 400
	/// bytes, so with only 300 left it throws InvalidDataException before any array is allocated.
	/// </summary>
	static int ReadLength (Stream stream, int elementSize)
	{
		int len = ReadInt (stream);
		if (len < 0 || (stream.CanSeek && (long)len * elementSize > stream.Length - stream.Position))
			throw new InvalidDataException ("Invalid length in data: " + len);
		return len;
	}

	/// <summary>
	/// Consumes the three-byte tag of the next value; the caller then chooses the reader that
	/// matches t.
	/// </summary>
	public static void ReadIDandType (Stream stream, out short ID, out DATA_TYPE t)
	{
		ID = ReadID (stream);
		byte b = ReadType (stream);
		t = (DATA_TYPE)b;
	}

	#endregion

	#endregion

	/// <summary>
	/// Each member is stored as its numeric value in one byte (NONE 0, GROUP 1 and so on), so
	/// reordering or inserting members changes how existing data decodes.
	/// </summary>
	public enum DATA_TYPE
	{
		NONE,
		GROUP,
		BYTE,
		BOOL,
		SHORT,
		INT,
		UINT,
		FLOAT,
		STRING,
		VECTOR2,
		VECTOR3,
		BYTEARRAY,
		BOOLARRAY,
		SHORTARRAY,
		INTARRAY,
		UINTARRAY,
		FLOATARRAY,
		STRINGARRAY,
		VECTOR2ARRAY,
		VECTOR3ARRAY
	}

	/// <summary>
	/// Writes only a tag with no payload; the values that follow, up to the matching WriteEndGroup,
	/// belong to the group.
	/// </summary>
	public static void WriteGroup (short ID, Stream stream)
	{
		WriteID (ID, stream);
		WriteType ((byte)DATA_TYPE.GROUP, stream);
	}

	/// <summary>
	/// The end marker is ID 0 with type NONE, which a reader can recognise after calling
	/// ReadIDandType.
	/// </summary>
	public static void WriteEndGroup (Stream stream)
	{
		WriteID (0, stream);
		WriteType ((byte)DATA_TYPE.NONE, stream);
	}

	#region High Level Write commands

	/// <summary>
	/// With writeID false the tag is skipped and ID is ignored; every writer below follows the same
	/// convention.
	/// </summary>
	public static void WriteByte (short ID, byte data, Stream stream, bool writeID = true)
	{
		if (writeID) {
			WriteID (ID, stream);
			WriteType ((byte)DATA_TYPE.BYTE, stream);
		}
		stream.WriteByte (data);
	}

	public static void WriteBool (short ID, bool data, Stream stream, bool writeID = true)
	{
		if (writeID) {
			WriteID (ID, stream);
			WriteType ((byte)DATA_TYPE.BOOL, stream);
		}
		// Stored as one byte, 1 or 0; ReadBool accepts any nonzero byte as true.
		stream.WriteByte (data ? (byte)1 : (byte)0);
	}

	public static void WriteShort (short ID, short data, Stream stream, bool writeID = true)
	{
		if (writeID) {
			WriteID (ID, stream);
			WriteType ((byte)DATA_TYPE.SHORT, stream);
		}
		stream.WriteByte ((byte)((data >> 8) & 0xff));
		stream.WriteByte ((byte)(data & 0xff));
	}

	public static void WriteInt (short ID, int data, Stream stream, bool writeID = true)
	{
		if (writeID) {
			WriteID (ID, stream);
			WriteType ((byte)DATA_TYPE.INT, stream);
		}
		// Big-endian: -1234567 is 0xFFED2979 and goes out as FF, ED, 29, 79. Each byte cast keeps
		// only the low eight bits of its shift.
		stream.WriteByte ((byte)((data >> 24) & 0xff));
		stream.WriteByte ((byte)((data >> 16) & 0xff));
		stream.WriteByte ((byte)((data >> 8) & 0xff));
		stream.WriteByte ((byte)(data & 0xff));
	}

	public static void WriteUInt (short ID, uint data, Stream stream, bool writeID = true)
	{
		if (writeID) {
			WriteID (ID, stream);
			WriteType ((byte)DATA_TYPE.UINT, stream);
		}
		stream.WriteByte ((byte)((data >> 24) & 0xff));
		stream.WriteByte ((byte)((data >> 16) & 0xff));
		stream.WriteByte ((byte)((data >> 8) & 0xff));
		stream.WriteByte ((byte)(data & 0xff));
	}

	public static void WriteFloat (short ID, float data, Stream stream, bool writeID = true)
	{
		if (writeID) {
			WriteID (ID, stream);
			WriteType ((byte)DATA_TYPE.FLOAT, stream);
		}
		// GetBytes uses the machine's byte order, so on little-endian hosts the bytes are reversed
		// to keep the stream big-endian. 1.0f, which is 0x3F800000, is written as 3F, 80, 00, 00
		// on either kind of host.
		byte[] bytes = BitConverter.GetBytes (data);
		if (BitConverter.IsLittleEndian) {
			stream.WriteByte (bytes [3]);
			stream.WriteByte (bytes [2]);
			stream.WriteByte (bytes [1]);
			stream.WriteByte (bytes [0]);
		} else {
			stream.WriteByte (bytes [0]);
			stream.WriteByte (bytes [1]);
			stream.WriteByte (bytes [2]);
			stream.WriteByte (bytes [3]);
		}
	}

	public static void WriteString (short ID, string data, Stream stream, bool writeID = true)
	{
		if (writeID) {
			WriteID (ID, stream);
			WriteType ((byte)DATA_TYPE.STRING, stream);
		}
		// The prefix counts UTF-8 bytes, not characters: "é" is one character but two bytes. The
		// prefix has the same four-byte layout as WriteInt, which lets ReadString reuse
		// ReadByteArray.
		byte[] stringData = Encoding.UTF8.GetBytes (data);
		int len = stringData.Length;
		stream.WriteByte ((byte)((len >> 24) & 0xff));
		stream.WriteByte ((byte)((len >> 16) & 0xff));
		stream.WriteByte ((byte)((len >> 8) & 0xff));
		stream.WriteByte ((byte)(len & 0xff));
		stream.Write (stringData, 0, len);
	}

	public static void WriteVector2 (short ID, Vector2 data, Stream stream, bool writeID = true)
	{
		if (writeID) {
			WriteID (ID, stream);
			WriteType ((byte)DATA_TYPE.VECTOR2, stream);
		}
		// Components are bare floats with no tags, x then y, eight bytes in all.
		WriteFloat (0, data.x, stream, false);
		WriteFloat (0, data.y, stream, false);
	}

	public static void WriteVector3 (short ID, Vector3 data, Stream stream, bool writeID = true)
	{
		if (writeID) {
			WriteID (ID, stream);
			WriteType ((byte)DATA_TYPE.VECTOR3, stream);
		}
		WriteFloat (0, data.x, stream, false);
		WriteFloat (0, data.y, stream, false);
		WriteFloat (0, data.z, stream, false);
	}

	public static void WriteByteArray (short ID, byte[] data, Stream stream, bool writeID = true)
	{
		if (writeID) {
			WriteID (ID, stream);
			WriteType ((byte)DATA_TYPE.BYTEARRAY, stream);
		}
		// The element count goes first as a bare four-byte int, followed by the raw bytes.
		WriteInt (0, data.Length, stream, false);
		stream.Write (data, 0, data.Length);
	}

	public static void WriteBoolArray (short ID, bool[] data, Stream stream, bool writeID = true)
	{
		if (writeID) {
			WriteID (ID, stream);
			WriteType ((byte)DATA_TYPE.BOOLARRAY, stream);
		}
		// Every array writer uses this layout: a bare element count, then each element's bare
		// payload in index order.
		WriteInt (0, data.Length, stream, false);
		foreach (bool b in data) {
			WriteBool (0, b, stream, false);
		}
	}

	public static void WriteShortArray (short ID, short[] data, Stream stream, bool writeID = true)
	{
		if (writeID) {
			WriteID (ID, stream);
			WriteType ((byte)DATA_TYPE.SHORTARRAY, stream);
		}
		WriteInt (0, data.Length, stream, false);
		foreach (short b in data) {
			WriteShort (0, b, stream, false);
		}
	}

	public static void WriteIntArray (short ID, int[] data, Stream stream, bool writeID = true)
	{
		if (writeID) {
			WriteID (ID, stream);
			WriteType ((byte)DATA_TYPE.INTARRAY, stream);
		}
		WriteInt (0, data.Length, stream, false);
		foreach (int b in data) {
			WriteInt (0, b, stream, false);
		}
	}

	public static void WriteUIntArray (short ID, uint[] data, Stream stream, bool writeID = true)
	{
		if (writeID) {
			WriteID (ID, stream);
			WriteType ((byte)DATA_TYPE.UINTARRAY, stream);
		}
		WriteInt (0, data.Length, stream, false);
		foreach (uint b in data) {
			WriteUInt (0, b, stream, false);
		}
	}

	public static void WriteFloatArray (short ID, float[] data, Stream stream, bool writeID = true)
	{
		if (writeID) {
			WriteID (ID, stream);
			WriteType ((byte)DATA_TYPE.FLOATARRAY, stream);
		}
		WriteInt (0, data.Length, stream, false);
		foreach (float b in data) {
			WriteFloat (0, b, stream, false);
		}
	}

	public static void WriteStringArray (short ID, string[] data, Stream stream, bool writeID = true)
	{
		if (writeID) {
			WriteID (ID, stream);
			WriteType ((byte)DATA_TYPE.STRINGARRAY, stream);
		}
		WriteInt (0, data.Length, stream, false);
		foreach (string b in data) {
			WriteString (0, b, stream, false);
		}
	}

	public static void WriteVector2Array (short ID, Vector2[] data, Stream stream, bool writeID = true)
	{
		if (writeID) {
			WriteID (ID, stream);
			WriteType ((byte)DATA_TYPE.VECTOR2ARRAY, stream);
		}
		WriteInt (0, data.Length, stream, false);
		foreach (Vector2 b in data) {
			WriteVector2 (0, b, stream, false);
		}
	}

	public static void WriteVector3Array (short ID, Vector3[] data, Stream stream, bool writeID = true)
	{
		if (writeID) {
			WriteID (ID, stream);
			WriteType ((byte)DATA_TYPE.VECTOR3ARRAY, stream);
		}
		WriteInt (0, data.Length, stream, false);
		foreach (Vector3 b in data) {
			WriteVector3 (0, b, stream, false);
		}
	}

	#endregion

	#region High Level Read commands

	public static byte ReadByte (Stream stream)
	{
		int b = stream.ReadByte ();
		return (byte)b;
	}

	public static bool ReadBool (Stream stream)
	{
		int b = stream.ReadByte ();
		return b == 0 ? false : true;
	}

	public static short ReadShort (Stream stream)
	{
		int b1 = stream.ReadByte ();
		int b2 = stream.ReadByte ();
		// Same two-byte big-endian rebuild as ReadID, here for short payloads.
		return (short)((b1 << 8) | b2);
	}

	public static int ReadInt (Stream stream)
	{
		int b1 = stream.ReadByte ();
		int b2 = stream.ReadByte ();
		int b3 = stream.ReadByte ();
		int b4 = stream.ReadByte ();
		// b1 << 24 lands in the sign bit, so FF, ED, 29, 79 comes back as -1234567.
		return (int)((b1 << 24) | (b2 << 16) | (b3 << 8) | b4);
	}

	public static uint ReadUInt (Stream stream)
	{
		int b1 = stream.ReadByte ();
		int b2 = stream.ReadByte ();
		int b3 = stream.ReadByte ();
		int b4 = stream.ReadByte ();
		// Same bit layout as ReadInt; the uint cast reinterprets the bits, so FF, FF, FF, FF gives
		// 4294967295.
		return (uint)((b1 << 24) | (b2 << 16) | (b3 << 8) | b4);
	}

	public static float ReadFloat (Stream stream)
	{
		byte[] bytes = new byte[4];
		// Mirrors WriteFloat by putting the bytes back into machine order before ToSingle.
		if (BitConverter.IsLittleEndian) {
			bytes [3] = (byte)stream.ReadByte ();
			bytes [2] = (byte)stream.ReadByte ();
			bytes [1] = (byte)stream.ReadByte ();
			bytes [0] = (byte)stream.ReadByte ();
		} else {
			bytes [0] = (byte)stream.ReadByte ();
			bytes [1] = (byte)stream.ReadByte ();
			bytes [2] = (byte)stream.ReadByte ();
			bytes [3] = (byte)stream.ReadByte ();
		}
		return BitConverter.ToSingle (bytes, 0);
	}

	public static string ReadString (Stream stream)
	{
		// A string is a byte array holding UTF-8, so the same length checks apply to it.
		return Encoding.UTF8.GetString (ReadByteArray (stream));
	}

	public static Vector2 ReadVector2 (Stream stream)
	{
		float x = ReadFloat (stream);
		float y = ReadFloat (stream);
		return new Vector2 (x, y);
	}

	public static Vector3 ReadVector3 (Stream stream)
	{
		float x = ReadFloat (stream);
		float y = ReadFloat (stream);
		float z = ReadFloat (stream);
		return new Vector3 (x, y, z);
	}

	public static byte[] ReadByteArray (Stream stream)
	{
		int len = ReadLength (stream, 1);
		byte[] data = new byte[len];
		int read = 0;
		// Stream.Read may return fewer bytes than asked for, so this loops until len bytes have
		// arrived; a return of 0 means the stream ended early.
		while (read < len) {
			int n = stream.Read (data, read, len - read);
			if (n <= 0)
				throw new EndOfStreamException ();
			read += n;
		}
		return data;
	}

	public static bool[] ReadBoolArray (Stream stream)
	{
		int len = ReadLength (stream, 1);
		bool[] data = new bool[len];
		for (int i = 0; i < len; i++)
			data [i] = ReadBool (stream);
		return data;
	}

	public static short[] ReadShortArray (Stream stream)
	{
		int len = ReadLength (stream, 2);
		short[] data = new short[len];
		for (int i = 0; i < len; i++)
			data [i] = ReadShort (stream);
		return data;
	}

	public static int[] ReadIntArray (Stream stream)
	{
		int len = ReadLength (stream, 4);
		int[] data = new int[len];
		for (int i = 0; i < len; i++)
			data [i] = ReadInt (stream);
		return data;
	}

	public static uint[] ReadUIntArray (Stream stream)
	{
		int len = ReadLength (stream, 4);
		uint[] data = new uint[len];
		for (int i = 0; i < len; i++)
			data [i] = ReadUInt (stream);
		return data;
	}

	public static float[] ReadFloatArray (Stream stream)
	{
		int len = ReadLength (stream, 4);
		float[] data = new float[len];
		for (int i = 0; i < len; i++)
			data [i] = ReadFloat (stream);
		return data;
	}

	public static string[] ReadStringArray (Stream stream)
	{
		// 4 is the size of the smallest encoded string, an empty string being just its length
		// prefix.
		int len = ReadLength (stream, 4);
		string[] data = new string[len];
		for (int i = 0; i < len; i++)
			data [i] = ReadString (stream);
		return data;
	}

	public static Vector2[] ReadVector2Array (Stream stream)
	{
		// Each Vector2 is two four-byte floats, so each element needs at least 8 bytes.
		int len = ReadLength (stream, 8);
		Vector2[] data = new Vector2[len];
		for (int i = 0; i < len; i++)
			data [i] = ReadVector2 (stream);
		return data;
	}

	public static Vector3[] ReadVector3Array (Stream stream)
	{
		// Three four-byte floats per Vector3, so 12 bytes per element.
		int len = ReadLength (stream, 12);
		Vector3[] data = new Vector3[len];
		for (int i = 0; i < len; i++)
			data [i] = ReadVector3 (stream);
		return data;
	}

	#endregion
	
}
