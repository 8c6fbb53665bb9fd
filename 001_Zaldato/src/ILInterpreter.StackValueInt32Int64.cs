/*
 * Represents evaluation-stack values for an IL interpreter and the 32- and 64-bit integer
 * arithmetic on them. The abstract base falls back to converting the boxed value with Convert.
 * Int32Value and Int64Value keep the raw integer and answer those conversions with plain casts.
 * Their static operators read both operands through the As* accessors, so an operand can be any
 * StackValue subtype. Each operator returns a new value instead of changing an operand. The
 * unsigned variants reinterpret the same bits as uint or ulong and cast the result back to the
 * signed field.
 */
using System;

public partial class ILInterpreter
{
	private abstract partial class StackValue
	{
		/// <summary>
		/// The fallback goes through Convert, which is checked and rounds. A boxed 3.5 becomes 4,
		/// and a boxed long above int.MaxValue throws OverflowException instead of wrapping.
		/// </summary>
		public virtual int AsInt32()
		{
			object obj = GetBoxedValue();
			return Convert.ToInt32(obj);
		}

		public virtual bool IsReference()
		{
			return false;
		}

		public virtual object ConvertTo(Type type, bool checkOverflow)
		{
			throw new InvalidOperationException();
		}

		public virtual TypeCode GetTypeCode()
		{
			throw new InvalidOperationException();
		}

		public virtual float AsSingle()
		{
			return Convert.ToSingle(GetBoxedValue());
		}

		public virtual ushort AsUInt16()
		{
			return Convert.ToUInt16(GetBoxedValue());
		}

		public virtual Type GetValueType()
		{
			throw new InvalidOperationException();
		}

		public virtual short AsInt16()
		{
			return Convert.ToInt16(GetBoxedValue());
		}

		/// <summary>
		/// A null boxed value gives null here rather than the empty string that Convert.ToString
		/// would return.
		/// </summary>
		public override string ToString()
		{
			object obj = GetBoxedValue();
			if (obj == null)
			{
				return null;
			}
			return Convert.ToString(obj);
		}

		/// <summary>
		/// The base returns the same instance, so only subclasses that override this give a value
		/// of a different kind.
		/// </summary>
		public virtual StackValue Promote()
		{
			return this;
		}
	}

	/// <summary>
	/// Reports TypeCode.Empty unless a subclass overrides it, and AsComplex returns the value
	/// itself so callers can reach complex-value members without a cast.
	/// </summary>
	private abstract class ComplexValue : StackValue
	{
		protected ComplexValue()
		{
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Empty;
		}

		public override ComplexValue AsComplex()
		{
			return this;
		}
	}

	private sealed partial class Int32Value : ComplexValue
	{
		/// <summary>
		/// The only state. SetValue changes it in place, which is why Copy returns a new instance.
		/// </summary>
		private int intValue;

		public static StackValue BitwiseNot(StackValue value)
		{
			int operand = value.AsInt32();
			int result = ~operand;
			return new Int32Value(result);
		}

		/// <summary>
		/// Any nonzero bit pattern is true, negative numbers included.
		/// </summary>
		public override bool AsBoolean()
		{
			return (uint)intValue > 0u;
		}

		public static StackValue Xor(StackValue left, StackValue right)
		{
			int leftValue = left.AsInt32();
			int rightValue = right.AsInt32();
			return new Int32Value(leftValue ^ rightValue);
		}

		/// <summary>
		/// The mask keeps only the low five bits of the count, so a shift by 33 acts as a shift by
		/// 1.
		/// </summary>
		public static StackValue ShiftLeft(StackValue left, StackValue right)
		{
			int leftValue = left.AsInt32();
			int shift = right.AsInt32();
			return new Int32Value(leftValue << (shift & 0x1F));
		}

		public override float AsSingle()
		{
			return intValue;
		}

		public override short AsInt16()
		{
			return (short)intValue;
		}

		/// <summary>
		/// Casting to uint first zero-extends, so -1 gives 4294967295 and not ulong.MaxValue.
		/// AsInt64 sign-extends instead.
		/// </summary>
		public override ulong AsUInt64()
		{
			return (uint)intValue;
		}

		public override uint AsUInt32()
		{
			return (uint)intValue;
		}

		/// <summary>
		/// With isUnsigned the bits are shifted as a uint, so zeros come in from the left: -8
		/// (0xFFFFFFF8) &gt;&gt; 1 gives 0x7FFFFFFC. The signed path copies the sign bit and gives
		/// -4.
		/// </summary>
		public static StackValue ShiftRightUnsigned(StackValue left, StackValue right, bool isUnsigned)
		{
			if (isUnsigned)
			{
				uint unsignedValue = left.AsUInt32();
				int unsignedShift = right.AsInt32();
				return new Int32Value((int)(unsignedValue >> (unsignedShift & 0x1F)));
			}
			int value = left.AsInt32();
			int shift = right.AsInt32();
			int result = value >> (shift & 0x1F);
			return new Int32Value(result);
		}

		public override object GetBoxedValue()
		{
			return intValue;
		}

		public override int AsInt32()
		{
			return intValue;
		}

		public override UIntPtr AsNativeUInt()
		{
			return new UIntPtr((uint)intValue);
		}

		/// <summary>
		/// A zero divisor throws DivideByZeroException on both paths. The unsigned path reads -1 as
		/// 4294967295, so -1 % 10 gives 5 there and -1 on the signed path.
		/// </summary>
		public static StackValue Remainder(StackValue left, StackValue right, bool isUnsigned)
		{
			if (isUnsigned)
			{
				uint unsignedLeft = left.AsUInt32();
				uint unsignedRight = right.AsUInt32();
				int unsignedResult = (int)(unsignedLeft % unsignedRight);
				return new Int32Value(unsignedResult);
			}
			int leftValue = left.AsInt32();
			int rightValue = right.AsInt32();
			int result = leftValue % rightValue;
			return new Int32Value(result);
		}

		public override char AsChar()
		{
			return (char)intValue;
		}

		/// <summary>
		/// With checkOverflow, a result outside the chosen range throws OverflowException. Unsigned
		/// 1 - 2 throws, while the unchecked form stores 0xFFFFFFFF, which reads back as -1.
		/// </summary>
		public static StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			if (!isUnsigned)
			{
				int leftValue = left.AsInt32();
				int rightValue = right.AsInt32();
				int result;
				if (checkOverflow)
				{
					result = checked(leftValue - rightValue);
				}
				else
				{
					result = leftValue - rightValue;
				}
				return new Int32Value(result);
			}
			uint unsignedLeft = left.AsUInt32();
			uint unsignedRight = right.AsUInt32();
			uint difference;
			if (checkOverflow)
			{
				difference = checked(unsignedLeft - unsignedRight);
			}
			else
			{
				difference = unsignedLeft - unsignedRight;
			}
			return new Int32Value((int)difference);
		}

		/// <summary>
		/// Only compares the operands and returns 4 when they are equal, 2 when left is smaller and
		/// 8 when left is larger. No difference is computed. The unsigned path orders -1 above 0,
		/// so (-1, 0) gives 8 there and 2 on the signed path.
		/// </summary>
		public static StackValue AbsoluteDifference(StackValue left, StackValue right, bool isUnsigned)
		{
			int result;
			if (isUnsigned)
			{
				uint unsignedLeft = left.AsUInt32();
				uint unsignedRight = right.AsUInt32();
				if (unsignedLeft == unsignedRight)
				{
					result = 4;
				}
				else if (unsignedLeft <= unsignedRight)
				{
					result = 2;
				}
				else
				{
					result = 8;
				}
			}
			else
			{
				int leftValue = left.AsInt32();
				int rightValue = right.AsInt32();
				if (leftValue == rightValue)
				{
					result = 4;
				}
				else if (leftValue <= rightValue)
				{
					result = 2;
				}
				else
				{
					result = 8;
				}
			}
			return new Int32Value(result);
		}

		/// <summary>
		/// Unsigned checked addition throws when the true sum passes uint.MaxValue: -1 read as
		/// 0xFFFFFFFF plus 1 throws, while the unchecked form wraps to 0.
		/// </summary>
		public static StackValue Add(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			if (isUnsigned)
			{
				uint unsignedLeft = left.AsUInt32();
				uint unsignedRight = right.AsUInt32();
				uint sum;
				if (!checkOverflow)
				{
					sum = unsignedLeft + unsignedRight;
				}
				else
				{
					sum = checked(unsignedLeft + unsignedRight);
				}
				return new Int32Value((int)sum);
			}
			int leftValue = left.AsInt32();
			int rightValue = right.AsInt32();
			int result;
			if (!checkOverflow)
			{
				result = leftValue + rightValue;
			}
			else
			{
				result = checked(leftValue + rightValue);
			}
			return new Int32Value(result);
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Int32;
		}

		/// <summary>
		/// A zero divisor throws DivideByZeroException. An unsigned quotient above int.MaxValue is
		/// stored as a negative int by the final cast.
		/// </summary>
		public static StackValue Divide(StackValue left, StackValue right, bool isUnsigned)
		{
			int result;
			if (isUnsigned)
			{
				uint unsignedLeft = left.AsUInt32();
				uint unsignedRight = right.AsUInt32();
				result = (int)(unsignedLeft / unsignedRight);
			}
			else
			{
				int leftValue = left.AsInt32();
				int rightValue = right.AsInt32();
				result = leftValue / rightValue;
			}
			return new Int32Value(result);
		}

		/// <summary>
		/// Reinterprets the bits rather than converting the value, so -1 becomes 4294967295.
		/// </summary>
		public override StackValue Promote()
		{
			return new UInt32Value((uint)intValue);
		}

		/// <summary>
		/// Convert.ToInt32 rejects out-of-range input, so a long of 2147483648 throws
		/// OverflowException instead of being truncated.
		/// </summary>
		public override void SetValue(object o)
		{
			int value = Convert.ToInt32(o);
			intValue = value;
		}

		public override sbyte AsSByte()
		{
			return (sbyte)intValue;
		}

		public override ushort AsUInt16()
		{
			return (ushort)intValue;
		}

		public override IntPtr AsNativeInt()
		{
			return new IntPtr(intValue);
		}

		public static StackValue Negate(StackValue value)
		{
			int operand = value.AsInt32();
			return new Int32Value(-operand);
		}

		public override StackValue Copy()
		{
			return new Int32Value(intValue);
		}

		public static StackValue BitwiseOr(StackValue left, StackValue right)
		{
			int leftValue = left.AsInt32();
			int rightValue = right.AsInt32();
			int result = leftValue | rightValue;
			return new Int32Value(result);
		}

		/// <summary>
		/// The unsigned path multiplies the uint readings of the operands. With checkOverflow,
		/// 65536 * 65536 throws, while the unchecked form keeps the low 32 bits, which are 0.
		/// </summary>
		public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			if (!isUnsigned)
			{
				int leftValue = left.AsInt32();
				int rightValue = right.AsInt32();
				int result;
				if (!checkOverflow)
				{
					result = leftValue * rightValue;
				}
				else
				{
					result = checked(leftValue * rightValue);
				}
				return new Int32Value(result);
			}
			uint unsignedLeft = left.AsUInt32();
			uint unsignedRight = right.AsUInt32();
			uint product;
			if (checkOverflow)
			{
				product = checked(unsignedLeft * unsignedRight);
			}
			else
			{
				product = unsignedLeft * unsignedRight;
			}
			return new Int32Value((int)product);
		}

		public override byte AsByte()
		{
			return (byte)intValue;
		}

		public static StackValue BitwiseAnd(StackValue left, StackValue right)
		{
			int leftValue = left.AsInt32();
			int rightValue = right.AsInt32();
			int result = leftValue & rightValue;
			return new Int32Value(result);
		}

		public override long AsInt64()
		{
			return intValue;
		}

		public override double AsDouble()
		{
			return intValue;
		}
	}

	private sealed partial class Int64Value : ComplexValue
	{
		/// <summary>
		/// Holds the signed 64-bit value. Unsigned operators read the same bits through AsUInt64.
		/// </summary>
		private long longValue;

		public static StackValue BitwiseOr(StackValue left, StackValue right)
		{
			long leftValue = left.AsInt64();
			long rightValue = right.AsInt64();
			return new Int64Value(leftValue | rightValue);
		}

		public override double AsDouble()
		{
			return longValue;
		}

		public override uint AsUInt32()
		{
			return (uint)longValue;
		}

		/// <summary>
		/// A zero divisor throws DivideByZeroException. The unsigned path treats -2 as
		/// 18446744073709551614, so dividing it by 2 gives 9223372036854775807.
		/// </summary>
		public static StackValue Divide(StackValue left, StackValue right, bool isUnsigned)
		{
			if (isUnsigned)
			{
				ulong unsignedLeft = left.AsUInt64();
				ulong unsignedRight = right.AsUInt64();
				return new Int64Value((long)(unsignedLeft / unsignedRight));
			}
			long leftValue = left.AsInt64();
			long rightValue = right.AsInt64();
			return new Int64Value(leftValue / rightValue);
		}

		/// <summary>
		/// On a 4-byte platform the value is cut to its low 32 bits before the IntPtr is built, so
		/// 0x100000005 becomes 5. On 8-byte platforms it is kept whole.
		/// </summary>
		public override IntPtr AsNativeInt()
		{
			int size = IntPtr.Size;
			long value;
			if (size != 4)
			{
				value = longValue;
			}
			else
			{
				value = (int)longValue;
			}
			return new IntPtr(value);
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Int64;
		}

		/// <summary>
		/// Applies the same 4/2/8 comparison codes as Int32Value.AbsoluteDifference to 64-bit
		/// operands. The code is returned as an Int32Value rather than an Int64Value.
		/// </summary>
		public static StackValue SelectOrdered(StackValue left, StackValue right, bool isUnsigned)
		{
			int result;
			if (isUnsigned)
			{
				ulong unsignedLeft = left.AsUInt64();
				ulong unsignedRight = right.AsUInt64();
				if (unsignedLeft == unsignedRight)
				{
					result = 4;
				}
				else if (unsignedLeft <= unsignedRight)
				{
					result = 2;
				}
				else
				{
					result = 8;
				}
			}
			else
			{
				long leftValue = left.AsInt64();
				long rightValue = right.AsInt64();
				if (leftValue == rightValue)
				{
					result = 4;
				}
				else if (leftValue <= rightValue)
				{
					result = 2;
				}
				else
				{
					result = 8;
				}
			}
			return new Int32Value(result);
		}

		/// <summary>
		/// Both paths fill one long. An unsigned sum above long.MaxValue passes the unsigned
		/// overflow check and is then stored as a negative long by the final cast.
		/// </summary>
		public static StackValue Add(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			long result;
			if (isUnsigned)
			{
				ulong unsignedLeft = left.AsUInt64();
				ulong unsignedRight = right.AsUInt64();
				ulong sum;
				if (!checkOverflow)
				{
					sum = unsignedLeft + unsignedRight;
				}
				else
				{
					sum = checked(unsignedLeft + unsignedRight);
				}
				result = (long)sum;
			}
			else
			{
				long leftValue = left.AsInt64();
				long rightValue = right.AsInt64();
				if (!checkOverflow)
				{
					result = leftValue + rightValue;
				}
				else
				{
					result = checked(leftValue + rightValue);
				}
			}
			return new Int64Value(result);
		}

		public override Type GetValueType()
		{
			return typeof(long);
		}

		public override object GetBoxedValue()
		{
			return longValue;
		}

		public override ulong AsUInt64()
		{
			return (ulong)longValue;
		}

		public override float AsSingle()
		{
			return longValue;
		}

		/// <summary>
		/// Goes through AsNativeInt, so on a 4-byte platform the pointer holds only the low 32
		/// bits.
		/// </summary>
		public override unsafe void* AsPointer()
		{
			IntPtr intPtr = AsNativeInt();
			return intPtr.ToPointer();
		}

		public static StackValue BitwiseXor(StackValue left, StackValue right)
		{
			long leftValue = left.AsInt64();
			long rightValue = right.AsInt64();
			long result = leftValue ^ rightValue;
			return new Int64Value(result);
		}

		public override byte AsByte()
		{
			return (byte)longValue;
		}

		/// <summary>
		/// The count is masked to six bits, so a shift by 65 acts as a shift by 1. Unsigned shifts
		/// fill with zeros, and signed shifts copy the sign bit.
		/// </summary>
		public static StackValue ShiftRight(StackValue left, StackValue right, bool isUnsigned)
		{
			if (isUnsigned)
			{
				ulong unsignedValue = left.AsUInt64();
				int unsignedShift = right.AsInt32();
				return new Int64Value((long)(unsignedValue >> (unsignedShift & 0x3F)));
			}
			long value = left.AsInt64();
			int shift = right.AsInt32();
			return new Int64Value(value >> (shift & 0x3F));
		}
	}
}
