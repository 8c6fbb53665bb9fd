/*
 * Provides the arithmetic, bitwise, comparison and conversion behaviour for two number-holding
 * value classes: CompareResult wraps a 32-bit int and Int64Value wraps a 64-bit long. IValue
 * supplies default conversions that box the value through GetObject and hand it to Convert, while
 * the two sealed classes override most of them to cast their stored field directly. The static
 * operators take any IValue operands, read them as 32-bit or 64-bit numbers, and return a new
 * result object, so operands are never modified. An isUnsigned flag chooses whether operands are
 * read as uint/ulong or as int/long, and checkOverflow chooses between checked and wrapping
 * arithmetic. Comparisons of either width return a CompareResult holding one of three constants.
 */
using System;
using System.Reflection;

public partial class DynamicInvokeEmitter
{
    private abstract partial class IValue
    {
        /// <summary>
        /// These defaults go through GetObject and Convert, so an out-of-range value throws
        /// OverflowException, whereas the casts in the overrides below keep only the low bits.
        /// </summary>
        public virtual bool ToBoolean()
        {
            object value = GetObject();
            return Convert.ToBoolean(value);
        }

        public virtual double ToDouble()
        {
            return Convert.ToDouble(GetObject());
        }

        /// <summary>
        /// ConvertToType, ResolveType, GetTypeCode and ToEmptyValue have no usable default here and
        /// throw InvalidOperationException unless a subclass overrides them.
        /// </summary>
        public virtual object ConvertToType(Type targetType, bool isExplicit)
        {
            throw new InvalidOperationException();
        }

        public virtual Type ResolveType()
        {
            throw new InvalidOperationException();
        }

        public virtual void SetFieldValue(FieldInfo field, object value)
        {
            object target = GetObject();
            field.SetValue(target, value);
        }

        public virtual long ToInt64()
        {
            return Convert.ToInt64(GetObject());
        }

        public virtual float ToSingle()
        {
            return Convert.ToSingle(GetObject());
        }

        public virtual int ToInt32()
        {
            object value = GetObject();
            return Convert.ToInt32(value);
        }

        public virtual TypeCode GetTypeCode()
        {
            throw new InvalidOperationException();
        }

        public virtual ValueBase ToEmptyValue()
        {
            throw new InvalidOperationException();
        }

        public virtual sbyte ToSByte()
        {
            return Convert.ToSByte(GetObject());
        }

        public virtual ulong ToUInt64()
        {
            return Convert.ToUInt64(GetObject());
        }

        public virtual char ToChar()
        {
            return Convert.ToChar(GetObject());
        }
    }

    /// <summary>
    /// Gives subclasses TypeCode.Empty and an identity ToEmptyValue in place of the throwing IValue
    /// defaults; CompareResult replaces the type code with Int32.
    /// </summary>
    private abstract class ValueBase : IValue
    {
        public override TypeCode GetTypeCode()
        {
            return TypeCode.Empty;
        }

        public override ValueBase ToEmptyValue()
        {
            return this;
        }
    }

    private sealed partial class CompareResult : ValueBase
    {
        /// <summary>
        /// Compare in both classes returns exactly one of these three values, each a distinct power
        /// of two.
        /// </summary>
        public const int Less = 32;
        public const int Equal = 8;
        public const int Greater = 2;

        /// <summary>
        /// The only state; every conversion and GetObject derives from this field, and SetObject is
        /// the only shown member that changes it.
        /// </summary>
        private int intValue;

        public override IValue Clone()
        {
            return new CompareResult(intValue);
        }

        /// <summary>
        /// Widening through uint zero-extends, so -1 becomes 4294967295 rather than
        /// 18446744073709551615.
        /// </summary>
        public override ulong ToUInt64()
        {
            return (uint)intValue;
        }

        public override ushort ToUInt16()
        {
            return (ushort)intValue;
        }

        /// <summary>
        /// Each static operator reads its operands through ToInt32, so any IValue is accepted, and
        /// wraps the result in a fresh CompareResult.
        /// </summary>
        public static IValue BitwiseNot(IValue operand)
        {
            return new CompareResult(~operand.ToInt32());
        }

        public override double ToDouble()
        {
            return intValue;
        }

        public override char ToChar()
        {
            return (char)intValue;
        }

        public static IValue BitwiseXor(IValue left, IValue right)
        {
            return new CompareResult(left.ToInt32() ^ right.ToInt32());
        }

        public static IValue BitwiseAnd(IValue left, IValue right)
        {
            return new CompareResult(left.ToInt32() & right.ToInt32());
        }

        public override long ToInt64()
        {
            return intValue;
        }

        public static IValue BitwiseOr(IValue left, IValue right)
        {
            return new CompareResult(left.ToInt32() | right.ToInt32());
        }

        /// <summary>
        /// Unsigned reading changes the result: -2 / 2 is 0xFFFFFFFE / 2 = 2147483647, against -1
        /// signed. A zero divisor throws DivideByZeroException, and int.MinValue / -1 throws
        /// OverflowException on the signed path.
        /// </summary>
        public static IValue Divide(IValue left, IValue right, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                result = (int)(left.ToUInt32() / right.ToUInt32());
            }
            else
            {
                result = left.ToInt32() / right.ToInt32();
            }
            return new CompareResult(result);
        }

        public override object GetObject()
        {
            return intValue;
        }

        /// <summary>
        /// Reinterprets the bits instead of converting the value, so -1 becomes a UInt32Node
        /// holding 4294967295.
        /// </summary>
        public override IValue Unwrap()
        {
            return new UInt32Node((uint)intValue);
        }

        public static IValue ShiftLeft(IValue left, IValue right)
        {
            int value = left.ToInt32();
            int shift = right.ToInt32();
            // Masking to the low five bits matches the runtime's 32-bit shift rule: a count of 33
            // shifts by 1, and a count of 32 leaves the value unchanged.
            return new CompareResult(value << (shift & 31));
        }

        public static IValue Negate(IValue operand)
        {
            return new CompareResult(-operand.ToInt32());
        }

        /// <summary>
        /// Overridden to test the field directly; any non-zero value, negative included, is true.
        /// </summary>
        public override bool ToBoolean()
        {
            return intValue != 0;
        }

        public override uint ToUInt32()
        {
            return (uint)intValue;
        }

        /// <summary>
        /// With checkOverflow the product throws OverflowException when it leaves the chosen range;
        /// without it the low 32 bits are kept, so an unsigned product of 0x80000000 is stored as
        /// int.MinValue.
        /// </summary>
        public static IValue Multiply(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                uint first = left.ToUInt32();
                uint second = right.ToUInt32();
                uint product;
                if (checkOverflow)
                {
                    product = checked(first * second);
                }
                else
                {
                    product = first * second;
                }
                result = (int)product;
            }
            else
            {
                int first = left.ToInt32();
                int second = right.ToInt32();
                if (checkOverflow)
                {
                    result = checked(first * second);
                }
                else
                {
                    result = first * second;
                }
            }
            return new CompareResult(result);
        }

        /// <summary>
        /// The unsigned path shifts in zero bits: -8 (0xFFFFFFF8) &gt;&gt; 1 gives 2147483644,
        /// while the signed path copies the sign bit and gives -4.
        /// </summary>
        public static IValue ShiftRight(IValue left, IValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                uint value = left.ToUInt32();
                int shift = right.ToInt32();
                return new CompareResult((int)(value >> (shift & 31)));
            }
            int signedValue = left.ToInt32();
            int signedShift = right.ToInt32();
            return new CompareResult(signedValue >> (signedShift & 31));
        }

        public override short ToInt16()
        {
            return (short)intValue;
        }

        /// <summary>
        /// -1 % 10 is 5 on the unsigned path (4294967295 % 10) but -1 on the signed path, where the
        /// result takes the sign of the dividend; a zero divisor throws DivideByZeroException.
        /// </summary>
        public static IValue Remainder(IValue left, IValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                uint first = left.ToUInt32();
                uint second = right.ToUInt32();
                return new CompareResult((int)(first % second));
            }
            int dividend = left.ToInt32();
            int divisor = right.ToInt32();
            return new CompareResult(dividend % divisor);
        }

        public override float ToSingle()
        {
            return intValue;
        }

        public override sbyte ToSByte()
        {
            return (sbyte)intValue;
        }

        /// <summary>
        /// Unsigned 1 - 2 throws OverflowException when checked and otherwise wraps to 0xFFFFFFFF,
        /// which is stored as -1.
        /// </summary>
        public static IValue Subtract(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                uint first = left.ToUInt32();
                uint second = right.ToUInt32();
                uint difference;
                if (checkOverflow)
                {
                    difference = checked(first - second);
                }
                else
                {
                    difference = first - second;
                }
                result = (int)difference;
            }
            else
            {
                int first = left.ToInt32();
                int second = right.ToInt32();
                if (checkOverflow)
                {
                    result = checked(first - second);
                }
                else
                {
                    result = first - second;
                }
            }
            return new CompareResult(result);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Int32;
        }

        /// <summary>
        /// Unsigned 4294967295 + 1 throws OverflowException when checked and otherwise wraps to 0;
        /// the signed path overflows at int.MaxValue instead.
        /// </summary>
        public static IValue Add(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                uint first = left.ToUInt32();
                uint second = right.ToUInt32();
                uint sum;
                if (checkOverflow)
                {
                    sum = checked(first + second);
                }
                else
                {
                    sum = first + second;
                }
                result = (int)sum;
            }
            else
            {
                int first = left.ToInt32();
                int second = right.ToInt32();
                if (checkOverflow)
                {
                    result = checked(first + second);
                }
                else
                {
                    result = first + second;
                }
            }
            return new CompareResult(result);
        }

        public override int ToInt32()
        {
            return intValue;
        }

        /// <summary>
        /// Zero-extends through uint, so -1 gives 0xFFFFFFFF even where pointers are 64 bits wide.
        /// </summary>
        public override UIntPtr ToUIntPtr()
        {
            return new UIntPtr((uint)intValue);
        }

        public override IntPtr ToIntPtr()
        {
            return new IntPtr(intValue);
        }

        public override byte ToByte()
        {
            return (byte)intValue;
        }

        /// <summary>
        /// Convert.ToInt32 throws OverflowException for values outside the int range and rounds
        /// fractions to the nearest even integer, so 2.5 is stored as 2.
        /// </summary>
        public override void SetObject(object value)
        {
            intValue = Convert.ToInt32(value);
        }

        /// <summary>
        /// Equality is tested first, so the &lt;= branch is reached only when the operands differ
        /// and acts as a strict less-than. The flag matters: comparing -1 with 1 gives Greater
        /// unsigned (4294967295 &gt; 1) but Less signed.
        /// </summary>
        public static IValue Compare(IValue left, IValue right, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                uint first = left.ToUInt32();
                uint second = right.ToUInt32();
                if (first == second)
                {
                    result = Equal;
                }
                else if (first <= second)
                {
                    result = Less;
                }
                else
                {
                    result = Greater;
                }
            }
            else
            {
                int first = left.ToInt32();
                int second = right.ToInt32();
                if (first == second)
                {
                    result = Equal;
                }
                else if (first <= second)
                {
                    result = Less;
                }
                else
                {
                    result = Greater;
                }
            }
            return new CompareResult(result);
        }
    }

    private sealed partial class Int64Value : ValueBase
    {
        /// <summary>
        /// The only state of this class; all overrides below read it, and only SetObject assigns
        /// it.
        /// </summary>
        private long longValue;

        public static IValue ShiftLeft(IValue left, IValue right)
        {
            long value = left.ToInt64();
            int shift = right.ToInt32();
            // Masking to six bits follows the runtime's 64-bit shift rule, so a count of 64 leaves
            // the value unchanged and 65 shifts by 1.
            return new Int64Value(value << (shift & 63));
        }

        public override short ToInt16()
        {
            return (short)longValue;
        }

        public override object GetObject()
        {
            return longValue;
        }

        /// <summary>
        /// As in the 32-bit version, the unsigned path reads the value as ulong so zero bits are
        /// shifted in, and the result is cast back to long without a range check.
        /// </summary>
        public static IValue ShiftRight(IValue left, IValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong value = left.ToUInt64();
                int shift = right.ToInt32();
                return new Int64Value((long)(value >> (shift & 63)));
            }
            long signedValue = left.ToInt64();
            int signedShift = right.ToInt32();
            return new Int64Value(signedValue >> (signedShift & 63));
        }

        public override bool ToBoolean()
        {
            return longValue != 0;
        }

        /// <summary>
        /// Bit reinterpretation, so -1 becomes a UInt64Node holding 18446744073709551615.
        /// </summary>
        public override IValue Unwrap()
        {
            return new UInt64Node((ulong)longValue);
        }

        public override byte ToByte()
        {
            return (byte)longValue;
        }

        /// <summary>
        /// On a 4-byte platform the long is first cut to its low 32 bits, because the IntPtr(long)
        /// constructor throws OverflowException there for values outside the int range; 4294967297
        /// then becomes 1.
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
        /// Uses the same equality-first order as the 32-bit Compare, but compares 64-bit operands;
        /// the result is still a CompareResult carrying one of its three constants.
        /// </summary>
        public static IValue Compare(IValue left, IValue right, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                ulong first = left.ToUInt64();
                ulong second = right.ToUInt64();
                if (first == second)
                {
                    result = CompareResult.Equal;
                }
                else if (first <= second)
                {
                    result = CompareResult.Less;
                }
                else
                {
                    result = CompareResult.Greater;
                }
            }
            else
            {
                long first = left.ToInt64();
                long second = right.ToInt64();
                if (first == second)
                {
                    result = CompareResult.Equal;
                }
                else if (first <= second)
                {
                    result = CompareResult.Less;
                }
                else
                {
                    result = CompareResult.Greater;
                }
            }
            return new CompareResult(result);
        }

        public override long ToInt64()
        {
            return longValue;
        }

        public override double ToDouble()
        {
            return longValue;
        }

        public override ulong ToUInt64()
        {
            return (ulong)longValue;
        }

        /// <summary>
        /// Unsigned -1 % 10 is 18446744073709551615 % 10 = 5, signed it is -1; a zero divisor
        /// throws DivideByZeroException.
        /// </summary>
        public static IValue Remainder(IValue left, IValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong first = left.ToUInt64();
                ulong second = right.ToUInt64();
                return new Int64Value((long)(first % second));
            }
            long dividend = left.ToInt64();
            long divisor = right.ToInt64();
            return new Int64Value(dividend % divisor);
        }

        public override float ToSingle()
        {
            return longValue;
        }

        /// <summary>
        /// Negation is not checked here, so long.MinValue negates to itself.
        /// </summary>
        public static IValue Negate(IValue operand)
        {
            long value = operand.ToInt64();
            return new Int64Value(-value);
        }

        /// <summary>
        /// Same scheme as the 32-bit Subtract at 64 bits: unsigned 0 - 1 throws when checked and
        /// otherwise gives ulong.MaxValue, which is stored as -1.
        /// </summary>
        public static IValue Subtract(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
        {
            long result;
            if (isUnsigned)
            {
                ulong first = left.ToUInt64();
                ulong second = right.ToUInt64();
                ulong difference;
                if (checkOverflow)
                {
                    difference = checked(first - second);
                }
                else
                {
                    difference = first - second;
                }
                result = (long)difference;
            }
            else
            {
                long first = left.ToInt64();
                long second = right.ToInt64();
                if (checkOverflow)
                {
                    result = checked(first - second);
                }
                else
                {
                    result = first - second;
                }
            }
            return new Int64Value(result);
        }

        /// <summary>
        /// Keeps the low 32 bits, so 4294967296 becomes 0 and 4294967295 becomes -1.
        /// </summary>
        public override int ToInt32()
        {
            return (int)longValue;
        }

        /// <summary>
        /// Convert.ToInt64 throws OverflowException for out-of-range input such as a ulong above
        /// long.MaxValue, and rounds fractional values to the nearest even integer.
        /// </summary>
        public override void SetObject(object value)
        {
            longValue = Convert.ToInt64(value);
        }

        public override ushort ToUInt16()
        {
            return (ushort)longValue;
        }
    }
}
