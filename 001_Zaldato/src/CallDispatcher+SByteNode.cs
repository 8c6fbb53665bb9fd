/*
 * Wraps one signed byte as a stack value. Conversions to wider signed types sign-extend it, and
 * conversions to unsigned types reinterpret those sign-extended bits.
 */
using System;

public partial class CallDispatcher
{
	private sealed class SByteNode : StackValue
	{
		private sbyte sbyteValue;

		public override sbyte AsSByte()
		{
			return sbyteValue;
		}

		public override byte AsByte()
		{
			return (byte)sbyteValue;
		}

		public override void Assign(object value)
		{
			sbyteValue = System.Convert.ToSByte(value);
		}

		public override short AsInt16()
		{
			return sbyteValue;
		}

		public override int AsInt32()
		{
			return sbyteValue;
		}

		public override ushort AsUInt16()
		{
			// -1 becomes 65535 here and 4294967295 in AsUInt32, because the value is sign-extended
			// before the unsigned cast.
			return (ushort)sbyteValue;
		}

		public override uint AsUInt32()
		{
			return (uint)sbyteValue;
		}

		public override StackValue Copy()
		{
			return new SByteNode(sbyteValue);
		}

		public override object GetRawValue()
		{
			return sbyteValue;
		}

		public override AccessorBase AsReferenceValue()
		{
			// The reference form carries the sign-extended Int32, so -1 stays -1.
			return new BinaryFactory(AsInt32());
		}

		public SByteNode(sbyte value)
		{
			sbyteValue = value;
		}
	}
}
