/*
 * Pairs a TAG_TYPE kind with a string ID, held as plain public fields.
 */
using UnityEngine;

public class DataTag : object
{
	public enum TAG_TYPE
	{
		END,
		BYTE,
		BOOL,
		SHORT,
		INT,
		FLOAT,
		STRING,
		BYTEARRAY,
		BOOLARRAY,
		SHORTARRAY,
		INTARRAY,
		FLOATARRAY,
		STRINGARRAY,
		GROUP}

	;

	public TAG_TYPE type;
	public string ID;
}
