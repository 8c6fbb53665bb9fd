/*
 * Wraps one 64-bit unsigned value as a stack value. Narrower conversions keep only the low bits,
 * and AsInt64 reinterprets the full value as signed.
 */
using System;

public partial class CallDispatcher
{
	private sealed partial class UInt64Node : StackValue
	{
		private ulong ulongValue;

		public override Type GetValueType()
		{
			return typeof(ulong);
		}

		public override void Assign(object value)
		{
			ulongValue = System.Convert.ToUInt64(value);
		}

		public override object GetRawValue()
		{
			return ulongValue;
		}

		public override byte AsByte()
		{
			// Truncates to the low byte, so 0x1FF gives 0xFF.
			return (byte)ulongValue;
		}

		public override short AsInt16()
		{
			return (short)ulongValue;
		}

		public override sbyte AsSByte()
		{
			return (sbyte)ulongValue;
		}

		public override ulong AsUInt64()
		{
			return ulongValue;
		}

		public override ushort AsUInt16()
		{
			return (ushort)ulongValue;
		}

		public override AccessorBase AsReferenceValue()
		{
			// Goes through the Int64 reinterpretation, so ulong.MaxValue becomes -1 in the
			// reference form.
			return new ComparisonOp(AsInt64());
		}

		public override uint AsUInt32()
		{
			return (uint)ulongValue;
		}

		public override long AsInt64()
		{
			return (long)ulongValue;
		}

		public override StackValue Copy()
		{
			return new UInt64Node(ulongValue);
		}

		public override int AsInt32()
		{
			// Keeps the low 32 bits, so 0x1_0000_0005 gives 5.
			return (int)ulongValue;
		}
	}
}
