/*
 * Typed stack-value classes for 32-bit integers, 64-bit integers and single-precision floats, each
 * derived from AccessorBase and holding one primitive field that the overrides convert to other
 * primitive types. The static helpers read their operands only through the virtual As* accessors,
 * so either operand may be any StackValue subclass. They then compute in signed or unsigned form
 * as the isUnsigned flag selects, and always return a new value object rather than changing an
 * operand. Unsigned results are stored back as signed bits, and comparisons always produce an
 * Int32Value holding 2, 1 or 32.
 */
using System;

public partial class Accessors
{
	private sealed partial class Int32Value : AccessorBase
	{
		/// <summary>
		/// Only the addition sits inside checked, so with checkOverflow 0xFFFFFFFF + 1 throws
		/// OverflowException, while without it the sum wraps to 0.
		/// </summary>
		public static StackValue AddInt32(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			int result;
			if (isUnsigned)
			{
				uint leftValue = left.AsUInt32();
				uint rightValue = right.AsUInt32();
				uint sum = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
				// Keeps the unsigned bit pattern in the signed field, so 3,000,000,000 is stored
				// as -1,294,967,296.
				result = (int)sum;
			}
			else
			{
				int leftValue = left.AsInt32();
				int rightValue = right.AsInt32();
				result = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
			}
			return new Int32Value(result);
		}

		public override IntPtr ToIntPtr()
		{
			return new IntPtr(intValue);
		}

		public override void SetValue(object value)
		{
			intValue = Convert.ToInt32(value);
		}

		public override StackValue Clone()
		{
			return new Int32Value(intValue);
		}

		public override int AsInt32()
		{
			return intValue;
		}

		/// <summary>
		/// Same scheme as AddInt32, and it also handles the signed case: unsigned 1 - 2 wraps to
		/// 0xFFFFFFFF, or throws when checkOverflow is set.
		/// </summary>
		public static StackValue SubtractUInt32(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			int result;
			if (isUnsigned)
			{
				uint leftValue = left.AsUInt32();
				uint rightValue = right.AsUInt32();
				uint difference = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
				result = (int)difference;
			}
			else
			{
				int leftValue = left.AsInt32();
				int rightValue = right.AsInt32();
				result = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
			}
			return new Int32Value(result);
		}

		/// <summary>
		/// A zero divisor throws DivideByZeroException in either branch. Signedness changes the
		/// result: -7 % 3 is -1 signed, but unsigned 0xFFFFFFF9 % 3 is 0.
		/// </summary>
		public static StackValue RemainderInt32(StackValue left, StackValue right, bool isUnsigned)
		{
			if (isUnsigned)
			{
				uint leftValue = left.AsUInt32();
				uint rightValue = right.AsUInt32();
				return new Int32Value((int)(leftValue % rightValue));
			}
			int dividend = left.AsInt32();
			int divisor = right.AsInt32();
			return new Int32Value(dividend % divisor);
		}

		public static StackValue AndInt32(StackValue left, StackValue right)
		{
			int leftValue = left.AsInt32();
			int rightValue = right.AsInt32();
			return new Int32Value(leftValue & rightValue);
		}

		public static StackValue ShiftLeftInt32(StackValue value, StackValue count)
		{
			int number = value.AsInt32();
			// Only the low five bits of the count are used, so a count of 33 shifts by 1, matching
			// C#'s own rule for int shifts.
			int shift = count.AsInt32() & 31;
			return new Int32Value(number << shift);
		}

		public override sbyte AsSByte()
		{
			return (sbyte)intValue;
		}

		public override object ToObject()
		{
			return intValue;
		}

		public override short AsInt16()
		{
			return (short)intValue;
		}

		/// <summary>
		/// Maps equal to 2, less to 1 and greater to 32. Signedness matters: for -1 and 1 the
		/// signed branch yields 1, but unsigned -1 is 0xFFFFFFFF, so the result is 32.
		/// </summary>
		public static StackValue CompareUInt32(StackValue left, StackValue right, bool isUnsigned)
		{
			int result;
			if (isUnsigned)
			{
				uint leftValue = left.AsUInt32();
				uint rightValue = right.AsUInt32();
				if (leftValue == rightValue)
				{
					result = 2;
				}
				else if (leftValue < rightValue)
				{
					result = 1;
				}
				else
				{
					result = 32;
				}
			}
			else
			{
				int leftValue = left.AsInt32();
				int rightValue = right.AsInt32();
				if (leftValue == rightValue)
				{
					result = 2;
				}
				else if (leftValue < rightValue)
				{
					result = 1;
				}
				else
				{
					result = 32;
				}
			}
			return new Int32Value(result);
		}

		public override char AsChar()
		{
			return (char)intValue;
		}

		public override ushort AsUInt16()
		{
			return (ushort)intValue;
		}

		public override double AsDouble()
		{
			return intValue;
		}

		public static StackValue XorInt32(StackValue left, StackValue right)
		{
			int leftValue = left.AsInt32();
			int rightValue = right.AsInt32();
			return new Int32Value(leftValue ^ rightValue);
		}

		/// <summary>
		/// Gives the same 32 bits re-typed as unsigned, so -1 becomes 4,294,967,295.
		/// </summary>
		public override StackValue Identity()
		{
			return new UInt32Value((uint)intValue);
		}

		public override bool AsBoolean()
		{
			return intValue != 0;
		}

		public Int32Value(int value)
		{
			intValue = value;
		}
	}

	/// <summary>
	/// Holds a 64-bit signed integer; the unsigned helpers share this class and keep their results
	/// as reinterpreted signed bits.
	/// </summary>
	private sealed class Int64Value : AccessorBase
	{
		private long longValue;

		/// <summary>
		/// Large values lose precision in float: 16,777,217 converts to 16,777,216.
		/// </summary>
		public override float AsSingle()
		{
			return longValue;
		}

		public override StackValue Identity()
		{
			return new UInt64Value((ulong)longValue);
		}

		public override long AsInt64()
		{
			return longValue;
		}

		public static StackValue NegateInt64(StackValue operand)
		{
			return new Int64Value(-operand.AsInt64());
		}

		public override void SetValue(object value)
		{
			longValue = Convert.ToInt64(value);
		}

		public override ushort AsUInt16()
		{
			return (ushort)longValue;
		}

		/// <summary>
		/// On a 4-byte platform only the low 32 bits survive, so 0x1_0000_0005 becomes 5.
		/// </summary>
		public override UIntPtr AsNativeInt()
		{
			if (UIntPtr.Size == 4)
			{
				return new UIntPtr((ulong)(uint)longValue);
			}
			return new UIntPtr((ulong)longValue);
		}

		/// <summary>
		/// Checked only around the multiplication; the cast of an unsigned product back to long
		/// keeps its bits.
		/// </summary>
		public static StackValue MultiplyInt64(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			long result;
			if (isUnsigned)
			{
				ulong leftValue = left.AsUInt64();
				ulong rightValue = right.AsUInt64();
				ulong product = checkOverflow ? checked(leftValue * rightValue) : leftValue * rightValue;
				result = (long)product;
			}
			else
			{
				long leftValue = left.AsInt64();
				long rightValue = right.AsInt64();
				result = checkOverflow ? checked(leftValue * rightValue) : leftValue * rightValue;
			}
			return new Int64Value(result);
		}

		public static StackValue OnesComplementInt64(StackValue operand)
		{
			return new Int64Value(~operand.AsInt64());
		}

		public static StackValue AddInt64(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			long result;
			if (isUnsigned)
			{
				ulong leftValue = left.AsUInt64();
				ulong rightValue = right.AsUInt64();
				ulong sum = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
				result = (long)sum;
			}
			else
			{
				long leftValue = left.AsInt64();
				long rightValue = right.AsInt64();
				result = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
			}
			return new Int64Value(result);
		}

		public override double AsDouble()
		{
			return longValue;
		}

		public override short AsInt16()
		{
			return (short)longValue;
		}

		public override StackValue Clone()
		{
			return new Int64Value(longValue);
		}

		/// <summary>
		/// The count is masked to six bits, so 65 shifts by 1. The unsigned branch fills with
		/// zeros, so -8 becomes 0x7FFFFFFFFFFFFFFC; the signed branch keeps the sign, so -8 becomes
		/// -4.
		/// </summary>
		public static StackValue ShiftRightInt64(StackValue value, StackValue count, bool isUnsigned)
		{
			int shift = count.AsInt32() & 63;
			if (isUnsigned)
			{
				ulong number = value.AsUInt64();
				return new Int64Value((long)(number >> shift));
			}
			long signedNumber = value.AsInt64();
			return new Int64Value(signedNumber >> shift);
		}

		public override int AsInt32()
		{
			return (int)longValue;
		}

		public static StackValue AndInt64(StackValue left, StackValue right)
		{
			long leftValue = left.AsInt64();
			long rightValue = right.AsInt64();
			return new Int64Value(leftValue & rightValue);
		}

		public static StackValue SubtractInt64(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			long result;
			if (isUnsigned)
			{
				ulong leftValue = left.AsUInt64();
				ulong rightValue = right.AsUInt64();
				ulong difference = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
				result = (long)difference;
			}
			else
			{
				long leftValue = left.AsInt64();
				long rightValue = right.AsInt64();
				result = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
			}
			return new Int64Value(result);
		}

		public override ulong AsUInt64()
		{
			return (ulong)longValue;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Int64;
		}

		public override bool AsBoolean()
		{
			return longValue != 0;
		}

		/// <summary>
		/// A zero divisor throws DivideByZeroException. Unsigned division of 0xFFFFFFFFFFFFFFFF by
		/// 2 gives 0x7FFFFFFFFFFFFFFF, while signed -1 / 2 gives 0.
		/// </summary>
		public static StackValue DivideInt64(StackValue left, StackValue right, bool isUnsigned)
		{
			long result;
			if (isUnsigned)
			{
				ulong dividend = left.AsUInt64();
				ulong divisor = right.AsUInt64();
				result = (long)(dividend / divisor);
			}
			else
			{
				long dividend = left.AsInt64();
				long divisor = right.AsInt64();
				result = dividend / divisor;
			}
			return new Int64Value(result);
		}

		public override uint AsUInt32()
		{
			return (uint)longValue;
		}

		public override byte AsByte()
		{
			return (byte)longValue;
		}

		public override IntPtr ToIntPtr()
		{
			// The IntPtr(long) constructor throws OverflowException on 32-bit platforms when the
			// value is out of range, so the value is truncated to int first, keeping its low 32
			// bits.
			if (IntPtr.Size == 4)
			{
				return new IntPtr((long)(int)longValue);
			}
			return new IntPtr(longValue);
		}

		/// <summary>
		/// Like RemainderInt32 but with 64-bit operands; a zero divisor throws in either branch.
		/// </summary>
		public static StackValue RemainderInt64(StackValue left, StackValue right, bool isUnsigned)
		{
			if (isUnsigned)
			{
				ulong dividend = left.AsUInt64();
				ulong divisor = right.AsUInt64();
				return new Int64Value((long)(dividend % divisor));
			}
			long signedDividend = left.AsInt64();
			long signedDivisor = right.AsInt64();
			return new Int64Value(signedDividend % signedDivisor);
		}

		public static StackValue OrInt64(StackValue left, StackValue right)
		{
			long leftValue = left.AsInt64();
			long rightValue = right.AsInt64();
			return new Int64Value(leftValue | rightValue);
		}

		public override object ToObject()
		{
			return longValue;
		}

		public static StackValue XorInt64(StackValue left, StackValue right)
		{
			long leftValue = left.AsInt64();
			long rightValue = right.AsInt64();
			return new Int64Value(leftValue ^ rightValue);
		}

		public override char AsChar()
		{
			return (char)longValue;
		}

		public static StackValue ShiftLeftInt64(StackValue value, StackValue count)
		{
			long number = value.AsInt64();
			int shift = count.AsInt32() & 63;
			return new Int64Value(number << shift);
		}

		/// <summary>
		/// Uses the same 2, 1 and 32 codes as the 32-bit comparison, and its result is an
		/// Int32Value, not an Int64Value.
		/// </summary>
		public static StackValue CompareInt64(StackValue left, StackValue right, bool isUnsigned)
		{
			int result;
			if (isUnsigned)
			{
				ulong leftValue = left.AsUInt64();
				ulong rightValue = right.AsUInt64();
				if (leftValue == rightValue)
				{
					result = 2;
				}
				else if (leftValue < rightValue)
				{
					result = 1;
				}
				else
				{
					result = 32;
				}
			}
			else
			{
				long leftValue = left.AsInt64();
				long rightValue = right.AsInt64();
				if (leftValue == rightValue)
				{
					result = 2;
				}
				else if (leftValue < rightValue)
				{
					result = 1;
				}
				else
				{
					result = 32;
				}
			}
			return new Int32Value(result);
		}

		public override sbyte AsSByte()
		{
			return (sbyte)longValue;
		}

		/// <summary>
		/// Goes through ToIntPtr, so on a 32-bit platform the pointer is built from only the low 32
		/// bits of the value.
		/// </summary>
		public override unsafe void* AsPointer()
		{
			IntPtr pointer = ToIntPtr();
			return pointer.ToPointer();
		}

		public Int64Value(long value)
		{
			longValue = value;
		}
	}

	private sealed partial class SingleValue : AccessorBase
	{
		private float singleValue;

		public override sbyte AsSByte()
		{
			return (sbyte)singleValue;
		}

		public override void SetValue(object value)
		{
			singleValue = Convert.ToSingle(value);
		}

		/// <summary>
		/// Converts the float straight to an unsigned integer of the platform width, dropping any
		/// fraction: 3.9 becomes 3.
		/// </summary>
		public override UIntPtr AsNativeInt()
		{
			if (IntPtr.Size == 4)
			{
				uint narrowValue = (uint)singleValue;
				return new UIntPtr(narrowValue);
			}
			return new UIntPtr((ulong)singleValue);
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Single;
		}

		/// <summary>
		/// The cast drops the fractional part, so 2.7 becomes 2 and -2.7 becomes -2.
		/// </summary>
		public override short AsInt16()
		{
			return (short)singleValue;
		}
	}
}
