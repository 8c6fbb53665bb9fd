/*
 * Represents typed integer and single-precision values as objects that share the StackValue and
 * ValueBase surface. Each class wraps one primitive field and overrides ValueBase conversions to
 * narrow, widen or reinterpret it. Static helpers take two StackValue operands, read them through
 * ToInt32, ToInt64, ToUInt64 or ToSingle, and return a new value object rather than changing
 * either operand. Where present, the unsigned flag makes the helper read the same bits as
 * unsigned. The overflowCheck flag switches the integer helpers to checked arithmetic. Compare
 * encodes its result as an Int32Value.
 */
using System;

public partial class ConstantBox
{
    private sealed partial class Int32Value : ValueBase
    {
        public static StackValue ShiftLeft(StackValue value, StackValue count)
        {
            int left = value.ToInt32();
            int shift = count.ToInt32();
            // Masking with 31 keeps the shift count in 0..31, so a count of 33 shifts by 1 and a
            // negative count of -1 shifts by 31.
            return new Int32Value(left << (shift & 31));
        }

        public static StackValue Negate(StackValue value)
        {
            // In an unchecked context int.MinValue negates to itself, because +2147483648 does not
            // fit in an int.
            return new Int32Value(-value.ToInt32());
        }

        public override float ToSingle()
        {
            // The implicit int to float conversion rounds values above 2^24, so 16777217 comes
            // back as 16777216.
            return intValue;
        }
    }

    private sealed class Int64Value : ValueBase
    {
        /// <summary>
        /// Holds the value as signed. The unsigned paths reinterpret these same 64 bits rather than
        /// storing a separate field.
        /// </summary>
        private long longValue;

        public override sbyte ToSByte()
        {
            // The cast keeps only the low 8 bits, so 0x1FF gives -1 and 128 gives -128.
            return (sbyte)longValue;
        }

        /// <summary>
        /// With unsigned set, both operands are read as ulong, so -1 counts as
        /// 18446744073709551615. The ulong result is cast back to long bit for bit. A zero divisor
        /// throws DivideByZeroException on either path.
        /// </summary>
        public static StackValue Remainder(StackValue left, StackValue right, bool unsigned)
        {
            if (unsigned)
            {
                ulong a = left.ToUInt64();
                ulong b = right.ToUInt64();
                return new Int64Value((long)(a % b));
            }
            long x = left.ToInt64();
            long y = right.ToInt64();
            return new Int64Value(x % y);
        }

        /// <summary>
        /// Goes through ToIntPtr, so on a 4-byte platform the upper 32 bits are dropped before the
        /// pointer is formed.
        /// </summary>
        public override unsafe void* ToPointer()
        {
            IntPtr pointer = ToIntPtr();
            return pointer.ToPointer();
        }

        /// <summary>
        /// With overflowCheck set, the subtraction is checked and throws OverflowException. For
        /// example, unsigned 1 - 2 throws, but without the check it wraps to ulong.MaxValue and is
        /// stored as -1.
        /// </summary>
        public static StackValue Subtract(StackValue left, StackValue right, bool overflowCheck, bool unsigned)
        {
            long result;
            if (unsigned)
            {
                ulong a = left.ToUInt64();
                ulong b = right.ToUInt64();
                ulong difference = overflowCheck ? checked(a - b) : a - b;
                result = (long)difference;
            }
            else
            {
                long a = left.ToInt64();
                long b = right.ToInt64();
                result = overflowCheck ? checked(a - b) : a - b;
            }
            return new Int64Value(result);
        }

        /// <summary>
        /// The bitwise result does not depend on signedness, so no unsigned flag is needed.
        /// </summary>
        public static StackValue And(StackValue left, StackValue right)
        {
            long a = left.ToInt64();
            long b = right.ToInt64();
            return new Int64Value(a & b);
        }

        /// <summary>
        /// Follows the same pattern as Subtract. Unsigned ulong.MaxValue + 1 throws when checked
        /// and yields 0 when unchecked.
        /// </summary>
        public static StackValue Add(StackValue left, StackValue right, bool overflowCheck, bool unsigned)
        {
            long result;
            if (unsigned)
            {
                ulong a = left.ToUInt64();
                ulong b = right.ToUInt64();
                ulong sum = overflowCheck ? checked(a + b) : a + b;
                result = (long)sum;
            }
            else
            {
                long a = left.ToInt64();
                long b = right.ToInt64();
                result = overflowCheck ? checked(a + b) : a + b;
            }
            return new Int64Value(result);
        }

        public override ushort ToUInt16()
        {
            return (ushort)longValue;
        }

        public override char ToChar()
        {
            return (char)longValue;
        }

        public override object GetValue()
        {
            return longValue;
        }

        public override Type GetValueType()
        {
            return typeof(long);
        }

        /// <summary>
        /// On a 4-byte platform the value is first cut to its low 32 bits as a uint, so -1 becomes
        /// 0xFFFFFFFF and the UIntPtr constructor receives an in-range value. On other sizes all 64
        /// bits are passed through.
        /// </summary>
        public override UIntPtr ToUIntPtr()
        {
            long value;
            if (UIntPtr.Size != 4)
            {
                value = longValue;
            }
            else
            {
                value = (uint)longValue;
            }
            return new UIntPtr((ulong)value);
        }

        /// <summary>
        /// Signed division truncates toward zero, so -7 / 2 gives -3. Unsigned division reads -7 as
        /// a huge ulong and gives a large positive quotient. A zero divisor throws
        /// DivideByZeroException.
        /// </summary>
        public static StackValue Divide(StackValue left, StackValue right, bool unsigned)
        {
            long result;
            if (unsigned)
            {
                ulong a = left.ToUInt64();
                ulong b = right.ToUInt64();
                result = (long)(a / b);
            }
            else
            {
                long a = left.ToInt64();
                long b = right.ToInt64();
                result = a / b;
            }
            return new Int64Value(result);
        }

        /// <summary>
        /// Returns a separate instance, so a later SetValue on the copy leaves this one unchanged.
        /// </summary>
        public override StackValue Copy()
        {
            return new Int64Value(longValue);
        }

        public override void SetValue(object value)
        {
            // Convert.ToInt64 accepts any IConvertible input. It throws for values it cannot
            // convert or that fall outside the long range.
            longValue = Convert.ToInt64(value);
        }

        public override short ToInt16()
        {
            return (short)longValue;
        }

        /// <summary>
        /// The unsigned path is a logical shift that fills with zeros, while the signed path keeps
        /// the sign bit. For example, -8 shifted by 1 gives -4 when signed and 0x7FFFFFFFFFFFFFFC
        /// when unsigned. Counts are masked to 0..63.
        /// </summary>
        public static StackValue ShiftRight(StackValue value, StackValue count, bool unsigned)
        {
            if (unsigned)
            {
                ulong a = value.ToUInt64();
                int shift = count.ToInt32();
                return new Int64Value((long)(a >> (shift & 63)));
            }
            long b = value.ToInt64();
            int signedShift = count.ToInt32();
            return new Int64Value(b >> (signedShift & 63));
        }

        public static StackValue Xor(StackValue left, StackValue right)
        {
            long a = left.ToInt64();
            long b = right.ToInt64();
            return new Int64Value(a ^ b);
        }

        /// <summary>
        /// On a 4-byte platform the value is truncated to int first, because IntPtr's long
        /// constructor throws OverflowException there for values outside the int range.
        /// </summary>
        public override IntPtr ToIntPtr()
        {
            long value;
            if (IntPtr.Size == 4)
            {
                value = (int)longValue;
            }
            else
            {
                value = longValue;
            }
            return new IntPtr(value);
        }

        public static StackValue Or(StackValue left, StackValue right)
        {
            long a = left.ToInt64();
            long b = right.ToInt64();
            return new Int64Value(a | b);
        }

        public override double ToDouble()
        {
            return longValue;
        }

        public override int ToInt32()
        {
            return (int)longValue;
        }

        /// <summary>
        /// Reinterprets the same bits as UInt64Value. SingleValue's arithmetic calls this when its
        /// unsigned flag is set.
        /// </summary>
        public override StackValue Resolve()
        {
            return new UInt64Value((ulong)longValue);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Int64;
        }

        public override uint ToUInt32()
        {
            return (uint)longValue;
        }

        public override ulong ToUInt64()
        {
            return (ulong)longValue;
        }

        public override float ToSingle()
        {
            return longValue;
        }

        public override byte ToByte()
        {
            return (byte)longValue;
        }

        public static StackValue ShiftLeft(StackValue value, StackValue count)
        {
            long a = value.ToInt64();
            int shift = count.ToInt32();
            return new Int64Value(a << (shift & 63));
        }

        /// <summary>
        /// Flips every bit, so 0 becomes -1 and 5 becomes -6.
        /// </summary>
        public static StackValue OnesComplement(StackValue value)
        {
            return new Int64Value(~value.ToInt64());
        }

        public override bool ToBoolean()
        {
            return longValue != 0;
        }

        /// <summary>
        /// In an unchecked context long.MinValue negates to itself.
        /// </summary>
        public static StackValue NegateLong(StackValue value)
        {
            long a = value.ToInt64();
            return new Int64Value(-a);
        }

        /// <summary>
        /// Checked multiplication throws OverflowException once the product leaves the range of the
        /// chosen type. For example, signed 2^32 * 2^32 throws, while unchecked it wraps to 0.
        /// </summary>
        public static StackValue Multiply(StackValue left, StackValue right, bool overflowCheck, bool unsigned)
        {
            long result;
            if (unsigned)
            {
                ulong a = left.ToUInt64();
                ulong b = right.ToUInt64();
                ulong product = overflowCheck ? checked(a * b) : a * b;
                result = (long)product;
            }
            else
            {
                long a = left.ToInt64();
                long b = right.ToInt64();
                result = overflowCheck ? checked(a * b) : a * b;
            }
            return new Int64Value(result);
        }

        public override long ToInt64()
        {
            return longValue;
        }

        /// <summary>
        /// The result maps equal to 8, less than to 4 and greater than to 2. Because a == b is
        /// tested first, the a &lt;= b branch is reached only when a &lt; b. Signedness can change
        /// the answer: -1 against 1 gives 4 when signed and 2 when unsigned.
        /// </summary>
        public static StackValue Compare(StackValue left, StackValue right, bool unsigned)
        {
            int flags;
            if (unsigned)
            {
                ulong a = left.ToUInt64();
                ulong b = right.ToUInt64();
                if (a == b)
                {
                    flags = 8;
                }
                else if (a <= b)
                {
                    flags = 4;
                }
                else
                {
                    flags = 2;
                }
            }
            else
            {
                long a = left.ToInt64();
                long b = right.ToInt64();
                if (a == b)
                {
                    flags = 8;
                }
                else if (a <= b)
                {
                    flags = 4;
                }
                else
                {
                    flags = 2;
                }
            }
            return new Int32Value(flags);
        }

        /// <summary>
        /// This is the only constructor shown. Every helper above builds its result through it.
        /// </summary>
        public Int64Value(long value)
        {
            longValue = value;
        }
    }

    private sealed partial class SingleValue : ValueBase
    {
        /// <summary>
        /// Holds the single-precision value that all conversions below read from.
        /// </summary>
        private float floatValue;

        public override float ToSingle()
        {
            return floatValue;
        }

        /// <summary>
        /// With unsigned set, each operand is replaced by its Resolve() result before ToSingle is
        /// read. For an Int64Value that result is a UInt64Value holding the same bits.
        /// </summary>
        public static StackValue Multiply(StackValue left, StackValue right, bool overflowCheck, bool unsigned)
        {
            StackValue leftOperand = unsigned ? left.Resolve() : left;
            float a = leftOperand.ToSingle();
            StackValue rightOperand = unsigned ? right.Resolve() : right;
            float b = rightOperand.ToSingle();
            return new SingleValue(a * b);
        }

        public override uint ToUInt32()
        {
            return (uint)floatValue;
        }

        /// <summary>
        /// IntPtr and UIntPtr are tested before the switch, because Type.GetTypeCode reports
        /// neither of them as a numeric code. Every integer target uses checked conversion, so NaN,
        /// infinity or out-of-range values throw OverflowException. With fromUnsigned, SByte and
        /// Int16 go through uint first, so -1f throws even though it fits the target. Any unlisted
        /// type code throws ArgumentException.
        /// </summary>
        public override object ChangeType(Type type, bool fromUnsigned)
        {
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
                    if (!fromUnsigned)
                    {
                        return checked((sbyte)floatValue);
                    }
                    return checked((sbyte)checked((uint)floatValue));
                case TypeCode.Byte:
                    return checked((byte)floatValue);
                case TypeCode.Int16:
                    if (!fromUnsigned)
                    {
                        return checked((short)floatValue);
                    }
                    return checked((short)checked((uint)floatValue));
                case TypeCode.UInt16:
                    return checked((ushort)floatValue);
                case TypeCode.Int32:
                    return checked((int)floatValue);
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
            throw new ArgumentException();
        }

        /// <summary>
        /// Float addition never throws. It saturates to infinity instead.
        /// </summary>
        public static StackValue Add(StackValue left, StackValue right, bool overflowCheck, bool unsigned)
        {
            StackValue leftOperand = unsigned ? left.Resolve() : left;
            float a = leftOperand.ToSingle();
            StackValue rightOperand = unsigned ? right.Resolve() : right;
            float b = rightOperand.ToSingle();
            return new SingleValue(a + b);
        }

        public override int ToInt32()
        {
            return (int)floatValue;
        }

        public override char ToChar()
        {
            // Converts through ushort, so the character code comes from the truncated unsigned
            // 16-bit value.
            return (char)(ushort)floatValue;
        }

        public override long ToInt64()
        {
            return (long)floatValue;
        }

        /// <summary>
        /// On a 4-byte platform this converts through uint so that the constructed UIntPtr fits the
        /// pointer width.
        /// </summary>
        public override UIntPtr ToUIntPtr()
        {
            ulong value;
            if (IntPtr.Size != 4)
            {
                value = (ulong)floatValue;
            }
            else
            {
                value = (uint)floatValue;
            }
            return new UIntPtr(value);
        }

        public override object GetValue()
        {
            return floatValue;
        }

        public override IntPtr ToIntPtr()
        {
            long value;
            if (IntPtr.Size != 4)
            {
                value = (long)floatValue;
            }
            else
            {
                value = (int)floatValue;
            }
            return new IntPtr(value);
        }

        public override byte ToByte()
        {
            return (byte)floatValue;
        }

        public override double ToDouble()
        {
            return floatValue;
        }

        public override sbyte ToSByte()
        {
            return (sbyte)floatValue;
        }

        /// <summary>
        /// Convert.ToBoolean on a float returns true for any nonzero value, including NaN.
        /// </summary>
        public override bool ToBoolean()
        {
            return Convert.ToBoolean(floatValue);
        }

        public override StackValue Copy()
        {
            return new SingleValue(floatValue);
        }

        public override short ToInt16()
        {
            return (short)floatValue;
        }

        /// <summary>
        /// Float division by zero does not throw. It gives infinity, or NaN when the dividend is
        /// also zero.
        /// </summary>
        public static StackValue Divide(StackValue left, StackValue right, bool unsigned)
        {
            StackValue leftOperand = unsigned ? left.Resolve() : left;
            float a = leftOperand.ToSingle();
            StackValue rightOperand = unsigned ? right.Resolve() : right;
            float b = rightOperand.ToSingle();
            return new SingleValue(a / b);
        }

        public override ushort ToUInt16()
        {
            return (ushort)floatValue;
        }
    }
}
