/*
 * Implements arithmetic, comparison and conversion for wrapped 32-bit and 64-bit signed integers.
 * Each static operation reads its operands through ToInt32/ToUInt32 or ToInt64/ToUInt64, depending
 * on isUnsigned, and wraps the result in a new IntValue or LongValue. In unsigned mode the
 * operands are reinterpreted as unsigned and the result is cast back unchecked, so the stored
 * field keeps the same bits in a signed type. Overflow is checked only where a checkOverflow flag
 * asks for it, and the instance conversions mostly truncate or reinterpret unchecked. ToType is
 * the range-checked path, and Compare on either width returns its code as an IntValue.
 */
using System;

public partial class ValueAccessors
{
    private sealed partial class IntValue : AccessorBase
    {
        /// <summary>
        /// In unsigned mode, checking applies to the uint sum, so 0xFFFFFFFF + 1 throws
        /// OverflowException when checkOverflow is set and wraps to 0 otherwise. The result is then
        /// stored bit-for-bit as an int.
        /// </summary>
        public static ConvertibleValue Add(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                uint a = left.ToUInt32();
                uint b = right.ToUInt32();
                result = unchecked((int)(checkOverflow ? checked(a + b) : unchecked(a + b)));
            }
            else
            {
                int a = left.ToInt32();
                int b = right.ToInt32();
                result = checkOverflow ? checked(a + b) : unchecked(a + b);
            }
            return new IntValue(result);
        }

        public static ConvertibleValue Negate(ConvertibleValue value)
        {
            // Negation is unchecked, so int.MinValue negates to itself instead of throwing.
            return new IntValue(unchecked(-value.ToInt32()));
        }

        public override long ToInt64()
        {
            return intValue;
        }

        public override double ToDouble()
        {
            return intValue;
        }

        /// <summary>
        /// Converts with range checks, unlike the To* overrides. isUnsigned reads the stored bits
        /// as a uint first, so -1 counts as 4294967295, and a checked narrowing throws
        /// OverflowException when the value does not fit, e.g. signed 300 to Byte.
        /// </summary>
        public override object ToType(Type type, bool isUnsigned)
        {
            if (type == typeof(IntPtr))
            {
                // A 4-byte IntPtr only holds 32 bits, so the unsigned value must fit an int. On
                // 64-bit it is zero-extended, e.g. -1 becomes 4294967295.
                if (IntPtr.Size == 4)
                {
                    return new IntPtr(isUnsigned ? checked((int)(uint)intValue) : intValue);
                }
                return new IntPtr(isUnsigned ? (long)unchecked((uint)intValue) : intValue);
            }
            if (type == typeof(UIntPtr))
            {
                return new UIntPtr(isUnsigned ? unchecked((uint)intValue) : checked((uint)intValue));
            }
            switch (Type.GetTypeCode(type))
            {
                // Inside checked(...) the inner uint cast is also checked, so the unsigned
                // branches throw for a negative stored value as well as for one too large for the
                // target.
                case TypeCode.SByte:
                    return isUnsigned ? checked((sbyte)(uint)intValue) : checked((sbyte)intValue);
                case TypeCode.Byte:
                    return isUnsigned ? checked((byte)(uint)intValue) : checked((byte)intValue);
                case TypeCode.Int16:
                    return isUnsigned ? checked((short)(uint)intValue) : checked((short)intValue);
                case TypeCode.UInt16:
                    return isUnsigned ? checked((ushort)(uint)intValue) : checked((ushort)intValue);
                case TypeCode.Int32:
                    return isUnsigned ? checked((int)(uint)intValue) : intValue;
                case TypeCode.UInt32:
                    return isUnsigned ? unchecked((uint)intValue) : checked((uint)intValue);
                case TypeCode.Int64:
                    return isUnsigned ? (long)unchecked((uint)intValue) : intValue;
                case TypeCode.UInt64:
                    // Unsigned zero-extends the 32 bits. The signed branch throws
                    // OverflowException for negatives, e.g. -1, instead of yielding
                    // 0xFFFFFFFFFFFFFFFF.
                    return isUnsigned ? (ulong)unchecked((uint)intValue) : checked((ulong)intValue);
                case TypeCode.Double:
                    return isUnsigned ? (double)unchecked((uint)intValue) : intValue;
                case TypeCode.Single:
                    return isUnsigned ? (float)unchecked((uint)intValue) : intValue;
                default:
                    // Only the integer widths up to 64 bits, Single and Double are supported. Any
                    // other target type, such as Boolean, throws.
                    throw new ArgumentException();
            }
        }

        public override ConvertibleValue Unwrap()
        {
            // Reinterprets the same 32 bits as unsigned, e.g. -1 becomes UIntValue 4294967295.
            return new UIntValue(unchecked((uint)intValue));
        }

        /// <summary>
        /// Follows the same scheme as Add: the difference is checked only when checkOverflow is
        /// set, and in unsigned mode 0 - 1 either throws or wraps to 0xFFFFFFFF.
        /// </summary>
        public static ConvertibleValue Subtract(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                uint a = left.ToUInt32();
                uint b = right.ToUInt32();
                result = unchecked((int)(checkOverflow ? checked(a - b) : unchecked(a - b)));
            }
            else
            {
                int a = left.ToInt32();
                int b = right.ToInt32();
                result = checkOverflow ? checked(a - b) : unchecked(a - b);
            }
            return new IntValue(result);
        }

        /// <summary>
        /// A zero divisor throws DivideByZeroException in both modes. The signed branch also throws
        /// for int.MinValue / -1, while the unsigned branch treats -1 as 4294967295.
        /// </summary>
        public static ConvertibleValue Divide(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                uint a = left.ToUInt32();
                uint b = right.ToUInt32();
                result = unchecked((int)(a / b));
            }
            else
            {
                int a = left.ToInt32();
                int b = right.ToInt32();
                result = a / b;
            }
            return new IntValue(result);
        }

        /// <summary>
        /// Produces a flag code rather than -1/0/1: 4 for equal, 2 for less, 1 for greater. With -1
        /// and 1, signed mode gives 2 but unsigned mode gives 1, because -1 reads as 0xFFFFFFFF.
        /// </summary>
        public static ConvertibleValue Compare(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                uint a = left.ToUInt32();
                uint b = right.ToUInt32();
                result = a == b ? 4 : (a < b ? 2 : 1);
            }
            else
            {
                int a = left.ToInt32();
                int b = right.ToInt32();
                result = a == b ? 4 : (a < b ? 2 : 1);
            }
            return new IntValue(result);
        }

        public override IntPtr ToIntPtr()
        {
            // The int is sign-extended into the pointer, so -1 stays -1 on 64-bit.
            return new IntPtr(intValue);
        }

        public override void SetValue(object value)
        {
            // Convert.ToInt32 throws OverflowException for out-of-range input and rounds
            // fractional numbers to the nearest even integer, e.g. 2.5 gives 2.
            intValue = Convert.ToInt32(value);
        }

        public override short ToInt16()
        {
            // Keeps only the low 16 bits: 70000 becomes 4464.
            return unchecked((short)intValue);
        }

        public override ulong ToUInt64()
        {
            // Zero-extends, so -1 gives 4294967295, not ulong.MaxValue.
            return unchecked((uint)intValue);
        }

        public override bool ToBoolean()
        {
            return intValue != 0;
        }

        public override char ToChar()
        {
            // Truncates to the low 16 bits, like ToInt16.
            return unchecked((char)intValue);
        }

        public override UIntPtr ToUIntPtr()
        {
            return new UIntPtr(unchecked((uint)intValue));
        }

        public override object GetValue()
        {
            return intValue;
        }
    }

    private sealed partial class LongValue : AccessorBase
    {
        /// <summary>
        /// The wrapped 64-bit value. In this code only SetValue changes it after construction.
        /// </summary>
        private long longValue;

        public override ConvertibleValue Copy()
        {
            // Returns a separate instance, so a later SetValue on either copy leaves the other
            // unchanged.
            return new LongValue(longValue);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Int64;
        }

        public override long ToInt64()
        {
            return longValue;
        }

        public static ConvertibleValue Negate(ConvertibleValue value)
        {
            // Unchecked like IntValue.Negate: long.MinValue negates to itself.
            return new LongValue(unchecked(-value.ToInt64()));
        }

        public override IntPtr ToIntPtr()
        {
            long pointer;
            // On a 32-bit process only the low 32 bits survive and are sign-extended, e.g.
            // 0x1_0000_0001 gives 1. On 64-bit the value passes through unchanged.
            if (IntPtr.Size != 4)
            {
                pointer = longValue;
            }
            else
            {
                pointer = unchecked((int)longValue);
            }
            return new IntPtr(pointer);
        }

        /// <summary>
        /// Division by zero throws in both modes. In unsigned mode the quotient's bits are stored
        /// back unchecked as a long.
        /// </summary>
        public static ConvertibleValue Divide(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
        {
            long result;
            if (isUnsigned)
            {
                ulong a = left.ToUInt64();
                ulong b = right.ToUInt64();
                result = unchecked((long)(a / b));
            }
            else
            {
                long a = left.ToInt64();
                long b = right.ToInt64();
                result = a / b;
            }
            return new LongValue(result);
        }

        public static ConvertibleValue Add(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
        {
            long result;
            if (isUnsigned)
            {
                ulong a = left.ToUInt64();
                ulong b = right.ToUInt64();
                // The checked ulong addition throws on carry past 64 bits when checkOverflow is
                // set; otherwise the sum wraps.
                result = unchecked((long)(checkOverflow ? checked(a + b) : unchecked(a + b)));
            }
            else
            {
                long a = left.ToInt64();
                long b = right.ToInt64();
                result = checkOverflow ? checked(a + b) : unchecked(a + b);
            }
            return new LongValue(result);
        }

        public override sbyte ToSByte()
        {
            // Keeps the low 8 bits: 200 becomes -56.
            return unchecked((sbyte)longValue);
        }

        /// <summary>
        /// In signed mode the remainder takes the sign of the dividend, so -7 % 3 is -1. In
        /// unsigned mode both operands are read as ulong.
        /// </summary>
        public static ConvertibleValue Remainder(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong a = left.ToUInt64();
                ulong b = right.ToUInt64();
                return new LongValue(unchecked((long)(a % b)));
            }
            long dividend = left.ToInt64();
            long divisor = right.ToInt64();
            return new LongValue(dividend % divisor);
        }

        /// <summary>
        /// The bitwise operations ignore signedness, because AND, OR, XOR and NOT give the same
        /// bits either way.
        /// </summary>
        public static ConvertibleValue BitwiseOr(ConvertibleValue left, ConvertibleValue right)
        {
            long a = left.ToInt64();
            long b = right.ToInt64();
            return new LongValue(a | b);
        }

        public override double ToDouble()
        {
            // Values beyond 2^53 in magnitude round to the nearest representable double.
            return longValue;
        }

        public override uint ToUInt32()
        {
            return unchecked((uint)longValue);
        }

        public static ConvertibleValue Compare(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                ulong a = left.ToUInt64();
                ulong b = right.ToUInt64();
                // Uses the same 4/2/1 codes as IntValue.Compare and returns them as an IntValue,
                // not a LongValue.
                result = a == b ? 4 : (a < b ? 2 : 1);
            }
            else
            {
                long a = left.ToInt64();
                long b = right.ToInt64();
                result = a == b ? 4 : (a < b ? 2 : 1);
            }
            return new IntValue(result);
        }

        public override float ToSingle()
        {
            // Precision is lost above 2^24 in magnitude.
            return longValue;
        }

        public override char ToChar()
        {
            return unchecked((char)longValue);
        }

        public override byte ToByte()
        {
            return unchecked((byte)longValue);
        }

        public override ushort ToUInt16()
        {
            return unchecked((ushort)longValue);
        }

        public static ConvertibleValue Multiply(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
        {
            long result;
            if (isUnsigned)
            {
                ulong a = left.ToUInt64();
                ulong b = right.ToUInt64();
                // In unsigned mode the ulong product is checked only when checkOverflow is set.
                // Otherwise it keeps the low 64 bits, e.g. 2^32 * 2^32 gives 0.
                result = unchecked((long)(checkOverflow ? checked(a * b) : unchecked(a * b)));
            }
            else
            {
                long a = left.ToInt64();
                long b = right.ToInt64();
                result = checkOverflow ? checked(a * b) : unchecked(a * b);
            }
            return new LongValue(result);
        }

        public override bool ToBoolean()
        {
            return longValue != 0;
        }

        public override UIntPtr ToUIntPtr()
        {
            long pointer;
            // On a 32-bit process the low 32 bits are zero-extended, so the value always fits. On
            // 64-bit the bits are reinterpreted, so -1 becomes 0xFFFFFFFFFFFFFFFF.
            if (UIntPtr.Size != 4)
            {
                pointer = longValue;
            }
            else
            {
                pointer = unchecked((uint)longValue);
            }
            return new UIntPtr(unchecked((ulong)pointer));
        }

        public static ConvertibleValue BitwiseAnd(ConvertibleValue left, ConvertibleValue right)
        {
            long a = left.ToInt64();
            long b = right.ToInt64();
            return new LongValue(a & b);
        }

        public override ConvertibleValue Unwrap()
        {
            // Reinterprets the same 64 bits as unsigned, e.g. -1 becomes ulong.MaxValue.
            return new ULongValue(unchecked((ulong)longValue));
        }

        public override void SetValue(object value)
        {
            // Convert.ToInt64 applies the same overflow and rounding rules as Convert.ToInt32 in
            // IntValue.SetValue.
            longValue = Convert.ToInt64(value);
        }

        public static ConvertibleValue BitwiseXor(ConvertibleValue left, ConvertibleValue right)
        {
            long a = left.ToInt64();
            long b = right.ToInt64();
            return new LongValue(a ^ b);
        }

        public static ConvertibleValue BitwiseNot(ConvertibleValue value)
        {
            // Flips all 64 bits, so ~5 is -6.
            return new LongValue(~value.ToInt64());
        }
    }
}
