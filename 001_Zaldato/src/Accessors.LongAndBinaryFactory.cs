/*
 * Implements arithmetic, bitwise, comparison and conversion operations for stack values that hold
 * a 64-bit integer, a float or a double, as nested partial classes of Accessors deriving from
 * CellBase. Each static operation reads both operands through the StackValue conversion methods,
 * computes in its own numeric type and returns a freshly allocated result rather than changing an
 * operand. The instance overrides turn the stored number into other primitive types, mostly with
 * plain casts; DoubleValue.ConvertTo is the checked path that throws on out-of-range values.
 */
using System;

public partial class Accessors
{
    private sealed partial class LongValue : CellBase
    {
        public LongValue(long value)
        {
            int64Value = value;
        }

        /// <summary>
        /// When overflowCheck is set, a product that does not fit throws OverflowException instead
        /// of wrapping. In the unsigned branch only the ulong multiply is checked; the later cast
        /// to long keeps the 64 bits, so a product of 2^63 comes back as long.MinValue.
        /// </summary>
        public static StackValue Multiply(StackValue left, StackValue right, bool overflowCheck, bool isUnsigned)
        {
            long result;

            if (isUnsigned)
            {
                ulong a = left.ToUInt64();
                ulong b = right.ToUInt64();
                result = overflowCheck ? (long)checked(a * b) : (long)(a * b);
            }
            else
            {
                long a = left.ToInt64();
                long b = right.ToInt64();
                result = overflowCheck ? checked(a * b) : a * b;
            }

            return new LongValue(result);
        }

        public static StackValue ShiftLeft(StackValue left, StackValue right)
        {
            long value = left.ToInt64();
            int shift = right.ToInt32();
            // Masking with 63 keeps the count in 0..63, so a shift of 65 moves the value by 1 bit,
            // matching how C# already treats shift counts for long.
            return new LongValue(value << (shift & 63));
        }

        public static StackValue Xor(StackValue left, StackValue right)
        {
            long a = left.ToInt64();
            long b = right.ToInt64();
            return new LongValue(a ^ b);
        }

        public static StackValue And(StackValue left, StackValue right)
        {
            long a = left.ToInt64();
            long b = right.ToInt64();
            return new LongValue(a & b);
        }

        /// <summary>
        /// The unsigned branch shifts in zeros, while the signed branch copies the sign bit:
        /// shifting -8 right by 1 gives -4 signed, but 0x7FFFFFFFFFFFFFFC when the same bits are
        /// read as ulong.
        /// </summary>
        public static StackValue ShiftRight(StackValue left, StackValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong unsignedValue = left.ToUInt64();
                int unsignedShift = right.ToInt32();
                return new LongValue((long)(unsignedValue >> (unsignedShift & 63)));
            }

            long value = left.ToInt64();
            int shift = right.ToInt32();
            return new LongValue(value >> (shift & 63));
        }

        public override bool ToBoolean()
        {
            return int64Value != 0;
        }

        public override double ToDouble()
        {
            // Longs above 2^53 in magnitude may not be exactly representable, so the double can be
            // rounded.
            return int64Value;
        }

        public override short ToInt16()
        {
            // Keeps only the low 16 bits in an unchecked context, so 65537 becomes 1.
            return (short)int64Value;
        }

        /// <summary>
        /// Returns a separate instance holding the same number, so the copy and the source are
        /// distinct objects.
        /// </summary>
        public override StackValue Duplicate()
        {
            return new LongValue(int64Value);
        }
    }

    private sealed partial class BinaryFactory : CellBase
    {
        /// <summary>
        /// Backing store for every conversion and operation on this class; SetValue is the only
        /// shown member that changes it after construction.
        /// </summary>
        private float singleValue;

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Single;
        }

        /// <summary>
        /// The pointer width decides the intermediate type: on a 4-byte runtime the float goes
        /// through int, otherwise through long.
        /// </summary>
        public override IntPtr ToIntPtr()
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

        public override StackValue Duplicate()
        {
            return new BinaryFactory(singleValue);
        }

        /// <summary>
        /// isUnsigned only chooses whether each operand is passed through Resolve before ToSingle;
        /// the sum itself is ordinary float addition, so a result too large for float becomes
        /// infinity rather than throwing.
        /// </summary>
        public static StackValue Add(StackValue left, StackValue right, bool overflowCheck, bool isUnsigned)
        {
            float a = (isUnsigned ? left.Resolve() : left).ToSingle();
            float b = (isUnsigned ? right.Resolve() : right).ToSingle();
            return new BinaryFactory(a + b);
        }

        /// <summary>
        /// Mirrors ToIntPtr with unsigned intermediates, using uint on a 4-byte runtime and ulong
        /// otherwise.
        /// </summary>
        public override UIntPtr ToNativeUInt()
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

        public override short ToInt16()
        {
            return (short)singleValue;
        }

        public static StackValue Subtract(StackValue left, StackValue right, bool overflowCheck, bool isUnsigned)
        {
            float a = (isUnsigned ? left.Resolve() : left).ToSingle();
            float b = (isUnsigned ? right.Resolve() : right).ToSingle();
            return new BinaryFactory(a - b);
        }

        /// <summary>
        /// Float division does not throw on a zero divisor: 1/0 yields positive infinity and 0/0
        /// yields NaN.
        /// </summary>
        public static StackValue Divide(StackValue left, StackValue right, bool isUnsigned)
        {
            float a = (isUnsigned ? left.Resolve() : left).ToSingle();
            float b = (isUnsigned ? right.Resolve() : right).ToSingle();
            return new BinaryFactory(a / b);
        }

        public override uint ToUInt32()
        {
            return (uint)singleValue;
        }

        public override float ToSingle()
        {
            return singleValue;
        }

        public override double ToDouble()
        {
            return singleValue;
        }

        public override int ToInt32()
        {
            return (int)singleValue;
        }

        public override Type ToType()
        {
            return typeof(float);
        }

        /// <summary>
        /// Goes through ushort so the result is a UTF-16 code unit; 65.9 truncates to 65 and
        /// becomes 'A'.
        /// </summary>
        public override char ToChar()
        {
            return (char)(ushort)singleValue;
        }

        /// <summary>
        /// Convert.ToSingle accepts any IConvertible, so boxed ints, doubles or strings are
        /// converted; a null value stores 0.
        /// </summary>
        public override void SetValue(object value)
        {
            singleValue = Convert.ToSingle(value);
        }

        public override ushort ToUInt16()
        {
            return (ushort)singleValue;
        }

        public override ulong ToUInt64()
        {
            return (ulong)singleValue;
        }

        public static StackValue Negate(StackValue value)
        {
            return new BinaryFactory(-value.ToSingle());
        }

        /// <summary>
        /// Equal operands give 8, a greater left operand gives 32, and every other case gives 64;
        /// when either side is NaN both tests fail, so NaN compares as 64.
        /// </summary>
        public static StackValue Compare(StackValue left, StackValue right, bool isUnsigned)
        {
            float a = (isUnsigned ? left.Resolve() : left).ToSingle();
            float b = (isUnsigned ? right.Resolve() : right).ToSingle();
            int result;

            if (a == b)
            {
                result = 8;
            }
            else if (a > b)
            {
                result = 32;
            }
            else
            {
                result = 64;
            }

            return new Int32Value(result);
        }

        public static StackValue Multiply(StackValue left, StackValue right, bool overflowCheck, bool isUnsigned)
        {
            float a = (isUnsigned ? left.Resolve() : left).ToSingle();
            float b = (isUnsigned ? right.Resolve() : right).ToSingle();
            return new BinaryFactory(a * b);
        }

        /// <summary>
        /// Convert.ToBoolean is true for any nonzero value, NaN included, and false only for zero.
        /// </summary>
        public override bool ToBoolean()
        {
            return Convert.ToBoolean(singleValue);
        }

        public override long ToInt64()
        {
            return (long)singleValue;
        }

        public override object GetValue()
        {
            return singleValue;
        }

        public override byte ToByte()
        {
            return (byte)singleValue;
        }

        public override sbyte ToSByte()
        {
            return (sbyte)singleValue;
        }
    }

    private sealed partial class DoubleValue : CellBase
    {
        /// <summary>
        /// Backing store for the double-precision value; SetValue replaces it.
        /// </summary>
        private double doubleValue;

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

        public override ushort ToUInt16()
        {
            return (ushort)doubleValue;
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Double;
        }

        public override UIntPtr ToNativeUInt()
        {
            ulong value;

            if (IntPtr.Size != 4)
            {
                value = (ulong)doubleValue;
            }
            else
            {
                value = (uint)doubleValue;
            }

            return new UIntPtr(value);
        }

        /// <summary>
        /// IntPtr and UIntPtr are tested before the switch because Type.GetTypeCode reports them as
        /// Object, which would otherwise reach the ArgumentException. Every integral target uses a
        /// checked cast, so NaN or a value outside the target range throws OverflowException; 5.7
        /// to Int32 truncates to 5.
        /// </summary>
        public override object ConvertTo(Type type, bool isUnsigned)
        {
            if (type == typeof(IntPtr))
            {
                return new IntPtr(checked((long)doubleValue));
            }

            if (type == typeof(UIntPtr))
            {
                return new UIntPtr(checked((ulong)doubleValue));
            }

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.SByte:
                    if (!isUnsigned)
                    {
                        return checked((sbyte)doubleValue);
                    }
                    // With isUnsigned the value is first forced to uint, so a negative double
                    // throws there, and 200.0 passes as uint 200 but then overflows sbyte.
                    return checked((sbyte)(uint)doubleValue);
                case TypeCode.Byte:
                    return checked((byte)doubleValue);
                case TypeCode.Int16:
                    if (!isUnsigned)
                    {
                        return checked((short)doubleValue);
                    }
                    return checked((short)(uint)doubleValue);
                case TypeCode.UInt16:
                    return checked((ushort)doubleValue);
                case TypeCode.Int32:
                    return checked((int)doubleValue);
                case TypeCode.UInt32:
                    return checked((uint)doubleValue);
                case TypeCode.Int64:
                    return checked((long)doubleValue);
                case TypeCode.UInt64:
                    return checked((ulong)doubleValue);
                case TypeCode.Single:
                    // This narrowing is not checked, so doubles beyond float range become infinity
                    // instead of throwing.
                    return (float)doubleValue;
                case TypeCode.Double:
                    return doubleValue;
            }

            // Reached for Decimal, Boolean, Char, String and any other type code the switch does
            // not list.
            throw new ArgumentException();
        }

        public override double ToDouble()
        {
            return doubleValue;
        }

        public override sbyte ToSByte()
        {
            return (sbyte)doubleValue;
        }

        public override object GetValue()
        {
            return doubleValue;
        }

        public override byte ToByte()
        {
            return (byte)doubleValue;
        }

        public override bool ToBoolean()
        {
            // True for every nonzero value including NaN; only zero gives false.
            return Convert.ToBoolean(doubleValue);
        }

        public override int ToInt32()
        {
            return (int)doubleValue;
        }

        public override float ToSingle()
        {
            return (float)doubleValue;
        }

        public static StackValue Negate(StackValue value)
        {
            return new DoubleValue(-value.ToDouble());
        }

        public override ulong ToUInt64()
        {
            return (ulong)doubleValue;
        }

        public override uint ToUInt32()
        {
            return (uint)doubleValue;
        }

        public override long ToInt64()
        {
            return (long)doubleValue;
        }

        /// <summary>
        /// Uses the same result values as the float Compare: 8 when equal, 32 when left is greater,
        /// 64 otherwise, with NaN in either operand giving 64.
        /// </summary>
        public static StackValue Compare(StackValue left, StackValue right, bool isUnsigned)
        {
            double a = (isUnsigned ? left.Resolve() : left).ToDouble();
            double b = (isUnsigned ? right.Resolve() : right).ToDouble();
            int result;

            if (a == b)
            {
                result = 8;
            }
            else if (a > b)
            {
                result = 32;
            }
            else
            {
                result = 64;
            }

            return new Int32Value(result);
        }

        public override short ToInt16()
        {
            return (short)doubleValue;
        }

        public static StackValue Subtract(StackValue left, StackValue right, bool overflowCheck, bool isUnsigned)
        {
            double a = (isUnsigned ? left.Resolve() : left).ToDouble();
            double b = (isUnsigned ? right.Resolve() : right).ToDouble();
            return new DoubleValue(a - b);
        }

        /// <summary>
        /// The unboxing cast requires a boxed double exactly: a boxed float or int throws
        /// InvalidCastException and null throws NullReferenceException, unlike the Convert-based
        /// setter for floats.
        /// </summary>
        public override void SetValue(object value)
        {
            doubleValue = (double)value;
        }

        public static StackValue Multiply(StackValue left, StackValue right, bool overflowCheck, bool isUnsigned)
        {
            double a = (isUnsigned ? left.Resolve() : left).ToDouble();
            double b = (isUnsigned ? right.Resolve() : right).ToDouble();
            return new DoubleValue(a * b);
        }

        /// <summary>
        /// overflowCheck does not change the computation here; double addition yields infinity when
        /// the sum leaves the double range.
        /// </summary>
        public static StackValue Add(StackValue left, StackValue right, bool overflowCheck, bool isUnsigned)
        {
            double a = (isUnsigned ? left.Resolve() : left).ToDouble();
            double b = (isUnsigned ? right.Resolve() : right).ToDouble();
            return new DoubleValue(a + b);
        }

        /// <summary>
        /// Converts through ushort so the value maps to a single UTF-16 code unit, as in the float
        /// variant.
        /// </summary>
        public override char ToChar()
        {
            return (char)(ushort)doubleValue;
        }

        public override StackValue Duplicate()
        {
            return new DoubleValue(doubleValue);
        }
    }
}
