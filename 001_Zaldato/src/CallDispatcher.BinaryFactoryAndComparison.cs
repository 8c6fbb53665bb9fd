/*
 * Wraps a 32-bit int, a 64-bit long and a float in AccessorBase subclasses that serve as
 * StackValue operands, each converting its stored number to other primitive types when asked. The
 * static helpers take one or two StackValue operands and read them through AsInt32/AsUInt32 or
 * AsInt64/AsUInt64. They compute the result and return a newly allocated value, so the operands
 * themselves are left unchanged. The unsigned flag decides which accessor reads the bits, so the
 * same bit pattern can compare or divide differently. The checkOverflow flag moves add, subtract
 * and multiply into a checked context that throws OverflowException. The comparison helpers of
 * both widths return an int-backed BinaryFactory holding 4, 1 or 64.
 */
using System;

public partial class CallDispatcher
{
    private sealed partial class BinaryFactory : AccessorBase
    {
        /// <summary>
        /// The narrowing casts here and in the other As* overrides are explicit, so outside a
        /// checked context they keep only the low bits of the stored int; for example, 65601
        /// (0x10041) becomes 'A' (0x41).
        /// </summary>
        public override char AsChar()
        {
            return (char)intValue;
        }

        /// <summary>
        /// Yields 4 when the operands are equal, 1 when left is smaller and 64 when left is larger,
        /// under the chosen signedness. With left -1 and right 1, the signed branch gives 1, but
        /// the unsigned branch reads left as 4294967295 and gives 64.
        /// </summary>
        public static StackValue SelectInt32(StackValue left, StackValue right, bool unsigned)
        {
            int result;
            if (unsigned)
            {
                uint leftValue = left.AsUInt32();
                uint rightValue = right.AsUInt32();
                if (leftValue == rightValue)
                {
                    result = 4;
                }
                else
                {
                    result = leftValue < rightValue ? 1 : 64;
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
                else
                {
                    result = leftValue < rightValue ? 1 : 64;
                }
            }
            return new BinaryFactory(result);
        }

        public override sbyte AsSByte()
        {
            return (sbyte)intValue;
        }

        public override IntPtr ToIntPtr()
        {
            return new IntPtr(intValue);
        }

        public override byte AsByte()
        {
            return (byte)intValue;
        }

        /// <summary>
        /// Casting through uint first zero-extends rather than sign-extends, so a stored -1 comes
        /// back as 4294967295, not 18446744073709551615.
        /// </summary>
        public override ulong AsUInt64()
        {
            return (uint)intValue;
        }

        /// <summary>
        /// In the unsigned branch both operands are read as uint, so overflow means a carry past
        /// 4294967295. For example, 4294967295 + 1 throws when checkOverflow is set and wraps to 0
        /// otherwise. The signed branch instead throws for int.MaxValue + 1.
        /// </summary>
        public static StackValue AddInt32(StackValue left, StackValue right, bool checkOverflow, bool unsigned)
        {
            int result;
            if (unsigned)
            {
                uint leftValue = left.AsUInt32();
                uint rightValue = right.AsUInt32();
                uint sum;
                if (!checkOverflow)
                {
                    sum = leftValue + rightValue;
                }
                else
                {
                    sum = checked(leftValue + rightValue);
                }
                // The uint sum is stored back as int bits; outside a checked context 3000000000 is
                // kept as -1294967296 and reads back unchanged through AsUInt32.
                result = (int)sum;
            }
            else
            {
                int leftValue = left.AsInt32();
                int rightValue = right.AsInt32();
                if (!checkOverflow)
                {
                    result = leftValue + rightValue;
                }
                else
                {
                    result = checked(leftValue + rightValue);
                }
            }
            return new BinaryFactory(result);
        }

        public override uint AsUInt32()
        {
            return (uint)intValue;
        }

        public static StackValue OrInt32(StackValue left, StackValue right)
        {
            int leftValue = left.AsInt32();
            int rightValue = right.AsInt32();
            return new BinaryFactory(leftValue | rightValue);
        }

        public override int AsInt32()
        {
            return intValue;
        }

        /// <summary>
        /// Only the low five bits of the shift count are used, so a count of 33 shifts by 1.
        /// Unsigned shifts bring in zeros while signed ones copy the sign bit: -8 shifted by 1
        /// gives 2147483644 unsigned but -4 signed.
        /// </summary>
        public static StackValue ShiftRightInt32(StackValue left, StackValue right, bool unsigned)
        {
            if (unsigned)
            {
                uint value = left.AsUInt32();
                int shift = right.AsInt32();
                uint shifted = value >> (shift & 31);
                return new BinaryFactory((int)shifted);
            }
            int signedValue = left.AsInt32();
            int signedShift = right.AsInt32();
            return new BinaryFactory(signedValue >> (signedShift & 31));
        }

        /// <summary>
        /// A zero divisor throws DivideByZeroException in either branch. Signed division truncates
        /// toward zero, so -7 / 2 gives -3, and int.MinValue / -1 throws OverflowException. The
        /// unsigned branch reads -7 as 4294967289 and gives 2147483644.
        /// </summary>
        public static StackValue DivideInt32(StackValue left, StackValue right, bool unsigned)
        {
            int result;
            if (unsigned)
            {
                uint dividend = left.AsUInt32();
                uint divisor = right.AsUInt32();
                result = (int)(dividend / divisor);
            }
            else
            {
                int dividend = left.AsInt32();
                int divisor = right.AsInt32();
                result = dividend / divisor;
            }
            return new BinaryFactory(result);
        }

        /// <summary>
        /// Returns a separate instance holding the same int.
        /// </summary>
        public override StackValue Copy()
        {
            return new BinaryFactory(intValue);
        }

        /// <summary>
        /// No unsigned variant is needed, because shifting zeros in from the right yields the same
        /// bits for either signedness; the count is masked to five bits as in ShiftRightInt32.
        /// </summary>
        public static StackValue ShiftLeftInt32(StackValue left, StackValue right)
        {
            int value = left.AsInt32();
            int shift = right.AsInt32();
            return new BinaryFactory(value << (shift & 31));
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Int32;
        }

        public override ushort AsUInt16()
        {
            return (ushort)intValue;
        }

        /// <summary>
        /// Mirrors AddInt32. Unsigned 0 - 1 wraps to 4294967295, stored as -1, or throws when
        /// checkOverflow is set. Signed int.MinValue - 1 throws only when checked.
        /// </summary>
        public static StackValue SubtractInt32(StackValue left, StackValue right, bool checkOverflow, bool unsigned)
        {
            int result;
            if (unsigned)
            {
                uint leftValue = left.AsUInt32();
                uint rightValue = right.AsUInt32();
                uint difference;
                if (!checkOverflow)
                {
                    difference = leftValue - rightValue;
                }
                else
                {
                    difference = checked(leftValue - rightValue);
                }
                result = (int)difference;
            }
            else
            {
                int leftValue = left.AsInt32();
                int rightValue = right.AsInt32();
                if (!checkOverflow)
                {
                    result = leftValue - rightValue;
                }
                else
                {
                    result = checked(leftValue - rightValue);
                }
            }
            return new BinaryFactory(result);
        }

        public BinaryFactory(int value)
        {
            intValue = value;
        }
    }

    /// <summary>
    /// Holds a 64-bit integer. Its static helpers follow the 32-bit ones but mask shift counts to
    /// six bits and return ComparisonOp results, except SelectInt64, which returns the int-backed
    /// comparison code.
    /// </summary>
    private sealed class ComparisonOp : AccessorBase
    {
        /// <summary>
        /// Changed after construction only by Assign.
        /// </summary>
        private long longValue;

        public override Type GetValueType()
        {
            return typeof(long);
        }

        public override StackValue Copy()
        {
            return new ComparisonOp(longValue);
        }

        public static StackValue AndInt64(StackValue left, StackValue right)
        {
            long leftValue = left.AsInt64();
            long rightValue = right.AsInt64();
            return new ComparisonOp(leftValue & rightValue);
        }

        /// <summary>
        /// On a 32-bit process it keeps only the low 32 bits, zero-extended, because the
        /// UIntPtr(ulong) constructor throws OverflowException there for values above
        /// uint.MaxValue. On 64-bit the bits are reinterpreted, so -1 becomes 0xFFFFFFFFFFFFFFFF.
        /// </summary>
        public override UIntPtr ToUIntPtr()
        {
            long value;
            if (UIntPtr.Size == 4)
            {
                value = (uint)longValue;
            }
            else
            {
                value = longValue;
            }
            return new UIntPtr((ulong)value);
        }

        /// <summary>
        /// Goes through ToIntPtr, so on a 32-bit process the pointer is built from the low 32 bits
        /// only.
        /// </summary>
        public override unsafe void* AsPointer()
        {
            IntPtr pointer = ToIntPtr();
            return pointer.ToPointer();
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Int64;
        }

        public override char AsChar()
        {
            return (char)longValue;
        }

        /// <summary>
        /// On 32-bit it truncates to int first, since the IntPtr(long) constructor throws
        /// OverflowException there for values outside the int range; for example, 4294967296
        /// becomes 0.
        /// </summary>
        public override IntPtr ToIntPtr()
        {
            long value;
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

        /// <summary>
        /// Unsigned 0 - 1 wraps to ulong.MaxValue, stored as -1, or throws OverflowException when
        /// checkOverflow is set.
        /// </summary>
        public static StackValue SubtractInt64(StackValue left, StackValue right, bool checkOverflow, bool unsigned)
        {
            long result;
            if (unsigned)
            {
                ulong leftValue = left.AsUInt64();
                ulong rightValue = right.AsUInt64();
                ulong difference;
                if (!checkOverflow)
                {
                    difference = leftValue - rightValue;
                }
                else
                {
                    difference = checked(leftValue - rightValue);
                }
                result = (long)difference;
            }
            else
            {
                long leftValue = left.AsInt64();
                long rightValue = right.AsInt64();
                if (!checkOverflow)
                {
                    result = leftValue - rightValue;
                }
                else
                {
                    result = checked(leftValue - rightValue);
                }
            }
            return new ComparisonOp(result);
        }

        /// <summary>
        /// The implicit long-to-float conversion rounds to 24 bits of precision, so 16777217
        /// becomes 16777216.
        /// </summary>
        public override float AsSingle()
        {
            return longValue;
        }

        public override bool AsBoolean()
        {
            return longValue != 0;
        }

        public override uint AsUInt32()
        {
            return (uint)longValue;
        }

        /// <summary>
        /// Negates without a checked block, so long.MinValue negates to itself instead of throwing.
        /// </summary>
        public static StackValue NegateInt64(StackValue value)
        {
            long operand = value.AsInt64();
            return new ComparisonOp(-operand);
        }

        public override long AsInt64()
        {
            return longValue;
        }

        public override int AsInt32()
        {
            return (int)longValue;
        }

        /// <summary>
        /// Uses the same 4/1/64 codes as SelectInt32 but for 64-bit operands, and returns an
        /// int-backed BinaryFactory rather than a ComparisonOp. In the signed branch, &lt;= behaves
        /// as &lt; because equality is already handled above.
        /// </summary>
        public static StackValue SelectInt64(StackValue left, StackValue right, bool unsigned)
        {
            int result;
            if (unsigned)
            {
                ulong leftValue = left.AsUInt64();
                ulong rightValue = right.AsUInt64();
                if (leftValue == rightValue)
                {
                    result = 4;
                }
                else
                {
                    result = leftValue > rightValue ? 64 : 1;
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
                else
                {
                    result = leftValue <= rightValue ? 1 : 64;
                }
            }
            return new BinaryFactory(result);
        }

        public static StackValue ComplementInt64(StackValue value)
        {
            return new ComparisonOp(~value.AsInt64());
        }

        public override byte AsByte()
        {
            return (byte)longValue;
        }

        public static StackValue XorInt64(StackValue left, StackValue right)
        {
            long leftValue = left.AsInt64();
            long rightValue = right.AsInt64();
            return new ComparisonOp(leftValue ^ rightValue);
        }

        /// <summary>
        /// A zero divisor throws DivideByZeroException, and signed long.MinValue / -1 throws
        /// OverflowException.
        /// </summary>
        public static StackValue DivideInt64(StackValue left, StackValue right, bool unsigned)
        {
            long result;
            if (unsigned)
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
            return new ComparisonOp(result);
        }

        /// <summary>
        /// Convert.ToInt64 rounds fractional doubles to the nearest even integer (2.5 gives 2, 3.5
        /// gives 4) and returns 0 for null. It throws for values it cannot convert or that fall
        /// outside the long range.
        /// </summary>
        public override void Assign(object value)
        {
            longValue = Convert.ToInt64(value);
        }

        /// <summary>
        /// In the signed branch the remainder takes the sign of the dividend, so -7 % 3 gives -1.
        /// The unsigned branch reads -7 as 18446744073709551609, which is divisible by 3, and gives
        /// 0. A zero divisor throws in both branches.
        /// </summary>
        public static StackValue RemainderInt64(StackValue left, StackValue right, bool unsigned)
        {
            if (unsigned)
            {
                ulong dividend = left.AsUInt64();
                ulong divisor = right.AsUInt64();
                return new ComparisonOp((long)(dividend % divisor));
            }
            long signedDividend = left.AsInt64();
            long signedDivisor = right.AsInt64();
            return new ComparisonOp(signedDividend % signedDivisor);
        }

        /// <summary>
        /// Only the low six bits of the count are used, so a shift of 65 acts as a shift of 1.
        /// </summary>
        public static StackValue ShiftLeftInt64(StackValue left, StackValue right)
        {
            long value = left.AsInt64();
            int shift = right.AsInt32();
            return new ComparisonOp(value << (shift & 63));
        }

        public override ushort AsUInt16()
        {
            return (ushort)longValue;
        }

        public static StackValue AddInt64(StackValue left, StackValue right, bool checkOverflow, bool unsigned)
        {
            long result;
            if (unsigned)
            {
                ulong leftValue = left.AsUInt64();
                ulong rightValue = right.AsUInt64();
                ulong sum;
                if (!checkOverflow)
                {
                    sum = leftValue + rightValue;
                }
                else
                {
                    sum = checked(leftValue + rightValue);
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
            return new ComparisonOp(result);
        }

        public override ulong AsUInt64()
        {
            return (ulong)longValue;
        }

        public override short AsInt16()
        {
            return (short)longValue;
        }

        public static StackValue OrInt64(StackValue left, StackValue right)
        {
            long leftValue = left.AsInt64();
            long rightValue = right.AsInt64();
            return new ComparisonOp(leftValue | rightValue);
        }

        public override double AsDouble()
        {
            return longValue;
        }

        /// <summary>
        /// Unsigned checked multiplication throws once the product exceeds ulong.MaxValue; for
        /// example, 4294967296 * 4294967296 throws. Unchecked, the same product wraps to 0.
        /// </summary>
        public static StackValue MultiplyInt64(StackValue left, StackValue right, bool checkOverflow, bool unsigned)
        {
            long result;
            if (unsigned)
            {
                ulong leftValue = left.AsUInt64();
                ulong rightValue = right.AsUInt64();
                ulong product;
                if (!checkOverflow)
                {
                    product = leftValue * rightValue;
                }
                else
                {
                    product = checked(leftValue * rightValue);
                }
                result = (long)product;
            }
            else
            {
                long leftValue = left.AsInt64();
                long rightValue = right.AsInt64();
                if (!checkOverflow)
                {
                    result = leftValue * rightValue;
                }
                else
                {
                    result = checked(leftValue * rightValue);
                }
            }
            return new ComparisonOp(result);
        }

        /// <summary>
        /// Returns a UInt64Node holding the same 64 bits reinterpreted as ulong, so -1 becomes
        /// 18446744073709551615.
        /// </summary>
        public override StackValue Unwrap()
        {
            return new UInt64Node((ulong)longValue);
        }

        /// <summary>
        /// Returns the long boxed as an object.
        /// </summary>
        public override object GetRawValue()
        {
            return longValue;
        }

        /// <summary>
        /// Unsigned shifts fill with zeros and signed ones with the sign bit. For example, -8
        /// shifted by 1 gives 9223372036854775804 unsigned but -4 signed.
        /// </summary>
        public static StackValue ShiftRightInt64(StackValue left, StackValue right, bool unsigned)
        {
            if (unsigned)
            {
                ulong value = left.AsUInt64();
                int shift = right.AsInt32();
                return new ComparisonOp((long)(value >> (shift & 63)));
            }
            long signedValue = left.AsInt64();
            int signedShift = right.AsInt32();
            return new ComparisonOp(signedValue >> (signedShift & 63));
        }

        public override sbyte AsSByte()
        {
            return (sbyte)longValue;
        }

        public ComparisonOp(long value)
        {
            longValue = value;
        }
    }

    private sealed partial class SingleValue : AccessorBase
    {
        private float singleValue;

        /// <summary>
        /// Converts through ushort, so the fractional part is dropped first; 65.9f yields 'A'.
        /// </summary>
        public override char AsChar()
        {
            return (char)(ushort)singleValue;
        }

        /// <summary>
        /// Branches on IntPtr.Size while building a UIntPtr; the two sizes match in any one
        /// process. On 32-bit the float goes to uint so the UIntPtr(ulong) constructor cannot
        /// throw. Fractions truncate toward zero, so 3.7f gives 3.
        /// </summary>
        public override UIntPtr ToUIntPtr()
        {
            ulong value;
            if (IntPtr.Size == 4)
            {
                value = (uint)singleValue;
            }
            else
            {
                value = (ulong)singleValue;
            }
            return new UIntPtr(value);
        }

        /// <summary>
        /// Convert.ToBoolean treats any nonzero float as true, so 0.5f gives true, whereas
        /// truncating it to an integer first would give 0.
        /// </summary>
        public override bool AsBoolean()
        {
            return Convert.ToBoolean(singleValue);
        }
    }
}
