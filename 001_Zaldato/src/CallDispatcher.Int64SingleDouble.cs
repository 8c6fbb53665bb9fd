using System;

public partial class CallDispatcher
{
	private sealed partial class Int64Value : AccessorBase
	{
		/// <summary>
		/// Each operand is read in the width chosen by isUnsigned. In checked mode an out-of-range
		/// difference throws OverflowException: unsigned 3 - 5 throws. Unchecked, it wraps to 2^64
		/// - 2, which the cast back to long stores as -2.
		/// </summary>
		public static ValueNode Subtract(ValueNode left, ValueNode right, bool checkOverflow, bool isUnsigned)
		{
			long result;
			if (isUnsigned)
			{
				ulong x = left.AsUInt64();
				ulong y = right.AsUInt64();
				ulong difference = checkOverflow ? checked(x - y) : x - y;
				// The unsigned result is kept as the same 64 bits in a long, so unsigned and
				// signed results share one node type.
				result = (long)difference;
			}
			else
			{
				long x = left.AsInt64();
				long y = right.AsInt64();
				result = checkOverflow ? checked(x - y) : x - y;
			}
			return new Int64Value(result);
		}

		public static ValueNode ExclusiveOr(ValueNode left, ValueNode right)
		{
			long x = left.AsInt64();
			long y = right.AsInt64();
			return new Int64Value(x ^ y);
		}

		/// <summary>
		/// The cast keeps only the low 16 bits, so 65537 becomes 1.
		/// </summary>
		public override short AsInt16()
		{
			return (short)longValue;
		}

		/// <summary>
		/// Works like Subtract. In checked signed mode, long.MaxValue * 2 throws OverflowException
		/// instead of wrapping.
		/// </summary>
		public static ValueNode Multiply(ValueNode left, ValueNode right, bool checkOverflow, bool isUnsigned)
		{
			long result;
			if (isUnsigned)
			{
				ulong x = left.AsUInt64();
				ulong y = right.AsUInt64();
				ulong product = checkOverflow ? checked(x * y) : x * y;
				result = (long)product;
			}
			else
			{
				long x = left.AsInt64();
				long y = right.AsInt64();
				result = checkOverflow ? checked(x * y) : x * y;
			}
			return new Int64Value(result);
		}

		/// <summary>
		/// Reinterprets the stored bits as unsigned, so -1 becomes ulong.MaxValue. The
		/// floating-point operations below call this when isUnsigned is set.
		/// </summary>
		public override ValueNode Box()
		{
			return new UInt64Value((ulong)longValue);
		}

		public static ValueNode BitwiseAnd(ValueNode left, ValueNode right)
		{
			long x = left.AsInt64();
			long y = right.AsInt64();
			return new Int64Value(x & y);
		}

		public static ValueNode ShiftLeft(ValueNode left, ValueNode right)
		{
			long value = left.AsInt64();
			// C# masks a long shift count to its low 6 bits, so a count of 65 shifts by 1.
			int count = right.AsInt32();
			return new Int64Value(value << count);
		}

		public static ValueNode OnesComplement(ValueNode operand)
		{
			return new Int64Value(~operand.AsInt64());
		}

		public override UIntPtr AsNativeUInt()
		{
			ulong value;
			// On a 32-bit process only the low 32 bits are kept, so -1 becomes 0xFFFFFFFF.
			if (UIntPtr.Size == 4)
			{
				value = (uint)longValue;
			}
			else
			{
				value = (ulong)longValue;
			}
			return new UIntPtr(value);
		}

		public override void SetValue(object value)
		{
			// Convert.ToInt64 rounds fractional inputs to the nearest even integer, so 2.5 becomes
			// 2. It returns 0 for null and throws for inputs that cannot be converted.
			longValue = Convert.ToInt64(value);
		}

		/// <summary>
		/// A zero divisor throws DivideByZeroException on both paths, because no floating-point
		/// path is taken here.
		/// </summary>
		public static ValueNode Divide(ValueNode left, ValueNode right, bool isUnsigned)
		{
			long result;
			if (isUnsigned)
			{
				ulong x = left.AsUInt64();
				ulong y = right.AsUInt64();
				result = (long)(x / y);
			}
			else
			{
				long x = left.AsInt64();
				long y = right.AsInt64();
				result = x / y;
			}
			return new Int64Value(result);
		}

		public override TypeCode ToTypeCode()
		{
			return TypeCode.Int64;
		}

		public override IntPtr AsNativeInt()
		{
			long value;
			// A 32-bit IntPtr cannot take a long above int range, so the value is first truncated
			// to its low 32 bits.
			if (IntPtr.Size != 4)
			{
				value = longValue;
			}
			else
			{
				value = (int)longValue;
			}
			return new IntPtr(value);
		}
	}

	private sealed partial class SingleValue : AccessorBase
	{
		/// <summary>
		/// The float this node wraps. Every accessor below reads from it and SetValue overwrites
		/// it.
		/// </summary>
		private float singleValue;

		/// <summary>
		/// When isUnsigned is set, each operand is first passed through its Box(), so an Int64Value
		/// contributes its unsigned reading. checkOverflow does not change float arithmetic.
		/// </summary>
		public static ValueNode Add(ValueNode left, ValueNode right, bool checkOverflow, bool isUnsigned)
		{
			ValueNode first = isUnsigned ? left.Box() : left;
			float x = first.AsSingle();
			ValueNode second = isUnsigned ? right.Box() : right;
			float y = second.AsSingle();
			return new SingleValue(x + y);
		}

		public override ushort AsUInt16()
		{
			// Narrowing casts from float drop the fraction toward zero, so 3.9f gives 3 and -3.9f
			// gives -3.
			return (ushort)singleValue;
		}

		public override IntPtr AsNativeInt()
		{
			long value;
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

		public override bool AsBoolean()
		{
			// Convert.ToBoolean gives true for any nonzero value, including NaN.
			return Convert.ToBoolean(singleValue);
		}

		public override ValueNode Unwrap()
		{
			// Returns a fresh node holding the same float, so a later SetValue on either node
			// leaves the other unchanged.
			return new SingleValue(singleValue);
		}

		public override int AsInt32()
		{
			return (int)singleValue;
		}

		public override short AsInt16()
		{
			return (short)singleValue;
		}

		public override float AsSingle()
		{
			return singleValue;
		}

		public override char AsChar()
		{
			// Going through ushort keeps the same truncation as AsUInt16 before the value is read
			// as a UTF-16 code unit.
			return (char)(ushort)singleValue;
		}

		public override sbyte AsSByte()
		{
			return (sbyte)singleValue;
		}

		public override uint AsUInt32()
		{
			return (uint)singleValue;
		}

		public static ValueNode Compare(ValueNode left, ValueNode right, bool isUnsigned)
		{
			ValueNode first = isUnsigned ? left.Box() : left;
			float x = first.AsSingle();
			ValueNode second = isUnsigned ? right.Box() : right;
			float y = second.AsSingle();
			// Flag-style result: 4 equal, 64 greater, 16 less or unordered.
			int result;
			// For x = 1 and y = NaN, both comparisons are false, so the result is 16.
			if (x == y)
			{
				result = 4;
			}
			else if (x > y)
			{
				result = 64;
			}
			else
			{
				result = 16;
			}
			return new Int32Value(result);
		}

		public static ValueNode Subtract(ValueNode left, ValueNode right, bool checkOverflow, bool isUnsigned)
		{
			ValueNode first = isUnsigned ? left.Box() : left;
			float x = first.AsSingle();
			ValueNode second = isUnsigned ? right.Box() : right;
			float y = second.AsSingle();
			return new SingleValue(x - y);
		}

		public static ValueNode Negate(ValueNode operand)
		{
			return new SingleValue(-operand.AsSingle());
		}

		public override double AsDouble()
		{
			// Widening float to double is exact, so no rounding happens here.
			return singleValue;
		}

		public override ulong AsUInt64()
		{
			return (ulong)singleValue;
		}

		public override UIntPtr AsNativeUInt()
		{
			ulong value;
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

		public override Type AsType()
		{
			return typeof(float);
		}

		public override object GetValue()
		{
			return singleValue;
		}

		public override void SetValue(object value)
		{
			singleValue = Convert.ToSingle(value);
		}

		public override object ConvertTo(Type type, bool isUnsigned)
		{
			// Type.GetTypeCode reports Object for IntPtr and UIntPtr, so these types must be
			// matched before the switch.
			if (type == typeof(IntPtr))
			{
				return new IntPtr(checked((long)singleValue));
			}
			if (type == typeof(UIntPtr))
			{
				return new UIntPtr(checked((ulong)singleValue));
			}
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.SByte:
					// In unsigned mode the value goes through uint first. Everything is inside
					// checked, so 100f converts, while -1f or 200f throws OverflowException.
					if (isUnsigned)
					{
						return checked((sbyte)(uint)singleValue);
					}
					return checked((sbyte)singleValue);
				case TypeCode.Byte:
					// Each checked conversion throws OverflowException when the value is out of
					// range or NaN, for example 300f to Byte.
					return checked((byte)singleValue);
				case TypeCode.Int16:
					if (isUnsigned)
					{
						return checked((short)(uint)singleValue);
					}
					return checked((short)singleValue);
				case TypeCode.UInt16:
					return checked((ushort)singleValue);
				case TypeCode.Int32:
					return checked((int)singleValue);
				case TypeCode.UInt32:
					return checked((uint)singleValue);
				case TypeCode.Int64:
					return checked((long)singleValue);
				case TypeCode.UInt64:
					return checked((ulong)singleValue);
				case TypeCode.Single:
					return singleValue;
				case TypeCode.Double:
					return (double)singleValue;
			}
			// All other type codes fall through here and throw ArgumentException.
			throw new ArgumentException();
		}

		public static ValueNode Multiply(ValueNode left, ValueNode right, bool checkOverflow, bool isUnsigned)
		{
			ValueNode first = isUnsigned ? left.Box() : left;
			float x = first.AsSingle();
			ValueNode second = isUnsigned ? right.Box() : right;
			float y = second.AsSingle();
			return new SingleValue(x * y);
		}

		public static ValueNode Divide(ValueNode left, ValueNode right, bool isUnsigned)
		{
			// Division by zero does not throw for floats. 1f / 0f gives positive infinity and 0f /
			// 0f gives NaN.
			ValueNode first = isUnsigned ? left.Box() : left;
			float x = first.AsSingle();
			ValueNode second = isUnsigned ? right.Box() : right;
			float y = second.AsSingle();
			return new SingleValue(x / y);
		}

		public override byte AsByte()
		{
			return (byte)singleValue;
		}

		public override TypeCode ToTypeCode()
		{
			return TypeCode.Single;
		}

		public override long AsInt64()
		{
			return (long)singleValue;
		}
	}

	private sealed partial class DoubleValue : AccessorBase
	{
		/// <summary>
		/// The double this node wraps. Every accessor reads it.
		/// </summary>
		private double doubleValue;

		public override int AsInt32()
		{
			return (int)doubleValue;
		}

		public override bool AsBoolean()
		{
			return Convert.ToBoolean(doubleValue);
		}

		public override IntPtr AsNativeInt()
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

		public static ValueNode Compare(ValueNode left, ValueNode right, bool isUnsigned)
		{
			// Uses the same flag codes as the float Compare, computed at double precision, so
			// values that differ only beyond float precision still compare as unequal.
			ValueNode first = isUnsigned ? left.Box() : left;
			double x = first.AsDouble();
			ValueNode second = isUnsigned ? right.Box() : right;
			double y = second.AsDouble();
			// Flag-style result: 4 equal, 64 greater, 16 less or unordered.
			int result;
			if (x == y)
			{
				result = 4;
			}
			else if (x > y)
			{
				result = 64;
			}
			else
			{
				result = 16;
			}
			return new Int32Value(result);
		}

		public static ValueNode Divide(ValueNode left, ValueNode right, bool isUnsigned)
		{
			ValueNode first = isUnsigned ? left.Box() : left;
			double x = first.AsDouble();
			ValueNode second = isUnsigned ? right.Box() : right;
			double y = second.AsDouble();
			// Follows IEEE rules, so a zero divisor gives an infinity or NaN instead of an
			// exception.
			return new DoubleValue(x / y);
		}

		public static ValueNode Add(ValueNode left, ValueNode right, bool checkOverflow, bool isUnsigned)
		{
			ValueNode first = isUnsigned ? left.Box() : left;
			double x = first.AsDouble();
			ValueNode second = isUnsigned ? right.Box() : right;
			double y = second.AsDouble();
			return new DoubleValue(x + y);
		}

		public override TypeCode ToTypeCode()
		{
			return TypeCode.Double;
		}

		public override long AsInt64()
		{
			return (long)doubleValue;
		}

		public override ValueNode Unwrap()
		{
			// Like the float Unwrap, this yields an independent node with the same value.
			return new DoubleValue(doubleValue);
		}

		public override ulong AsUInt64()
		{
			return (ulong)doubleValue;
		}

		public override float AsSingle()
		{
			// Narrowing can round or overflow to infinity: 1e300 becomes positive infinity.
			return (float)doubleValue;
		}

		public static ValueNode Multiply(ValueNode left, ValueNode right, bool checkOverflow, bool isUnsigned)
		{
			ValueNode first = isUnsigned ? left.Box() : left;
			double x = first.AsDouble();
			ValueNode second = isUnsigned ? right.Box() : right;
			double y = second.AsDouble();
			return new DoubleValue(x * y);
		}
	}
}
