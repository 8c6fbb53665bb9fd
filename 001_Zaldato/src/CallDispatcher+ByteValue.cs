/*
 * Wraps one unsigned byte as a stack value. Every wider conversion returns it unchanged, while
 * AsSByte reinterprets its bits. AsReferenceValue and Copy each build a new value rather than
 * returning this one.
 */
using System;

public partial class CallDispatcher
{
	private sealed partial class ByteValue : StackValue
	{
		public override object GetRawValue()
		{
			return byteValue;
		}

		public override void Assign(object value)
		{
			byteValue = System.Convert.ToByte(value);
		}

		public override int AsInt32()
		{
			return byteValue;
		}

		public override AccessorBase AsReferenceValue()
		{
			// Widens to Int32 first, so the reference form always holds a value from 0 to 255.
			return new BinaryFactory(AsInt32());
		}

		public override sbyte AsSByte()
		{
			// Reinterprets the bits, so 200 becomes -56 under the default unchecked context.
			return (sbyte)byteValue;
		}

		public override uint AsUInt32()
		{
			return byteValue;
		}

		public override byte AsByte()
		{
			return byteValue;
		}

		public override short AsInt16()
		{
			return byteValue;
		}

		public override StackValue Copy()
		{
			return new ByteValue(byteValue);
		}

		public override ushort AsUInt16()
		{
			return byteValue;
		}
	}
}
