using System;

public partial class Accessors
{
	private sealed partial class Int64Value : AccessorBase
	{
		/// <summary>
		/// Multiplies the operands. With checkOverflow the product is checked and overflow throws
		/// OverflowException; without it the product wraps, so 2^32 * 2^32 gives 0.
		/// </summary>
		public static ValueBase Combine(ValueBase left, ValueBase right, bool checkOverflow, bool unsigned)
		{
			long result;
			if (unsigned)
			{
				ulong leftValue = left.ToUInt64();
				ulong rightValue = right.ToUInt64();
				ulong product = checkOverflow ? checked(leftValue * rightValue) : leftValue * rightValue;
				// Outside a checked context the cast keeps the bit pattern, so ulong.MaxValue is
				// stored as -1.
				result = (long)product;
			}
			else
			{
				long leftValue = left.ToInt64();
				long rightValue = right.ToInt64();
				// Checked here, long.MaxValue * 2 throws; unchecked it wraps to -2.
				result = checkOverflow ? checked(leftValue * rightValue) : leftValue * rightValue;
			}
			return new Int64Value(result);
		}

		public override int ToInt32()
		{
			return (int)longValue;
		}

		public override ulong ToUInt64()
		{
			return (ulong)longValue;
		}

		/// <summary>
		/// Integer division truncating toward zero; a zero divisor throws DivideByZeroException,
		/// and signed long.MinValue / -1 throws an ArithmeticException.
		/// </summary>
		public static ValueBase Divide(ValueBase left, ValueBase right, bool unsigned)
		{
			long result;
			if (unsigned)
			{
				// The bits are read as unsigned, so -1 / 2 gives 9223372036854775807 rather than
				// 0.
				result = (long)(left.ToUInt64() / right.ToUInt64());
			}
			else
			{
				result = left.ToInt64() / right.ToInt64();
			}
			return new Int64Value(result);
		}

		public override double ToDouble()
		{
			return longValue;
		}

		public static ValueBase BitwiseAnd(ValueBase left, ValueBase right)
		{
			// AND gives the same bits for signed and unsigned reads, so no unsigned flag is
			// needed.
			return new Int64Value(left.ToInt64() & right.ToInt64());
		}

		public override ushort ToUInt16()
		{
			return (ushort)longValue;
		}

		public override IntPtr ToIntPtr()
		{
			// In a 32-bit process the value is truncated to its low 32 bits first, because
			// IntPtr(long) throws there for values outside the int range.
			if (IntPtr.Size == 4)
			{
				return new IntPtr((int)longValue);
			}
			return new IntPtr(longValue);
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Int64;
		}

		public override long ToInt64()
		{
			return longValue;
		}

		public override ValueBase Resolve()
		{
			// Reinterprets the same bits as unsigned, so -1 becomes ulong.MaxValue; the float and
			// double helpers call this when unsigned is set.
			return new UInt64Value((ulong)longValue);
		}

		public static ValueBase ShiftLeft(ValueBase value, ValueBase shift)
		{
			long source = value.ToInt64();
			// Masks the count to 0..63, so a count of 65 shifts by 1 and a count of 64 leaves the
			// value unchanged.
			int count = shift.ToInt32() & 63;
			return new Int64Value(source << count);
		}

		public override sbyte ToSByte()
		{
			return (sbyte)longValue;
		}
	}

	private sealed partial class BoxOperandFactory : AccessorBase
	{
		/// <summary>
		/// The single held value; SetValue overwrites it and Dereference returns a new wrapper with
		/// a copy.
		/// </summary>
		private float floatValue;

		public override ushort ToUInt16()
		{
			return (ushort)floatValue;
		}

		public override float ToSingle()
		{
			return floatValue;
		}

		public static ValueBase Multiply(ValueBase left, ValueBase right, bool checkOverflow, bool unsigned)
		{
			// With unsigned set, an Int64Value of -1 resolves first and reads as about
			// 1.8446744E19 instead of -1.
			float leftValue = (unsigned ? left.Resolve() : left).ToSingle();
			float rightValue = (unsigned ? right.Resolve() : right).ToSingle();
			return new BoxOperandFactory(leftValue * rightValue);
		}

		public override uint ToUInt32()
		{
			return (uint)floatValue;
		}

		public override bool ToBoolean()
		{
			// Any nonzero value, NaN included, gives true; only 0 and -0 give false.
			return Convert.ToBoolean(floatValue);
		}

		public override IntPtr ToIntPtr()
		{
			if (IntPtr.Size == 4)
			{
				return new IntPtr((int)floatValue);
			}
			return new IntPtr((long)floatValue);
		}

		public override void SetValue(object value)
		{
			// Convert.ToSingle accepts any convertible boxed value, such as an int or a numeric
			// string, unlike DoubleValue.SetValue, which needs a boxed double.
			floatValue = Convert.ToSingle(value);
		}

		public static ValueBase Divide(ValueBase left, ValueBase right, bool unsigned)
		{
			float leftValue = (unsigned ? left.Resolve() : left).ToSingle();
			float rightValue = (unsigned ? right.Resolve() : right).ToSingle();
			// Float division never throws: 1/0 gives Infinity and 0/0 gives NaN.
			return new BoxOperandFactory(leftValue / rightValue);
		}

		public override byte ToByte()
		{
			return (byte)floatValue;
		}

		public static ValueBase Subtract(ValueBase left, ValueBase right, bool checkOverflow, bool unsigned)
		{
			float leftValue = (unsigned ? left.Resolve() : left).ToSingle();
			float rightValue = (unsigned ? right.Resolve() : right).ToSingle();
			return new BoxOperandFactory(leftValue - rightValue);
		}

		public override sbyte ToSByte()
		{
			return (sbyte)floatValue;
		}

		public override UIntPtr ToUIntPtr()
		{
			if (IntPtr.Size != 4)
			{
				return new UIntPtr((ulong)floatValue);
			}
			return new UIntPtr((uint)floatValue);
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Single;
		}

		public override char ToChar()
		{
			// Goes through ushort so the value lands in the char range the same way ToUInt16 does.
			return (char)(ushort)floatValue;
		}

		public static ValueBase CompareTo(ValueBase left, ValueBase right, bool unsigned)
		{
			float leftValue = (unsigned ? left.Resolve() : left).ToSingle();
			float rightValue = (unsigned ? right.Resolve() : right).ToSingle();
			int flags;
			// Trace: 2 vs 2 gives 32, 3 vs 2 gives 4, and 1 vs 2 gives 16. A NaN operand fails
			// both tests and also gives 16.
			if (leftValue == rightValue)
			{
				flags = 32;
			}
			else if (!(leftValue > rightValue))
			{
				flags = 16;
			}
			else
			{
				flags = 4;
			}
			return new Int32Value(flags);
		}

		public static ValueBase Add(ValueBase left, ValueBase right, bool checkOverflow, bool unsigned)
		{
			float leftValue = (unsigned ? left.Resolve() : left).ToSingle();
			float rightValue = (unsigned ? right.Resolve() : right).ToSingle();
			return new BoxOperandFactory(leftValue + rightValue);
		}

		public static ValueBase Negate(ValueBase value)
		{
			return new BoxOperandFactory(-value.ToSingle());
		}

		public override double ToDouble()
		{
			return floatValue;
		}

		public override long ToInt64()
		{
			return (long)floatValue;
		}

		public override short ToInt16()
		{
			return (short)floatValue;
		}

		public override ValueBase Dereference()
		{
			return new BoxOperandFactory(floatValue);
		}

		public override ulong ToUInt64()
		{
			return (ulong)floatValue;
		}

		public override object ConvertTo(Type type, bool unsigned)
		{
			// Each integer target below uses a checked cast, so NaN or an out-of-range value
			// throws OverflowException; for example, 300f to Byte throws.
			if (type == typeof(IntPtr))
			{
				return new IntPtr(checked((long)floatValue));
			}
			if (type == typeof(UIntPtr))
			{
				return new UIntPtr(checked((ulong)floatValue));
			}
			switch (Type.GetTypeCode(type))
			{
			case TypeCode.SByte:
				// The path through uint rejects negatives as well: -1f throws, and 200f passes the
				// uint step but throws at the sbyte step.
				if (unsigned)
				{
					return checked((sbyte)(uint)floatValue);
				}
				return checked((sbyte)floatValue);
			case TypeCode.Int16:
				if (unsigned)
				{
					return checked((short)(uint)floatValue);
				}
				return checked((short)floatValue);
			case TypeCode.Int32:
				return checked((int)floatValue);
			case TypeCode.Byte:
				return checked((byte)floatValue);
			case TypeCode.UInt16:
				return checked((ushort)floatValue);
			case TypeCode.UInt32:
				return checked((uint)floatValue);
			case TypeCode.Int64:
				return checked((long)floatValue);
			case TypeCode.UInt64:
				return checked((ulong)floatValue);
			case TypeCode.Single:
				return floatValue;
			case TypeCode.Double:
				return (double)floatValue;
			}
			// Targets with any other type code, such as Boolean or Decimal, end up here.
			throw new ArgumentException();
		}

		public override object GetValue()
		{
			return floatValue;
		}

		public override int ToInt32()
		{
			return (int)floatValue;
		}
	}

	private sealed partial class DoubleValue : AccessorBase
	{
		/// <summary>
		/// The single held value, read by every conversion and replaced only by SetValue.
		/// </summary>
		private double doubleValue;

		public override sbyte ToSByte()
		{
			return (sbyte)doubleValue;
		}

		public override uint ToUInt32()
		{
			return (uint)doubleValue;
		}

		public override char ToChar()
		{
			return (char)(ushort)doubleValue;
		}

		public static ValueBase Add(ValueBase left, ValueBase right, bool checkOverflow, bool unsigned)
		{
			// As in the float helpers, Resolve lets an Int64Value of -1 read as
			// 18446744073709551615 when unsigned is set.
			double leftValue = (unsigned ? left.Resolve() : left).ToDouble();
			double rightValue = (unsigned ? right.Resolve() : right).ToDouble();
			return new DoubleValue(leftValue + rightValue);
		}

		public static ValueBase Negate(ValueBase value)
		{
			return new DoubleValue(-value.ToDouble());
		}

		public override ulong ToUInt64()
		{
			return (ulong)doubleValue;
		}

		public override float ToSingle()
		{
			return (float)doubleValue;
		}

		public override int ToInt32()
		{
			return (int)doubleValue;
		}

		public override ValueBase Dereference()
		{
			return new DoubleValue(doubleValue);
		}

		public static ValueBase Subtract(ValueBase left, ValueBase right, bool checkOverflow, bool unsigned)
		{
			double leftValue = (unsigned ? left.Resolve() : left).ToDouble();
			double rightValue = (unsigned ? right.Resolve() : right).ToDouble();
			return new DoubleValue(leftValue - rightValue);
		}

		public override byte ToByte()
		{
			return (byte)doubleValue;
		}

		public override UIntPtr ToUIntPtr()
		{
			if (IntPtr.Size != 4)
			{
				return new UIntPtr((ulong)doubleValue);
			}
			return new UIntPtr((uint)doubleValue);
		}

		public static ValueBase CompareTo(ValueBase left, ValueBase right, bool unsigned)
		{
			double leftValue = (unsigned ? left.Resolve() : left).ToDouble();
			double rightValue = (unsigned ? right.Resolve() : right).ToDouble();
			int flags;
			// Uses the same codes as the float CompareTo: equal gives 32, greater gives 4, and
			// less or NaN gives 16.
			if (leftValue == rightValue)
			{
				flags = 32;
			}
			else if (!(leftValue > rightValue))
			{
				flags = 16;
			}
			else
			{
				flags = 4;
			}
			return new Int32Value(flags);
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Double;
		}

		public override IntPtr ToIntPtr()
		{
			// In a 64-bit process the long constructor is used; in a 32-bit one the value is
			// narrowed to int first.
			if (IntPtr.Size != 4)
			{
				return new IntPtr((long)doubleValue);
			}
			return new IntPtr((int)doubleValue);
		}

		public override short ToInt16()
		{
			return (short)doubleValue;
		}

		public static ValueBase Divide(ValueBase left, ValueBase right, bool unsigned)
		{
			double leftValue = (unsigned ? left.Resolve() : left).ToDouble();
			double rightValue = (unsigned ? right.Resolve() : right).ToDouble();
			// 1.0 / 0.0 gives Infinity and 0.0 / 0.0 gives NaN, with no exception.
			return new DoubleValue(leftValue / rightValue);
		}

		public override void SetValue(object value)
		{
			// Unboxes directly, so a boxed int such as 5 throws InvalidCastException; only a boxed
			// double is accepted.
			doubleValue = (double)value;
		}

		public override ushort ToUInt16()
		{
			return (ushort)doubleValue;
		}

		public override long ToInt64()
		{
			return (long)doubleValue;
		}

		public override object GetValue()
		{
			return doubleValue;
		}

		public override bool ToBoolean()
		{
			// Nonzero values, NaN included, give true; only 0 and -0 give false.
			return Convert.ToBoolean(doubleValue);
		}

		public override double ToDouble()
		{
			return doubleValue;
		}
	}
}
