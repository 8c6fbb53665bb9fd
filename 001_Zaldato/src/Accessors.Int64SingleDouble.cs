/*
 * Wraps 64-bit integer, single and double values as stack values that convert their stored number
 * to other numeric types and supply static arithmetic, shift and comparison helpers. Each helper
 * reads its operands through the StackValue accessors, computes in the wrapper's own type and
 * returns a new wrapper, so operands are never modified. An unsigned flag makes integer operands
 * be read as ulong, and float operands be passed through AsUnsigned first. The As* accessors use
 * unchecked casts that truncate, while CastTo uses checked casts that throw OverflowException.
 */
using System;

public partial class Accessors
{
	private sealed partial class Int64Value : AccessorBase
	{
		/// <summary>
		/// Converts to targetType, where unsigned means the stored bits are read as a ulong. For
		/// example, -1 cast to Int32 gives -1 when signed, but with unsigned set it becomes
		/// 18446744073709551615 and the checked cast throws OverflowException.
		/// </summary>
		public override object CastTo(Type targetType, bool unsigned)
		{
			if (targetType == typeof(IntPtr))
			{
				// With unsigned set, a negative stored value is read as a ulong above
				// long.MaxValue, so the checked cast back to long throws.
				long value = unsigned ? checked((long)(ulong)int64Value) : int64Value;
				return new IntPtr(value);
			}
			if (targetType == typeof(UIntPtr))
			{
				ulong value = unsigned ? (ulong)int64Value : checked((ulong)int64Value);
				return new UIntPtr(value);
			}
			switch (Type.GetTypeCode(targetType))
			{
			case TypeCode.SByte:
				return unsigned ? checked((sbyte)(ulong)int64Value) : checked((sbyte)int64Value);
			case TypeCode.Byte:
				return unsigned ? checked((byte)(ulong)int64Value) : checked((byte)int64Value);
			case TypeCode.Int16:
				return unsigned ? checked((short)(ulong)int64Value) : checked((short)int64Value);
			case TypeCode.UInt16:
				return unsigned ? checked((ushort)(uint)int64Value) : checked((ushort)int64Value);
			case TypeCode.Int32:
				return unsigned ? checked((int)(ulong)int64Value) : checked((int)int64Value);
			case TypeCode.UInt32:
				return unsigned ? checked((uint)(ulong)int64Value) : checked((uint)int64Value);
			case TypeCode.Int64:
				return unsigned ? checked((long)(ulong)int64Value) : int64Value;
			case TypeCode.UInt64:
				return unsigned ? (ulong)int64Value : checked((ulong)int64Value);
			case TypeCode.Single:
				// Read unsigned, -1 converts to about 1.8e19 rather than -1.0.
				return unsigned ? (float)(ulong)int64Value : (float)int64Value;
			case TypeCode.Double:
				return unsigned ? (double)(ulong)int64Value : (double)int64Value;
			}
			// Reached for Boolean, Char, Decimal and any other type code not listed.
			throw new ArgumentException();
		}

		public override int AsInt32()
		{
			// Keeps only the low 32 bits, so 0x1_0000_0002 yields 2.
			return (int)int64Value;
		}

		public static StackValue Divide(StackValue left, StackValue right, bool unsigned)
		{
			long result;
			if (unsigned)
			{
				// Reads both operands as ulong, so -2 / 2 gives 0x7FFFFFFFFFFFFFFF rather than -1.
				// A zero divisor throws DivideByZeroException on either path.
				result = (long)(left.AsUInt64() / right.AsUInt64());
			}
			else
			{
				result = left.AsInt64() / right.AsInt64();
			}
			return new Int64Value(result);
		}

		public override ulong AsUInt64()
		{
			return (ulong)int64Value;
		}

		public override short AsInt16()
		{
			return (short)int64Value;
		}

		public override unsafe void* AsPointer()
		{
			return AsIntPtr().ToPointer();
		}

		public override UIntPtr ToUIntPtr()
		{
			long value;
			// On a 32-bit platform, (uint) keeps only the low 32 bits so the UIntPtr constructor
			// is not given a value too wide for it. For example, -1 becomes 0xFFFFFFFF.
			if (UIntPtr.Size != 4)
			{
				value = int64Value;
			}
			else
			{
				value = (uint)int64Value;
			}
			return new UIntPtr((ulong)value);
		}

		public override ushort AsUInt16()
		{
			return (ushort)int64Value;
		}

		public override bool ToBoolean()
		{
			// Any nonzero value is true, negatives included, because the cast to ulong makes them
			// large positive numbers.
			return (ulong)int64Value > 0;
		}

		public override object GetValue()
		{
			return int64Value;
		}

		public static StackValue ShiftRight(StackValue value, StackValue shift, bool unsigned)
		{
			// The count is masked to 0..63. The unsigned path is a logical shift that fills with
			// zeros, while the signed path copies the sign bit: -8 >> 1 gives 0x7FFFFFFFFFFFFFFC
			// unsigned and -4 signed.
			int count = shift.AsInt32();
			if (unsigned)
			{
				ulong result = value.AsUInt64() >> (count & 63);
				return new Int64Value((long)result);
			}
			return new Int64Value(value.AsInt64() >> (count & 63));
		}

		public static StackValue Negate(StackValue value)
		{
			return new Int64Value(-value.AsInt64());
		}

		public override byte AsByte()
		{
			return (byte)int64Value;
		}

		public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool unsigned)
		{
			long result;
			if (unsigned)
			{
				ulong first = left.AsUInt64();
				ulong second = right.AsUInt64();
				// Only the ulong multiply is inside checked. The cast back to long is outside it,
				// so a product above long.MaxValue is stored as its bit pattern.
				result = checkOverflow ? (long)checked(first * second) : (long)(first * second);
			}
			else
			{
				long first = left.AsInt64();
				long second = right.AsInt64();
				// With checkOverflow set, a signed product outside the long range throws
				// OverflowException.
				result = checkOverflow ? checked(first * second) : first * second;
			}
			return new Int64Value(result);
		}

		public override long AsInt64()
		{
			return int64Value;
		}

		public static StackValue BitwiseOr(StackValue left, StackValue right)
		{
			return new Int64Value(left.AsInt64() | right.AsInt64());
		}

		public Int64Value(long value)
		{
			int64Value = value;
		}
	}

	private sealed partial class SingleValue : AccessorBase
	{
		private float singleValue;

		public override long AsInt64()
		{
			// Casting a NaN or out-of-range float to an integer is unspecified in C# unchecked
			// context. The other integer accessors here share this.
			return (long)singleValue;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Single;
		}

		public override object GetValue()
		{
			return singleValue;
		}

		public static StackValue Negate(StackValue value)
		{
			return new SingleValue(-value.AsSingle());
		}

		public override Type GetValueType()
		{
			return typeof(float);
		}

		public override void SetValue(object value)
		{
			singleValue = Convert.ToSingle(value);
		}

		public override float AsSingle()
		{
			return singleValue;
		}

		public override StackValue Duplicate()
		{
			return new SingleValue(singleValue);
		}

		public override uint AsUInt32()
		{
			return (uint)singleValue;
		}

		public override double ToDouble()
		{
			return singleValue;
		}

		public override ulong AsUInt64()
		{
			return (ulong)singleValue;
		}

		public override UIntPtr ToUIntPtr()
		{
			ulong value;
			// Narrows through uint on 32-bit platforms so the value fits the pointer width.
			if (IntPtr.Size != 4)
			{
				value = (ulong)singleValue;
			}
			else
			{
				value = (uint)singleValue;
			}
			return new UIntPtr(value);
		}

		public override byte AsByte()
		{
			return (byte)singleValue;
		}

		public static StackValue Compare(StackValue left, StackValue right, bool unsigned)
		{
			// With unsigned set, each operand is passed through AsUnsigned before it is read as a
			// float.
			float first = (unsigned ? left.AsUnsigned() : left).AsSingle();
			float second = (unsigned ? right.AsUnsigned() : right).AsSingle();
			int result;
			// Result codes are 2 for equal, 64 for greater and 8 otherwise. A NaN operand fails
			// both tests, so it yields 8.
			if (first == second)
			{
				result = 2;
			}
			else if (first > second)
			{
				result = 64;
			}
			else
			{
				result = 8;
			}
			return new Int32Value(result);
		}

		public override sbyte ToSByte()
		{
			return (sbyte)singleValue;
		}

		public static StackValue DivideSingle(StackValue left, StackValue right, bool unsigned)
		{
			float first = (unsigned ? left.AsUnsigned() : left).AsSingle();
			float second = (unsigned ? right.AsUnsigned() : right).AsSingle();
			return new SingleValue(first / second);
		}

		public static StackValue MultiplySingle(StackValue left, StackValue right, bool checkOverflow, bool unsigned)
		{
			float first = (unsigned ? left.AsUnsigned() : left).AsSingle();
			float second = (unsigned ? right.AsUnsigned() : right).AsSingle();
			return new SingleValue(first * second);
		}

		public override char AsChar()
		{
			// Goes through ushort so the value maps onto the 16-bit char range.
			return (char)(ushort)singleValue;
		}

		public override bool ToBoolean()
		{
			// True for any nonzero value, NaN included, since NaN compares unequal to zero.
			return Convert.ToBoolean(singleValue);
		}

		public override short AsInt16()
		{
			return (short)singleValue;
		}

		public override ushort AsUInt16()
		{
			return (ushort)singleValue;
		}

		public static StackValue SubtractSingle(StackValue left, StackValue right, bool checkOverflow, bool unsigned)
		{
			float first = (unsigned ? left.AsUnsigned() : left).AsSingle();
			float second = (unsigned ? right.AsUnsigned() : right).AsSingle();
			return new SingleValue(first - second);
		}

		public static StackValue AddSingle(StackValue left, StackValue right, bool checkOverflow, bool unsigned)
		{
			float first = (unsigned ? left.AsUnsigned() : left).AsSingle();
			float second = (unsigned ? right.AsUnsigned() : right).AsSingle();
			return new SingleValue(first + second);
		}

		public override IntPtr ToIntPtr()
		{
			long value;
			// Uses the pointer width to choose between long and int truncation. A 32-bit process
			// therefore keeps an int-sized value.
			if (IntPtr.Size != 4)
			{
				value = (long)singleValue;
			}
			else
			{
				value = (int)singleValue;
			}
			return new IntPtr(value);
		}

		public override int AsInt32()
		{
			return (int)singleValue;
		}
	}

	private sealed partial class DoubleValue : AccessorBase
	{
		private double doubleValue;

		public override long AsInt64()
		{
			return (long)doubleValue;
		}

		public override IntPtr ToIntPtr()
		{
			long value;
			if (IntPtr.Size != 4)
			{
				value = (long)doubleValue;
			}
			else
			{
				value = (int)doubleValue;
			}
			return new IntPtr(value);
		}

		public override StackValue Duplicate()
		{
			return new DoubleValue(doubleValue);
		}

		public static StackValue CompareDouble(StackValue left, StackValue right, bool unsigned)
		{
			// Uses the same operand handling and the same 2/64/8 codes as Compare, but in double
			// precision.
			double first = (unsigned ? left.AsUnsigned() : left).ToDouble();
			double second = (unsigned ? right.AsUnsigned() : right).ToDouble();
			int result;
			if (first == second)
			{
				result = 2;
			}
			else if (first > second)
			{
				result = 64;
			}
			else
			{
				result = 8;
			}
			return new Int32Value(result);
		}

		public static StackValue SubtractDouble(StackValue left, StackValue right, bool checkOverflow, bool unsigned)
		{
			double first = (unsigned ? left.AsUnsigned() : left).ToDouble();
			double second = (unsigned ? right.AsUnsigned() : right).ToDouble();
			return new DoubleValue(first - second);
		}

		public override bool ToBoolean()
		{
			// Any nonzero value, NaN included, gives true.
			return Convert.ToBoolean(doubleValue);
		}

		public override Type GetValueType()
		{
			return typeof(double);
		}
	}
}
