/*
 * Wraps one 32-bit unsigned value as a stack value. It is reinterpreted for signed Int32 and
 * truncated for narrower types.
 */
using System;

public partial class CallDispatcher
{
	private sealed partial class UIntValue : StackValue
	{
		private uint uintValue;

		public override int AsInt32()
		{
			// Values above int.MaxValue turn negative, so 0x80000000 gives int.MinValue.
			return (int)uintValue;
		}

		public override sbyte AsSByte()
		{
			return (sbyte)uintValue;
		}

		public override uint AsUInt32()
		{
			return uintValue;
		}

		public override AccessorBase AsReferenceValue()
		{
			// The reference form goes through AsInt32, so values above int.MaxValue are stored as
			// negative Int32.
			return new BinaryFactory(AsInt32());
		}

		public override Type GetValueType()
		{
			return typeof(uint);
		}

		public override short AsInt16()
		{
			return (short)uintValue;
		}

		public override byte AsByte()
		{
			// Keeps the low byte, so 0x1FF gives 0xFF.
			return (byte)uintValue;
		}

		public override StackValue Copy()
		{
			return new UIntValue(uintValue);
		}

		public override object GetRawValue()
		{
			return uintValue;
		}

		public override ushort AsUInt16()
		{
			return (ushort)uintValue;
		}

		public override void Assign(object value)
		{
			uintValue = System.Convert.ToUInt32(value);
		}
	}
}
